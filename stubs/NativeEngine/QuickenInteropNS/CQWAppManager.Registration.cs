// Stand-in for the engine calls of the registration wizard (UseCases): the data-file dialog (the
// file the user would pick is set beforehand; none means Cancel), the first-use and registration
// state, and the registration-intro request, which it hands to CQMainManager as the engine does.
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        public enum RegTypeSelected
        {
            CREATE_NEW,
            MIGRATION,
            UPGRADE,
            RESTORE,
            ADDTOEXISTING
        }

        internal bool ftuFlowComplete;

        public bool RegistrationInProgress { get; private set; }

        public bool FTUInProgress { get; private set; }

        public bool NavigatorShown { get; private set; }

        public bool MSMoneyInstalled { get; set; }

        public string FileDialogChoice { get; set; }

        public string OpenFileName { get; private set; }

        public RegTypeSelected? LastFileOpen { get; private set; }

        public int CloudSyncCount { get; private set; }

        /// <summary>
        /// While true the engine refuses to close the application.
        /// </summary>
        public void SetRegistrationInProgress(bool inProgress)
        {
            RegistrationInProgress = inProgress;
        }

        public void DisplayNavigator()
        {
            NavigatorShown = true;
        }

        public void SetFTUInProgress(bool inProgress)
        {
            FTUInProgress = inProgress;
        }

        public bool IsMSMoneyInstalled()
        {
            return MSMoneyInstalled;
        }

        public bool HandleFileOpen(RegTypeSelected type)
        {
            LastFileOpen = type;
            if (FileDialogChoice == null)
            {
                return false;
            }
            OpenFileName = FileDialogChoice;
            return true;
        }

        public bool IsFTUFlowNeeded()
        {
            return !ftuFlowComplete;
        }

        public bool IsAnyQuickenFileOpen()
        {
            return OpenFileName != null;
        }

        public bool DoIntuitIDSignOut()
        {
            var auth = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth") as EngineAuth;
            if (auth == null)
            {
                return false;
            }
            auth.ClearSignUpInfo();
            return true;
        }

        public void SyncCloudData()
        {
            CloudSyncCount++;
        }

        /// <summary>
        /// The wizard handles only its own flow types, so the file-upgrade requests come back as
        /// the upgrade flow and the others as sign-in.
        /// </summary>
        public void handleRegistrationIntro(object sender, RegistrationIntroEventArgs e)
        {
            var args = new RegistrationIntroEventArgs();
            args.RegFlowEnum = e.RegFlowEnum == RegFlowSelection.RegistrationType.OPEN_FILE_UPGRADE
                ? RegFlowSelection.RegistrationType.RegistrationEUpgrade
                : RegFlowSelection.RegistrationType.RegistrationSignIn;
            CQMainManager.Instance().FireRegistrationProcessIntro(args);
        }
    }
}
