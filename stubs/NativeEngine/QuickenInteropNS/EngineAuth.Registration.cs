// Stand-in for the engine's IAuth calls of the registration wizard (UseCases): the edition and
// one-password (OIP) flags as configured, and the signed-up user, registration and grant state it
// is given, kept in memory.
namespace QuickenInteropNS
{
    public partial class EngineAuth
    {
        public bool CheckBookSKU { get; set; }

        public bool ConvertedToIAM { get; set; }

        public bool ProductRegistered { get; private set; }

        public bool FTUComplete { get; private set; }

        public bool DataFilePwdProtected { get; set; }

        public bool OIPOptionsForDataFilePwd { get; set; }

        public bool SyncInProgress { get; set; }

        public string RegId { get; private set; }

        public string GrantId { get; private set; }

        public string OIPPassword { get; private set; }

        public bool OIPAsDataFilePwd { get; private set; }

        public int OIPDialogs { get; private set; }

        public int AddAccountFlows { get; private set; }

        public bool IsCheckBookSKU()
        {
            return CheckBookSKU;
        }

        public bool IsProductRegistered()
        {
            return ProductRegistered;
        }

        public bool IsConvertedToIAM()
        {
            return ConvertedToIAM;
        }

        public void ClearSignUpInfo()
        {
            AuthUserName = null;
            UserSignedUp = false;
            UserId = null;
            GrantId = null;
        }

        public void SetUserAsRegistered(bool registered)
        {
            ProductRegistered = registered;
        }

        public void FTUFlowComplete()
        {
            FTUComplete = true;
            CQWAppManager.Instance().ftuFlowComplete = true;
        }

        public void SetAuthUserNameAndSignedUpState(string userName, bool signedUp)
        {
            AuthUserName = userName;
            UserSignedUp = signedUp;
        }

        public void SetRegId(string regId)
        {
            RegId = regId;
        }

        public void SetUserGrantID(string grantId)
        {
            GrantId = grantId;
        }

        public void SetUserId(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// The engine's dialog asks and signs out; the stand-in signs out at once.
        /// </summary>
        public bool LaunchSignOutDialog()
        {
            UserSignedUp = false;
            GrantId = null;
            return true;
        }

        public bool IsDataFilePwdProtected()
        {
            return DataFilePwdProtected;
        }

        public bool ShowOIPOptionsForDataFilePwd()
        {
            return OIPOptionsForDataFilePwd;
        }

        public void LaunchOneIntuitPasswordOnBoardDialog(string password)
        {
            OIPDialogs++;
        }

        public void InvokeAddAccountFlow()
        {
            AddAccountFlows++;
        }

        public void OnboardUserForOneIntuitPassword(string password, bool asDataFilePassword)
        {
            OIPPassword = password;
            OIPAsDataFilePwd = asDataFilePassword;
        }

        public bool IsSyncInProgress()
        {
            return SyncInProgress;
        }
    }
}
