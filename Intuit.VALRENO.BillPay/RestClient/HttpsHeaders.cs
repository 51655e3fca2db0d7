/*
 * Names HTTP status codes and the four request verbs for the REST client.
 */
namespace Intuit.VALRENO.BillPay.RestClient
{
    /// <summary>
    /// Member values equal the numeric HTTP status codes.
    /// </summary>
    internal enum HttpResponseCode
    {
        Success=200,
        CreatedSuccess = 201,
        BadRequest = 400,
        AuthorizationError = 401,
        ResourceNotFound = 404,
        MethodNotAllowed = 405,
        ResourceAlreadyExists = 409,
        InternalServerError = 500
    }

    internal enum HttpsMethod
    {
        Get,
        Post,
        Put,
        Delete
    }
}
