/*
 * First page of the registration wizard, offering three starts: create a new data file, upgrade an
 * existing one, or convert from Money. The title is the resource title with the application
 * version appended when an IAuth service resolves. Create and convert both open a native file
 * dialog through the CQWAppManager singleton. They bracket that call with the FeatureInProgress
 * and FTU-in-progress flags and clear both at the end whether or not a file opened. Upgrade only
 * records the choice and moves to the upgrade options page.
 */
using System;
using QuickenInteropNS;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationIntroPageViewModel : RegistrationWizardBase
    {
        private string _IntroTitle;
        public string IntroTitle
        {
            get { return _IntroTitle; }
            set { _IntroTitle = value; }
        }

        public RegistrationIntroPageViewModel(RegistrationViewModel vm) : base(vm)
        {
            _IntroTitle = RegistrationResources.Registration_Intro_Page_Title;

            IAuth authGetter = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            if (authGetter != null)
            {
                // The version text is appended directly, with no separator added here.
                _IntroTitle += authGetter.GetApplicationVersion();
            }

        }

        /// <summary>
        /// Stays true until InitializeCommandsAndRequests replaces it with whether Money is
        /// installed.
        /// </summary>
        private bool _MoneyConversion = true;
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

        public Boolean MoneyConversion
        {
            get
            {
                return _MoneyConversion;
            }
            set
            {
                _MoneyConversion = value;
            }
        }

        public void CreateNewFileExecuted()
        {
             ViewModelMain.FeatureInProgress = true;
             CQWAppManager.Instance().SetFTUInProgress(true);

            //open new file
             if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.CREATE_NEW))
             {
                // FeatureInProgress is cleared before any navigation so the next page starts
                // without it; it is cleared again at the end of the method.
                ViewModelMain.FeatureInProgress = false;

                ViewModelMain.RegType = RegFlowSelection.RegistrationType.OPEN_NEW_FILE;

                //if file type is Checkbook then no further registration pages
                if (ViewModelMain.IsCheckBookSKU)
                {   
                    // close already running dialog
                    ViewModelMain.CloseDialog();
                }
                else if (CQWAppManager.Instance().IsFTUFlowNeeded()) //otherwise continue with registration
                {
                    // Closing is restricted only when the flow continues into step one. If the SKU
                    // is not checkbook and no FTU flow is needed, the dialog is left as it is.
                    ViewModelMain.RestrictClosingQuicken(true);
                    ViewModelMain.NavigateForward(new RegistrationStepOnePageViewModel(ViewModelMain), this);
                }
            }
             ViewModelMain.FeatureInProgress = false;
             CQWAppManager.Instance().SetFTUInProgress(false);
        }

        public void UpgradeFileExecuted() //Upgrade Quicken Data
        {
            // No file is opened here; the upgrade options page does that.
            ViewModelMain.RegType = RegFlowSelection.RegistrationType.OPEN_FILE_UPGRADE;
            ViewModelMain.NavigateForward(new RegistrationUpgradeOptionPageViewModel(ViewModelMain),this);
        }

        public void ConvertFileExecuted() //Convert frpm Money
        {
            ViewModelMain.FeatureInProgress = true;
            CQWAppManager.Instance().SetFTUInProgress(true); //tells quicken FTU is in progress and to follow FTU path

            //invoke native dialog and open a file/migrate to capabilities
            if (CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.CREATE_NEW))
            {
                // FeatureInProgress is cleared before the registration dialog closes.
                ViewModelMain.FeatureInProgress = false;
                //close the registration screens before converting from money.
                ViewModelMain.CloseDialog();

                // RegType is set after the dialog closes and before the MIGRATION open. The FTU
                // flag is still true during that second call, and its result is not checked.
                ViewModelMain.RegType = RegFlowSelection.RegistrationType.OPEN_MONEY_CONVERSION;

                //convert/migrate the money file separately.
                CQWAppManager.Instance().HandleFileOpen(CQWAppManager.RegTypeSelected.MIGRATION);
            }
            ViewModelMain.FeatureInProgress = false;
            CQWAppManager.Instance().SetFTUInProgress(false);//reset the FTU to false.
        }
    }
}
