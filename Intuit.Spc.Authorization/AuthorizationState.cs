namespace Intuit.Spc.Authorization
{
    /// <summary>
    /// Unauthorized is the same state as QWNotActivated: the client has no id and secret yet.
    /// </summary>
    public enum AuthorizationState
    {
        Unknown,
        SignedIn,
        SignedOut,
        QWNotActivated,
        Unauthorized = QWNotActivated,
        AccessTokenRefreshRequired,
        Error
    }
}
