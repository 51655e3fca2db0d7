// Stand-in for the engine's user profile, password vault and INI settings as the authentication
// services (Intuit.Dalvevik.Services.Authentication) and the shell (ObviLio) reach them. INI values
// come from the INI files in IniFolder; what is handed back to the engine (headers, sign-up
// answers) is kept for whoever looks.
using System;
using System.Collections.Generic;
using System.IO;
using InsideQuicken;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.IniReader;

namespace QuickenInteropNS
{
    public partial class EngineAuth
    {
        private readonly Dictionary<string, string> vaultAuthPasswords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<CAuthHeadersResponseObj> sentAuthHeaders = new List<CAuthHeadersResponseObj>();
        private readonly List<CSignupResponseObj> sentSignUpResponses = new List<CSignupResponseObj>();
        private string iniFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The folder of the engine's INI files (BullseyeURLs.ini, ...).</summary>
        public string IniFolder
        {
            get { return iniFolder; }
            set { iniFolder = value; }
        }

        /// <summary>The profile: the identity-service user of this data file, and whether it signed up.</summary>
        public string AuthUserName { get; set; }

        public bool UserSignedUp { get; set; }

        public string UserId { get; set; }

        /// <summary>The vault's password; null while there is no vault.</summary>
        public string VaultPassword { get; set; }

        public bool VaultOpen { get; set; }

        /// <summary>Saved sign-in passwords by user name; readable while the vault is open.</summary>
        public Dictionary<string, string> VaultAuthPasswords
        {
            get { return vaultAuthPasswords; }
        }

        public List<CAuthHeadersResponseObj> SentAuthHeaders
        {
            get { return sentAuthHeaders; }
        }

        public List<CSignupResponseObj> SentSignUpResponses
        {
            get { return sentSignUpResponses; }
        }

        public string GetINIValue(string file, string section, string key)
        {
            return new IniParser(Path.Combine(IniFolder, file)).Read(key, section, string.Empty);
        }

        public string GetUserID()
        {
            return UserId;
        }

        public bool IsUserSignedup()
        {
            return UserSignedUp;
        }

        public string GetAuthUserName()
        {
            return AuthUserName;
        }

        public void SendAuthHeaders(CAuthHeadersResponseObj response)
        {
            sentAuthHeaders.Add(response);
        }

        public void SendSignUpResponse(CSignupResponseObj response)
        {
            sentSignUpResponses.Add(response);
        }

        public int[] GetQWVersion()
        {
            return new[] { 27, 1, 4, 120 };
        }

        public string GetApplicationVersion()
        {
            return "2027";
        }

        public string GetSkuName()
        {
            return "Deluxe";
        }

        public string GetCurrentOS()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>The country of the engine's state (QMenu.txt).</summary>
        public string GetCountryName()
        {
            return QMenu.Value("Country");
        }

        /// <summary>No product key is installed.</summary>
        public string GetProductKey()
        {
            return string.Empty;
        }

        public bool IsVaultContainsAuthPassword()
        {
            return VaultPassword != null && AuthUserName != null && vaultAuthPasswords.ContainsKey(AuthUserName);
        }

        /// <summary>The engine remembers the vault password for this session once the vault was opened.</summary>
        public bool GetVaultPassword(out string vaultPassword)
        {
            vaultPassword = VaultOpen ? VaultPassword : null;
            return vaultPassword != null;
        }

        public bool GetAuthPassword(ref string authPassword)
        {
            string saved;
            if (!VaultOpen || AuthUserName == null || !vaultAuthPasswords.TryGetValue(AuthUserName, out saved))
            {
                return false;
            }
            authPassword = saved;
            return true;
        }
    }
}
