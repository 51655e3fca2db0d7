/*
 * Second step of the upgrade path: three commands only record which flow the user picked, and
 * UpgradeOptionSelected carries out that choice, with upgrade preselected. The chosen flow maps to
 * one HandleFileOpen call. On success RegType is set and the dialog closes, except for a new file
 * on a non-Checkbook SKU, which goes on to the sign-up page. The modal loop is switched on before
 * the file operation and off afterwards, and FeatureInProgress is cleared at the end whatever the
 * result.
 */
using Intuit.Dalvevik.Map.Commanding;
using QuickenInteropNS;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    class RegistrationSelectUpgradeOption : RegistrationWizardBase
    {
        public RegistrationSelectUpgradeOption(RegistrationViewModel vm)
            : base(vm)
        {
            // Commands are built here; InitializeWizardViewModel builds them again and resets the
            // flow to upgrade whenever it is called.
            InitializeCommandsAndRequests();
        }

        public DelegateCommand UpgradeCommand { get; private set; }
        public DelegateCommand RestoreDataFileCommand { get; private set; }
        public DelegateCommand CreateNewFileCommand { get; private set; }
        public DelegateCommand UpgradeOptionSelected { get; set; }
        /// <summary>
        /// Written by the three choice commands and read only by UpgradeOptionSelectedExecuted.
        /// </summary>
        private enumRegFlow _enumRegFlow;

        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();   
        }

        public void CreateNewFileCommandExecuted()
        {
            _enumRegFlow = enumRegFlow.RegNew;
        }

        public void UpgradeCommandExecuted()
        {
            _enumRegFlow = enumRegFlow.RegUpgrade;
        }

        public void RestoreDataFileCommandExecuted()
        {
            _enumRegFlow = enumRegFlow.RegRestore;
        }

        protected sealed override void InitializePropertyValidators()
        {
        }

        private void InitializeCommandsAndRequests()
        {
            CreateNewFileCommand = new DelegateCommand(CreateNewFileCommandExecuted);
            UpgradeCommand = new DelegateCommand(UpgradeCommandExecuted);
            RestoreDataFileCommand = new DelegateCommand(RestoreDataFileCommandExecuted);
            UpgradeOptionSelected = new DelegateCommand(UpgradeOptionSelectedExecuted);
            // Upgrade is the default, so confirming without picking an option runs the upgrade.
            _enumRegFlow = enumRegFlow.RegUpgrade;
        }

        public void UpgradeOptionSelectedExecuted()
        {
            // The modal loop is turned on before any file operation; the last two lines turn it
            // off and clear FeatureInProgress whether or not an operation succeeded.
            CQWAppManager.Instance().SetModalLoop(true);
            ViewModelMain.FeatureInProgress = true;
            if(_enumRegFlow == enumRegFlow.RegUpgrade)
            {
                // RegType is set to upgrade before the attempt and set again on success.
                ViewModelMain.RegType = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.RegUpgrade;

                // if upgrade not successful, the usecase needs to get restarted
                if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.Feature_Upgrade))
                {
                    ViewModelMain.FeatureInProgress = false;
                    ViewModelMain.RegType = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.RegUpgrade;
                    ViewModelMain.CloseDialog();
                }
            }
            else if (_enumRegFlow == enumRegFlow.RegRestore)
            {
                if(CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.Feature_Restore))
                {
                    ViewModelMain.FeatureInProgress = false;
                    ViewModelMain.RegType = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.RegRestore;
                    ViewModelMain.CloseDialog();
                }
            }
            else if (_enumRegFlow == enumRegFlow.RegNew)
            {
                // The new-file choice opens with Feature_Convert and, on success, uses the same
                // SKU split as the intro page: Checkbook closes the dialog, other SKUs go to
                // sign-up.
                if(CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.Feature_Convert))
                {
                    ViewModelMain.FeatureInProgress = false;
                    ViewModelMain.RegType = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.RegNew;
                    if (ViewModelMain.IsCheckbookSKU)
                    {
                        ViewModelMain.CloseDialog();
                    }
                    else
                    {
                        ViewModelMain.NavigateForward(new RegistrationPageTwoVm(ViewModelMain), this);
                    }
                }
            }
            CQWAppManager.Instance().SetModalLoop(false);
            ViewModelMain.FeatureInProgress = false;
            
        }
        /// <summary>
        /// Used only inside this page to hold the pending choice until it is confirmed.
        /// </summary>
        public enum enumRegFlow
        {
            RegUpgrade,
            RegRestore,
            RegNew
        }
    }
 }
