namespace Intuit.Spc.Authorization
{
    /// <summary>
    /// The error codes of the authorization server; Unknown stands for any code not listed.
    /// </summary>
    public enum AuthorizationServerError
    {
        Unknown,
        InvalidRequest,
        InvalidClient,
        InvalidGrant,
        InvalidToken,
        InsufficientScope,
        AccessBlocked,
        InsufficientPermissions,
        AccountLocked
    }
}
