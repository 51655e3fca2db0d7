namespace Intuit.Spc.Authorization
{
    /// <summary>
    /// PerUserLocalSystem is the same scope as User.
    /// </summary>
    public enum DataStorageScope
    {
        None,
        User,
        Machine,
        PerUserLocalSystem = User
    }
}
