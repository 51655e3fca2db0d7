namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// Holds the registration flow types.
    /// </summary>
    public class RegFlowSelection
    {
        /// <summary>
        /// NoType, the default, is the plain registration dialog.
        /// </summary>
        public enum RegistrationType
        {
            NoType = 0,
            RegistrationFirstTime = 1,
            RegistrationEUpgrade = 2,
            RegistrationCheckBookUpgrade = 3,
            RegistrationSignIn = 4,
            Type5 = 5,
            OPEN_NEW_FILE = 6,
            OPEN_FILE_UPGRADE = 7,
            OPEN_MONEY_CONVERSION = 8,
            OPEN_FILE_UPGRADE_LOGIN = 9,
            OPEN_FILE_UPGRADE_CREATED = 10
        }
    }
}
