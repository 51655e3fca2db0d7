using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using QWClientUploader;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    /// <summary>
    /// The ViewModel of the Registration Mobile opt page.
    /// </summary>
    internal class RegistrationMobileOptPageViewModel : RegistrationWizardBase
    {
        /// <summary>
        /// Wizard step asking whether to turn on mobile sync. The choice starts as on.
        /// </summary>
        private readonly Model.RegistrationData _data;
        private bool _isMobileOpted;
        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationMobileOptPageViewModel" /> class.
        /// </summary>
        /// <param name="vm"> The RegistrationViewModel object. </param>
        public RegistrationMobileOptPageViewModel(RegistrationViewModel vm) : base(vm)
        {
            // Runs after the base constructor has already called InitializeWizardViewModel, so
            // _data is assigned only after the commands exist.
            _data = vm.RegistrationInformation;
            vm.DialogTitle = Resources.Strings.RegistrationResources.MobileAppRegistrationLebel;
            _isMobileOpted = true;
            this.ViewModelMain.IsBusy = false;
            // Passes true to RestrictClosingQuicken while this step is shown.
            this.ViewModelMain.RestrictClosingQuicken(true);
        }

        /// <summary>
        /// Gets the registration data for the current wizard.
        /// </summary>
        public Model.RegistrationData RegistrationInformation
        {
            get { return _data; }
        }

        /// <summary>
        /// Whether the User want to Opt in Garmevo Mobile.
        /// </summary>
        public bool IsMobileOpted
        {
            get { return _isMobileOpted; }
            set { _isMobileOpted = value; }
        }

        /// <summary>
        /// Used to initialize all property validations used for verifying the content
        /// </summary>
        protected override void InitializePropertyValidators()
        {
            // no validations required for this step
        }

        /// <summary>
        /// Call BaseClasses Initialize methods and then calls the 
        /// InitializeCommandsAndRequests to initialize this class specific commands.
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        // This method is used to Initialize the  
        // Commands and Requests availible to the class 
        private void InitializeCommandsAndRequests()
        {
            // Initilaize the command to navigate forward
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
        }

        /// <summary>
        /// Gets the command to navigate to the forward page
        /// </summary>
        public DelegateCommand NavigateForwardCommand { get; private set; }

        /// <summary>
        /// Valid to navigate next page.
        /// </summary>
        /// <returns>Valid to navigate next page</returns>
        public bool CanNavigateForwardExecute()
        {
            // Forward is disabled while busy, so a second click during the step's work is refused.
            return !ViewModelMain.IsBusy;
        }

        /// <summary>
        /// Called when [navigate forward executed].
        /// </summary>
        private void OnNavigateForwardExecuted()
        {
            // Busy is set for the work below and cleared before navigating.
            this.ViewModelMain.IsBusy = true;
            IAuth objAuth = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            // For a non-mobile data file, the step records the choice, registers the cloud user
            // with the user name and zip, and stores the choice as the default cloud sync
            // preference.
            if (this.ViewModelMain.IsNonMobileDataFile)
            {
                if (IsMobileOpted)
                {
                    BehaviorTracker.TrackBehavior(this, "FirstUse/Use Mobile", Intuit.Dalvevik.Quicken.Interface.App.enumEventGroup.CloudServices);
                }
                else
                {
                    BehaviorTracker.TrackBehavior(this, "FirstUse/Don't Use Mobile", Intuit.Dalvevik.Quicken.Interface.App.enumEventGroup.CloudServices);
                }
                InsideQuicken.CSyncInterface.Instance().RegisterCloudUser(this._data.UserName, this._data.Zip);
                // After user is registered, automatically set the default sync settings True or False, 
                // True - To enable save alerts and in app messages
                // False - To disable save alerts and in app messages
                // Default: Disable save alerts and in app messages
                // This will be overidden by user settings too, 
                // if user has selected to enable or disable these from the profile page.
                // We will always try to overide the user selection of these to 
                // true or false based on an optin at DAD screen
                InsideQuicken.CSyncInterface.Instance().SetDefCloudSyncPref(IsMobileOpted);
            }
            else if (this.ViewModelMain.IsQW2013MobileUpgrader)
            {
                this.ViewModelMain.IsBusy = false;
                // If no sync is in progress then call syncNow
                if (!objAuth.IsSyncInProgress() )
                {
                    // Sync with cloud and get the latest data coz Qid is already there.
                    QuickenInteropNS.CQWAppManager.Instance().SyncCloudData();
                }
            }

            this.ViewModelMain.IsBusy = false;
            RegistrationWizardBase vm = null;
            // A signed-up user goes to the final page. Otherwise registration info is reset and
            // the wizard restarts at step one.
            if (objAuth.IsUserSignedup())
            {
                vm = new RegistrationYouAreDonePageViewModel(ViewModelMain);
            }
            else
            {
                ViewModelMain.HasIntuitId = false;
                ViewModelMain.PreExistingAccount = false;
                ViewModelMain.InitRegistrationInformation();
                vm = new RegistrationStepOnePageViewModel(ViewModelMain);
            }

            ViewModelMain.NavigateForward(vm, this);
        }
    }
}
