/*
 * Holds the shared state and helpers that each authorization-server transaction builds on. Each
 * transaction wraps the client's SecureData; the older path hands a WebException to
 * HandleResponse, and the newer path passes an HttpResponseMessage to HandleResponseMessageAsync.
 * The helpers attach request headers and check the answer's content type and body, and the failure
 * helper converts the server's error JSON into exceptions. Derived classes override the two
 * handlers to react to specific failures.
 */
using Intuit.Spc.Authorization.Internal.DataStorage;
using Intuit.Spc.Authorization.Internal.Utilities;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Intuit.Spc.Authorization.Internal.Transactions
{
    /// <summary>
    /// Base of the transactions with the authorization server. The first generation works on
    /// HttpWebRequest and its WebException, the second on HttpRequestMessage and its response.
    /// </summary>
    internal abstract class HttpTransaction
    {
        protected HttpTransaction(SecureData secureData)
        {
            SecureData = secureData;
        }

        /// <summary>
        /// Unwraps the accessor so both constructors end with the same SecureData.
        /// </summary>
        protected HttpTransaction(SecureDataAccessor secureDataAccessor)
            : this(secureDataAccessor.SecureData)
        {
        }

        protected SecureData SecureData { get; private set; }

        /// <summary>
        /// Base behaviour rethrows anything as an AuthorizationException with the same message, so
        /// a derived class that does not override this turns every failure into one.
        /// </summary>
        public virtual void HandleResponse(Exception exception)
        {
            throw new AuthorizationException(exception.Message, exception);
        }

        public virtual Task HandleResponseMessageAsync(HttpResponseMessage httpResponseMessage)
        {
            // A success completes at once; on failure the exception from the helper surfaces when
            // the returned task is awaited.
            return httpResponseMessage.IsSuccessStatusCode ? Task.FromResult(0) : HandleUnsuccessfulAccessResponseMessageAsync(httpResponseMessage);
        }

        protected void AttachDefaultHeaders(HttpRequestMessage httpRequestMessage)
        {
            // TryAddWithoutValidation skips the strict User-Agent parser, so unusual text is not
            // rejected with an exception.
            httpRequestMessage.Headers.TryAddWithoutValidation("User-Agent", HttpUserAgent.Instance.Text);
        }

        protected void AttachRiskProfilingHeaders(HttpRequestMessage httpRequestMessage)
        {
            // Add validates, unlike TryAddWithoutValidation above, so a value that breaks the
            // header rules throws here.
            httpRequestMessage.Headers.Add("intuit_computer_vendor", EnvironmentInfo.Instance.ComputerVendor);
            httpRequestMessage.Headers.Add("intuit_computer_model", EnvironmentInfo.Instance.ComputerModelName);
            httpRequestMessage.Headers.Add("intuit_os_name", EnvironmentInfo.Instance.WindowsDisplayName);
            httpRequestMessage.Headers.Add("intuit_user_display_name", EnvironmentInfo.Instance.UserDisplayName);
        }

        protected void ValidateResponseContentTypeIsJsonUtf8(HttpResponseMessage httpResponseMessage)
        {
            var contentType = httpResponseMessage.Content.Headers.ContentType;
            // Example: "application/json; charset=UTF-8" and plain "application/json" pass;
            // "text/json", "application/json; charset=iso-8859-1" or no content type at all throw.
            if (contentType == null || contentType.MediaType != "application/json" || (contentType.CharSet != null && !String.Equals(contentType.CharSet, "utf-8", StringComparison.OrdinalIgnoreCase)))
            {
                // A null content type shows up as empty quotes in the message.
                throw new NetworkCommunicationException("Unexpected content type: '" + contentType + "'");
            }
        }

        protected async Task ValidateResponseContentAsync(HttpResponseMessage httpResponseMessage)
        {
            // The body is read only to check that it is not empty or whitespace; the text is not
            // kept.
            string content = await httpResponseMessage.Content.ReadAsStringAsync();
            if (String.IsNullOrWhiteSpace(content))
            {
                throw NetworkCommunicationException.CreateUnexpectedContentException(content, null);
            }
        }

        /// <summary>
        /// Turns the server's error JSON into an AuthorizationException; a body that is not that JSON
        /// gives a NetworkCommunicationException.
        /// </summary>
        protected async Task HandleUnsuccessfulAccessResponseMessageAsync(HttpResponseMessage httpResponseMessage)
        {
            // The body is read once here and reused for both the parse and the exception.
            string json = await httpResponseMessage.Content.ReadAsStringAsync();
            ServerErrorResponse error;
            try
            {
                // Any parse failure ends in a NetworkCommunicationException built from the
                // response, not an AuthorizationException.
                error = SerializationUtilities.Deserialize<ServerErrorResponse>(json);
            }
            catch (Exception ex)
            {
                throw new NetworkCommunicationException(httpResponseMessage);
            }
            // Always throws. Example: for {"error":"account_locked"} it throws with ServerError
            // AccountLocked and the status code of the answer, and with no inner exception.
            throw AuthorizationException.CreateServerErrorException(httpResponseMessage.StatusCode, error.Error, AuthorizationServerErrorParser.Parse(error.Error), error.ErrorDescription, error.ErrorReason, error.ErrorReasonDetail, null);
        }

        protected bool IsCaptchaRequired(HttpResponseMessage httpResponseMessage)
        {
            // Example: an intuit_authchallenge value of "CAPTCHA_required" gives true, because the
            // search ignores case; a missing header gives false.
            return httpResponseMessage.Headers.TryGetValues("intuit_authchallenge", out var values) && values.Any(v => v.IndexOf("captcha", StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
