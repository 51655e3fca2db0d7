namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The password-vault calls of the sign-in dialog (UseCases).
    /// </summary>
    public partial interface IAuth
    {
        bool IsPasswordVaultOpen();

        bool IsPasswordVaultExist();

        bool OpenPasswordVault(string vaultPassword);

        bool OpenVaultIfOIPUsedAsVaultPwd();

        void UpdateOneIntuitPassword(string password);

        void SaveAuthPassword(string userId, string password);
    }
}
