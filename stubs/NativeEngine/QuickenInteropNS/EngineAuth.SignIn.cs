// Stand-in for the engine's password vault: one vault kept in memory, locked by its own password,
// holding the sign-in passwords saved per user ID.
using System.Collections.Generic;

namespace QuickenInteropNS
{
    public partial class EngineAuth
    {
        private string vaultPassword;
        private bool vaultOpen;
        private string oneIntuitPassword;
        private readonly Dictionary<string, string> vaultAuthPasswords = new Dictionary<string, string>();

        public bool IsPasswordVaultOpen()
        {
            return this.vaultOpen;
        }

        public bool IsPasswordVaultExist()
        {
            return this.vaultPassword != null;
        }

        /// <summary>Opens the vault with its password; a vault that does not exist yet is created with it.</summary>
        public bool OpenPasswordVault(string password)
        {
            if (this.vaultPassword == null && !string.IsNullOrEmpty(password))
            {
                this.vaultPassword = password;
            }
            if (this.vaultPassword == null || this.vaultPassword != password)
            {
                return false;
            }
            this.vaultOpen = true;
            return true;
        }

        /// <summary>Opens the vault when its password is the sign-in password last given.</summary>
        public bool OpenVaultIfOIPUsedAsVaultPwd()
        {
            return this.vaultPassword != null && this.oneIntuitPassword != null && this.OpenPasswordVault(this.oneIntuitPassword);
        }

        public void UpdateOneIntuitPassword(string password)
        {
            this.oneIntuitPassword = password;
        }

        public void SaveAuthPassword(string userId, string password)
        {
            if (this.vaultOpen)
            {
                this.vaultAuthPasswords[userId] = password;
            }
        }
    }
}
