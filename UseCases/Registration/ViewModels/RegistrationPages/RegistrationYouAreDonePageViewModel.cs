namespace UseCases.Registration.ViewModels.RegistrationPages
{
    using Intuit.Dalvevik.Quicken.Interface.App;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;
    using Intuit.Dalvevik.Quicken.Interface.Helpers;
    using System.Linq;
    using UseCases.Registration.Model;
    using UseCases.Registration.Resources.Strings;
    using UseCases.Registration.UISurrogates;

    /// <summary>
    /// Represents the View Model for Registration Wizard Steps
    /// </summary>
    public class RegistrationYouAreDonePageViewModel : RegistrationWizardBase
    {
        /// <summary>
        /// stores data object.
        /// </summary>
        private readonly RegistrationData _data;

		/// <summary>
		/// Both options stay false unless the main view model blocks the online password during
		/// registration, and they are fixed once the constructor has run.
		/// </summary>
		private bool _DataFileIsPwdProtected = false;
		private bool _ShowOIPOptions = false;
		private bool _OIPAsDataFilePwd = false;
		/// <summary>
		/// The confirmation the user types when reusing the online password for the data file,
		/// compared against the password entered at sign-in.
		/// </summary>
		private System.Security.SecureString password;
		private string passwordError;
        
		/// <summary>
        /// Initializes a new instance of the <see cref="RegistrationYouAreDonePageViewModel" /> class.
        /// </summary>
        /// <param name="viewModel">parent view model.</param>
        public RegistrationYouAreDonePageViewModel(RegistrationViewModel viewModel) : base(viewModel)
        {
            // Since this is the last step in the registration, closing Quicken is restricted.
            // This will restrict the ability for the user to cancel the wizard when they are done.
            this.ViewModelMain.RestrictClosingQuicken(true);
            this._data = viewModel.RegistrationInformation;
			// The auth interface is only queried when the block flag is set, because the &&
			// short-circuits.
			this._DataFileIsPwdProtected = this.ViewModelMain.BlockOIPDuringReg && this.AuthInterface.IsDataFilePwdProtected();
			this._ShowOIPOptions = this.ViewModelMain.BlockOIPDuringReg && this.AuthInterface.ShowOIPOptionsForDataFilePwd();
			this._OIPAsDataFilePwd = false;
	        viewModel.DialogTitle = RegistrationResources.YouAreDonePageLabel;

			// Starts empty so the comparison in the command handlers never sees a null
			// confirmation, and so any earlier error is cleared.
			this.Password = new System.Security.SecureString();
		}

		/// <summary>
		/// Gets registration info data model
		/// </summary>
		public RegistrationData RegistrationInformation
		{
			get { return this._data; }
		}
		/// <summary>
		/// Gets Login Information form the Quicken
		/// </summary>
		public Intuit.Dalvevik.Quicken.Interface.App.IAuth AuthInterface
		{
			get { return Intuit.Dalvevik.Quicken.Interface.IoC.Resolve<Intuit.Dalvevik.Quicken.Interface.App.IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth"); }
		}
		/// <summary>
		/// Gets Data file is Password Protected
		/// </summary>
		public bool DataFileIsPwdProtected
		{
			get { return this._DataFileIsPwdProtected; }
		}
		/// <summary>
		/// Gets a value indicating whether the password options for the data file are shown
		/// </summary>
		public bool ShowOIPOptions
		{
			get { return this._ShowOIPOptions; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the online password is used as the data file password
		/// </summary>
		public bool OIPAsDataFilePwd
		{
			get
			{
				return this._OIPAsDataFilePwd;
			}
			set
			{
				this._OIPAsDataFilePwd = value;
				// Changing the choice clears a stale mismatch message.
				this.PasswordError = "";
				this.RaisePropertyChanged(() => this.OIPAsDataFilePwd);
			}
		}
		/// <summary>
		/// Gets or sets Confirmed Password
		/// </summary>
		public System.Security.SecureString Password
		{
			get { return this.password; }
			set
			{
				this.password = value;
				// Assigning a new confirmation clears the error. Edits made inside the existing
				// SecureString do not clear it, since no assignment happens.
				this.PasswordError = "";
			}
		}
		/// <summary>
		/// Gets or sets Password Error.
		/// Setting to empty suppresses it.
		/// </summary>
		public string PasswordError
		{
			get { return this.passwordError; }
			set
			{
				this.passwordError = value;
				this.RaisePropertyChanged(() => this.PasswordError);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the online password is not used as the data file password
		/// </summary>
		public bool OIPNotAsDataFilePwd
		{
			get { return !this._OIPAsDataFilePwd; }
			set
			{
				// Inverse view of OIPAsDataFilePwd for a second radio button. Unlike that setter,
				// it raises no change notification and leaves PasswordError alone.
				this._OIPAsDataFilePwd = !value;
			}
		}

		/// <summary>
		/// Initializes the content of the collection of validators that are
		/// used to validates data properties.
		/// </summary>
		protected sealed override void InitializePropertyValidators()
        {
            // This page has no data so just do nothing
        }

        /// <summary>
        /// Initializes the view model parameters
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            this.InitializeCommandsAndRequests();
        }

        /// <summary>
        /// Initializes the commands and requests
        /// </summary>
        private void InitializeCommandsAndRequests()
        {
            this.FinishRegistrationCommand = new DelegateCommand(
                this.OnFinishRegistrationCommandExecuted,
                this.CanFinishRegistrationCommandExecute);

            this.AddAccountCommand = new DelegateCommand(
                this.OnAddAccountCommandExecuted,
                this.CanAddAccountCommandExecute);
        }

        /// <summary>
        /// Gets the FinishRegistrationCommand.
		/// Finish Registration
        /// </summary>
        public DelegateCommand FinishRegistrationCommand { get; private set; }

        /// <summary>
        /// Gets the AddAccountCommand.
        /// AddAccount from Registration window
        /// </summary>
        public DelegateCommand AddAccountCommand { get; private set; }

        /// <summary>
        /// Determines whether the FinishRegistration command can execute.
        /// </summary>
        /// <returns>true if command can execute.</returns>
        public bool CanFinishRegistrationCommandExecute()
        {
            return true;
        }

        /// <summary>
        /// Executes the FinishRegistration command.
        /// </summary>
        private void OnFinishRegistrationCommandExecuted()
        {
			// Marshalled before the check because the same plain-text value is later handed to the
			// onboarding dialog.
			string rawPassword = PasswordHelper.MarshallPasswordString(this._data.Password);
			if (OIPAsDataFilePwd)
            {
				string rawPassword2 = PasswordHelper.MarshallPasswordString(Password);
				// On a mismatch the page stays open with an error and nothing gets onboarded. When
				// the option is off, no comparison is made.
				if ((rawPassword != rawPassword2))
				{
					this.PasswordError = RegistrationResources.OIP_PasswordMismatchMessage;
					return;
				}
            }
			
			// Onboarding runs before CompleteRegistration, so the choice is recorded before the
			// wizard closes.
			this.OnboardUserForOneIntuitPwd();
            this.CompleteRegistration();
			if (this.ViewModelMain.BlockOIPDuringReg)
			{
				// The dialog opens after the wizard has finished and lifted the close restriction.
				AuthInterface.LaunchOneIntuitPasswordOnBoardDialog(rawPassword);
				
			}
        }

        /// <summary>
        /// Determines whether the AddAccount command can execute.
        /// </summary>
        /// <returns>true if command can execute.</returns>
        public bool CanAddAccountCommandExecute()
        {
            // Turned off while the main view model is busy, which stops a second click during the
            // add-account flow.
            return !ViewModelMain.IsBusy;
        }

        /// <summary>
        /// Executes the AddAccount command
        /// </summary>
        private void OnAddAccountCommandExecuted()
		{
            // Same mismatch guard as in the finish handler, so the wizard does not finish with
            // mismatched passwords.
            if (this.OIPAsDataFilePwd)
            {
				string rawPassword = PasswordHelper.MarshallPasswordString(_data.Password);
				string rawPassword2 = PasswordHelper.MarshallPasswordString(Password);
				if ((rawPassword != rawPassword2))
				{
					this.PasswordError = RegistrationResources.OIP_PasswordMismatchMessage;
					return;
				}
			}
			
			this.OnboardUserForOneIntuitPwd();
			this.AuthInterface.InvokeAddAccountFlow();
			// Busy is cleared after the add-account flow returns and before the wizard finishes.
			ViewModelMain.IsBusy = false;
            this.CompleteRegistration();
        }

        /// <summary>
        /// Complete registration code and close Registration window
        /// </summary>
        private void CompleteRegistration()
        {
			// Reverses the restriction set in the constructor. The wizard must release it on every
			// finishing path.
			this.ViewModelMain.RestrictClosingQuicken(false);
            ViewModelMain.FinishRegistration();
        }

        #region Method
        /// <summary>
        /// Send the password to be onboarded.
        /// </summary>
        private void OnboardUserForOneIntuitPwd()
        {
			// Passes the sign-in password, not the confirmation, together with whether it should
			// also become the data file password.
			this.AuthInterface.OnboardUserForOneIntuitPassword(PasswordHelper.MarshallPasswordString(this._data.Password), this.OIPAsDataFilePwd);
		}
        #endregion

    }
}
