namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// Interface class for Authentication Services.
    /// </summary>
    /// <remarks>This component exposes APIs to connect with Intuit AuthentionServices</remarks>
    public class IAuthenticationServices_Field
    {
        /// <summary>
        /// Name of the AuthenticationServices module, who implements and export this interface
        /// </summary>
        public const string name = "Intuit.Dalvevik.Services.Authentication.IAuthenticationServices";
    }
}
