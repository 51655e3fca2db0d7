namespace Intuit.Spc.Authorization
{
    /// <summary>
    /// Password signs a user in with a user name and password; ImplicitCredentials signs in the
    /// client alone, with its id and secret.
    /// </summary>
    public enum AuthorizationGrantType
    {
        Password,
        ImplicitCredentials
    }
}
