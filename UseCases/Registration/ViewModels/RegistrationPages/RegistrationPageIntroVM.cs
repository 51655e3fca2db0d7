/*
 * Presents the first registration choices as three commands: create a new data file, go on to
 * choose an upgrade option, or convert a file. Create and convert ask the application manager to
 * open a file through HandleFileOpen, and they change the shared RegType and page only when that
 * call returns true. Upgrade navigates without opening any file. FeatureInProgress on the shared
 * view model is raised while a file operation runs and is cleared again on both the success and
 * failure paths.
 */
using Intuit.Dalvevik.Map.Commanding;
using QuickenInteropNS;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationPageIntroVM : RegistrationWizardBase
    {
        #region Constructor

        /// <summary>
        /// Starts as true; InitializeCommandsAndRequests replaces it with the result of the
        /// installed-product check.
        /// </summary>
        private bool _MoneyConversion = true;
        public RegistrationPageIntroVM(RegistrationViewModel vm)
            : base(vm)
        {
        }

        #endregion

        #region Commands

        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        protected sealed override void InitializePropertyValidators()
        {
        }

        private void InitializeCommandsAndRequests()
        {
            CreateNewFileCommand = new DelegateCommand(CreateNewFileExecuted);
            UpgradeQuickenFileCommand = new DelegateCommand(UpgradeFileExecuted);
            ConvertQuickenFileCommand = new DelegateCommand(ConvertFileExecuted);
            MoneyConversion = CQWAppManager.Instance().IsMSMoneyInstalled();
        }

        public DelegateCommand CreateNewFileCommand { get; private set; }
        public DelegateCommand UpgradeQuickenFileCommand { get; private set; }
        public DelegateCommand ConvertQuickenFileCommand { get; private set; }

        public bool MoneyConversion
        {
            get { return _MoneyConversion; }
            // The setter raises no PropertyChanged notification.
            set
            {
                _MoneyConversion = value;
            }
        }

        public void CreateNewFileExecuted()
        {
            ViewModelMain.FeatureInProgress = true;

            // if new file not successful, the usecase needs to continue
            if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.Feature_New))
            {
                // Cleared before closing or navigating so the next step does not start with the
                // flag still set; the unconditional clear below handles the failure path.
                ViewModelMain.FeatureInProgress = false;
                ViewModelMain.RegType = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.RegNew;
                // A Checkbook SKU ends registration here by closing the dialog; any other SKU goes
                // on to the sign-up page.
                if (ViewModelMain.IsCheckbookSKU)
                {
                    ViewModelMain.CloseDialog();
                }
                else
                {
                    ViewModelMain.NavigateForward(new RegistrationPageTwoVm(ViewModelMain), this);
                }
            }

            ViewModelMain.FeatureInProgress = false;
        }

        public void UpgradeFileExecuted()
        {
            // Only records the upgrade type and moves to the option page; no file is opened until
            // an option is confirmed there.
            ViewModelMain.RegType = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.RegUpgrade;
            ViewModelMain.NavigateForward(new RegistrationSelectUpgradeOption(ViewModelMain), this);
        }

        public void ConvertFileExecuted()
        {
            ViewModelMain.FeatureInProgress = true;

            // if convert, the usecase continues after import - done in QW
            if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.Feature_New))
            {
                // The dialog is closed before RegType is set and before the import is started, so
                // the import runs with the wizard already gone; the import call's return value is
                // not checked.
                ViewModelMain.FeatureInProgress = false;
                ViewModelMain.CloseDialog();
                ViewModelMain.RegType = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.RegConvert;

                CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.Feature_Import);
            }

            ViewModelMain.FeatureInProgress = false;
        }

        #endregion
    }
}
