namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The engine calls of the registration wizard (UseCases): edition, product registration, the
    /// signed-up user and the one-password (OIP) choices.
    /// </summary>
    public partial interface IAuth
    {
        bool IsCheckBookSKU();

        bool IsProductRegistered();

        bool IsConvertedToIAM();

        void ClearSignUpInfo();

        void SetUserAsRegistered(bool registered);

        void FTUFlowComplete();

        void SetAuthUserNameAndSignedUpState(string userName, bool signedUp);

        void SetRegId(string regId);

        void SetUserGrantID(string grantId);

        void SetUserId(string userId);

        bool LaunchSignOutDialog();

        bool IsDataFilePwdProtected();

        bool ShowOIPOptionsForDataFilePwd();

        void LaunchOneIntuitPasswordOnBoardDialog(string password);

        void InvokeAddAccountFlow();

        void OnboardUserForOneIntuitPassword(string password, bool asDataFilePassword);

        bool IsSyncInProgress();
    }
}
