namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// Interface class for OAuth Services.
    /// </summary>
    /// <remarks>This component exposes APIs to connect with Intuit Authentication Services</remarks>
    public class IOAuthServices_Field
    {
        /// <summary>
        /// Name of the IOAuthServices module, who implements and export this interface
        /// </summary>
        public const string name = "Intuit.Dalvevik.Services.Authentication.IOAuthServices";
    }
}
