// Stand-in for the engine's password vault calls of the sign-in dialog, over the vault state of
// EngineAuth.Authentication.cs: one vault, locked by its own password.
namespace QuickenInteropNS
{
    public partial class EngineAuth
    {
        private string oneIntuitPassword;

        public bool IsPasswordVaultOpen()
        {
            return this.VaultOpen;
        }

        public bool IsPasswordVaultExist()
        {
            return this.VaultPassword != null;
        }

        /// <summary>Opens the vault with its password; a vault that does not exist yet is created with it.</summary>
        public bool OpenPasswordVault(string password)
        {
            if (this.VaultPassword == null && !string.IsNullOrEmpty(password))
            {
                this.VaultPassword = password;
            }
            if (this.VaultPassword == null || this.VaultPassword != password)
            {
                return false;
            }
            this.VaultOpen = true;
            return true;
        }

        /// <summary>Opens the vault when its password is the sign-in password last given.</summary>
        public bool OpenVaultIfOIPUsedAsVaultPwd()
        {
            return this.VaultPassword != null && this.oneIntuitPassword != null && this.OpenPasswordVault(this.oneIntuitPassword);
        }

        public void UpdateOneIntuitPassword(string password)
        {
            this.oneIntuitPassword = password;
        }

        public void SaveAuthPassword(string userId, string password)
        {
            if (this.VaultOpen)
            {
                this.VaultAuthPasswords[userId] = password;
            }
        }
    }
}
