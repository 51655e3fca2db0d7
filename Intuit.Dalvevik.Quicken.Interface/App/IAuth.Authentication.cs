namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The engine calls of the authentication services (Intuit.Dalvevik.Services.Authentication)
    /// and of the shell's sign-in and sign-up handling (ObviLio).
    /// </summary>
    public partial interface IAuth
    {
        string GetINIValue(string file, string section, string key);

        string GetUserID();

        bool IsUserSignedup();

        string GetAuthUserName();

        void SendAuthHeaders(CAuthHeadersResponseObj response);

        void SendSignUpResponse(CSignupResponseObj response);

        int[] GetQWVersion();

        string GetApplicationVersion();

        string GetSkuName();

        string GetCurrentOS();

        string GetCountryName();

        string GetProductKey();

        bool IsVaultContainsAuthPassword();

        bool GetVaultPassword(out string vaultPassword);

        bool GetAuthPassword(ref string authPassword);
    }
}
