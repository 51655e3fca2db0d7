namespace UseCases.Registration.ViewModels.RegistrationPages
{
    using Intuit.Dalvevik.Quicken.Interface.App;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;
    using Intuit.Dalvevik.Services.Authentication;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using UseCases.Registration.Model;
    using UseCases.Registration.UISurrogates;

    /// <summary>
    /// Registration Login Page
    /// </summary>
    public class RegistrationSignInPageViewModel : RegistrationWizardBase
    {
        /// <summary>
        /// stores SignInResponse
        /// </summary>
        private string _signInRespone;
        
        /// <summary>
        /// stores model data property
        /// </summary>
        private readonly RegistrationData _data;

        /// <summary>
        /// Stores whether or not intuit Id is passed in via installation.
        /// </summary>
        private bool _prePopIntuitID;

        /// <summary>
        /// One worker per page. Its IsBusy state gates forward, cancel and create-login so only one
        /// sign-in runs at a time.
        /// </summary>
        private BackgroundWorker SignInWorker = new BackgroundWorker();
        
        private bool m_isformValid;

        /// <summary>
        /// Initializes a new instance of the RegistrationSignInPageViewModel class.
        /// </summary>
        /// <param name="viewModel">view model object.</param>
        /// <param name="prePopIntuitID">when flag is true and the user is signed up, pre populates IntuitID with the signed-in user name.</param>
        public RegistrationSignInPageViewModel(RegistrationViewModel viewModel, bool prePopIntuitID = false) : base(viewModel)
        {
            this._data = viewModel.RegistrationInformation;
            // Any property change on this page rechecks whether Next is enabled, so typing in the
            // username or password updates the button.
            this.PropertyChanged += new PropertyChangedEventHandler(OnDataPropertyChanged);
            this.SignInWorker.DoWork += new DoWorkEventHandler(this.DoSignInWork);
            this.SignInWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnSignInComplete);
            viewModel.DialogTitle = UseCases.Registration.Resources.Strings.RegistrationResources.SignInPageLabel;
            // Set as soon as the page is built, so the main view model treats this flow as signing
            // in an existing user. The create-login path resets it.
            ViewModelMain.ExistingUserSignIn = true;
            var iAuth = Intuit.Dalvevik.Quicken.Interface.IoC.Resolve<Intuit.Dalvevik.Quicken.Interface.App.IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
            // The username is filled in only when pre-population is requested and the user is
            // already signed up.
            if (prePopIntuitID && iAuth.IsUserSignedup())
            {
                this._prePopIntuitID = true;
                this.UserName = iAuth.GetAuthUserName();
            }
        }

        /// <summary>
        /// Gets or sets SignInResponse
        /// </summary>
        public string SignInResponse
        {
            get
            {
                return _signInRespone;
            }

            set
            {
                _signInRespone = value;
                this.RaisePropertyChanged(() => this.SignInResponse);
            }
        }

        /// <summary>
        /// Gets registration information data model
        /// </summary>
        public RegistrationData RegistrationInformation
        {
            get { return this._data; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether form is valid.
        /// </summary>
        public bool IsFormValid
        {
            get
            {
                return this.m_isformValid;
            }

            set
            {
                // No change notification is raised, so the view is not told directly when this
                // changes. It is only read by CanNavigateForwardExecute.
                if (this.m_isformValid != value)
                {
                    this.m_isformValid = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets Password.
        /// </summary>
        public System.Security.SecureString Password
        {
            get
            {
                // Reads and writes go straight to the shared registration data, so later pages see
                // the same values.
                return (this.RegistrationInformation.Password);
            }

            set
            {
                this.RegistrationInformation.Password = value;
                this.RaisePropertyChanged(() => this.Password);
            }
        }

        /// <summary>
        /// Gets or sets UserName.
        /// </summary>
        public string UserName
        {
            get
            {
                return (this.RegistrationInformation.UserName);
            }

            set
            {
                this.RegistrationInformation.UserName = value;
                this.RaisePropertyChanged(() => this.UserName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not intuit Id is pre populated.
        /// </summary>
        public bool PrePopIntuitID
        {
            get
            {
                return this._prePopIntuitID;
            }
        }

        /// <summary>
        /// Initializes the content of the collection of validators that are
        /// used to validates data properties.
        /// </summary>
        protected sealed override void InitializePropertyValidators()
        {
            // This page has no validators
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
            this.NavigateForwardCommand = new DelegateCommand(
                this.OnNavigateForwardExecuted,
                this.CanNavigateForwardExecute);
                
            this.NavigateToForgottenIdCommand = new DelegateCommand(
                this.OnNavigateForgottenIdExecuted,
                this.CanNavigateForgottenIdExecute);

            this.NavigateToForgottenPasswordCommand = new DelegateCommand(
                this.OnNavigateForgottenPasswordExecuted,
                this.CanNavigateForgottenPasswordExecute);

            this.RegisterLaterCommand = new DelegateCommand(
                this.OnRegisterLaterExecuted,
                this.CanRegisterLaterExecute);

            this.SignOutFromIntuitIdCommand = new DelegateCommand(
                this.OnSignOutFromIntuitIdExecuted);

            this.IntuitIDLinkCommand = new DelegateCommand(
                this.OnIntuitIDLinkExecuted,
                this.CanIntuitIDLinkExecute);

            this.UseCreateLoginCommand = new DelegateCommand(
                this.OnUseCreateLoginExecuted,
                this.CanUseCreateLoginExecute);
        }

        private void DoSignInWork(object sender, DoWorkEventArgs e)
        {
            if (ViewModelMain.PreExistingAccount)
            {
                QWClientUploader.BehaviorTracker.TrackBehavior(this, "FirstUse/SignUpWithExistingUserName", enumEventGroup.MSDE_FirstUse);
            }
            else
            {
                QWClientUploader.BehaviorTracker.TrackBehavior(this, "FirstUse/SignIn", enumEventGroup.MSDE_FirstUse);
            }
            // Runs on the worker thread. The result is cast to SignUpResponse in OnSignInComplete,
            // so SignInUser must return one.
            e.Result = ViewModelMain.SignInUser();
        }

        private void OnSignInComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs back on the thread that started the worker, so UI-bound properties can be set
            // here.
            SignUpResponse response = (SignUpResponse)e.Result;
            // Busy is cleared before the switch, so every result, including errors, re-enables the
            // UI.
            ViewModelMain.IsBusy = false;
            switch (response.ResponseCodeEnum)
            {
                case SignUpReturnCode.InvalidData:
                    {
                        // For a pre-filled ID this may sign the user out and jump to step one. The
                        // invalid-credentials message is still set afterwards.
                        this.ValidateUserName();
                        this.SignInResponse = UseCases.Registration.Resources.Strings.RegistrationResources.Service_InvalidCredentials_Response;
                        return;
                    }
                case SignUpReturnCode.ServiceError:
                    {
                        this.SignInResponse = UseCases.Registration.Resources.Strings.RegistrationResources.Service_ServerError_Response;
                        return;
                    }
                case SignUpReturnCode.ProxyServerError:
                    {
                        this.SignInResponse = UseCases.Registration.Resources.Strings.RegistrationResources.Service_ProxyIssue_Response;
                        return;
                    }
                case SignUpReturnCode.NoInternet:
                    {
                        this.SignInResponse = UseCases.Registration.Resources.Strings.RegistrationResources.Service_NoInternet_Response;
                        return;
                    }
                case SignUpReturnCode.NoResult:// This return code is for authentication when no response is found.  The call is going into start registration (This should never happen).
                    {
                        // Breaks out rather than returning, so control falls to the default
                        // failure message below the switch. Codes without a case also end up
                        // there.
                        break;
                    }
                case SignUpReturnCode.OperationSuccessful:
                    {
                        this.SignInResponse = string.Empty;
                        ViewModelMain.SetUserAsSignedUp();
						// Keeps the values entered earlier, because ReadUserInfo may overwrite
						// them with what the service stores.
						var enteredValues = new RegistrationData()
						{
							EmailAddress = ViewModelMain.RegistrationInformation.EmailAddress,
							SelectedSecurityQuestion = ViewModelMain.RegistrationInformation.SelectedSecurityQuestion,
							SecurityQuestionAnswer = ViewModelMain.RegistrationInformation.SecurityQuestionAnswer,
						};
						ViewModelMain.ReadUserInfo();
						if (ViewModelMain.PreExistingAccount)
						{
							// For a pre-existing account, each field the service returned empty is
							// filled back from the local copy. A null is not treated as empty, so
							// it is not refilled.
							if (ViewModelMain.RegistrationInformation.EmailAddress == string.Empty)
								ViewModelMain.RegistrationInformation.EmailAddress = enteredValues.EmailAddress;
							if (ViewModelMain.RegistrationInformation.SelectedSecurityQuestion == string.Empty)
								ViewModelMain.RegistrationInformation.SelectedSecurityQuestion = enteredValues.SelectedSecurityQuestion;
							if (ViewModelMain.RegistrationInformation.SecurityQuestionAnswer == string.Empty)
								ViewModelMain.RegistrationInformation.SecurityQuestionAnswer = enteredValues.SecurityQuestionAnswer;
						}
						ViewModelMain.ReadSurveyInfo();
						// Runs after ReadUserInfo, because the user id it checks comes from the
						// data that was just read.
						if (ViewModelMain.NeedToCreateGrantForQuicken(ViewModelMain.RegistrationInformation.UserId))
						{
							ViewModelMain.CreateUserGrant();
						}
						RegistrationWizardBase nextViewModel = null;
                        
						// The order of these checks sets priority. A missing email wins over
						// everything else, and the done page is only reached when every earlier
						// check passes.
						if (ViewModelMain.NoEmail)
                        {
                            nextViewModel = new RegistrationSignInFailedPageViewModel(this.ViewModelMain);
                        }
                        else if (!ViewModelMain.IsHighSecLevel)
                        {
                            nextViewModel = new RegistrationCompleteProfilePageViewModel(this.ViewModelMain);
                        }
                        else if (!ViewModelMain.IsProductRegistered)
                        {
                            nextViewModel = new RegistrationStepTwoPageViewModel(this.ViewModelMain);
                        }
                        else if (ViewModelMain.NoZipCode && ViewModelMain.CountryIsUS)
                        {
                            nextViewModel = new RegistrationCompleteProfilePageViewModel(this.ViewModelMain);
                        }
                        else if (ViewModelMain.CountryIsCanada || ViewModelMain.MenuInterface.DeluxeGoldMasterVersion())
						{
							nextViewModel = new RegistrationYouAreDonePageViewModel(this.ViewModelMain);
						}
						else
						{
							nextViewModel = new RegistrationMobileOptPageViewModel(this.ViewModelMain);
						}
                        // This is reached only on success. Every other result leaves the user on
                        // this page with a message.
                        ViewModelMain.NavigateForward(nextViewModel, this);
                        return;
                    }
            }
            // Reached for NoResult and for any return code that has no case above.
            this.SignInResponse = UseCases.Registration.Resources.Strings.RegistrationResources.Service_FailedDefault_Response;
        }

        private void ValidateUserName()
        {
            // Only a pre-filled ID is rechecked, since it may belong to a session other than the
            // credentials just rejected.
            if (this.PrePopIntuitID)// check username if previously registered and registration setting indicates launch from menu.
            {
                IAuthenticationServices authenticationServices = Intuit.Dalvevik.Quicken.Interface.IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices");
                authenticationServices.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
                SignUpReturnCode statusCode = authenticationServices.CheckUsernameAvailability(this.UserName);
                // The username is cleared and the wizard goes back to step one only if the
                // sign-out dialog reports success. Otherwise the user stays on this page.
                if (statusCode == SignUpReturnCode.OperationUnsuccessful)
                {
                    var iAuth = Intuit.Dalvevik.Quicken.Interface.IoC.Resolve<Intuit.Dalvevik.Quicken.Interface.App.IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
                    if (iAuth.LaunchSignOutDialog()) // sign out from intuit id
                    {
                        this.UserName = string.Empty;
                        var nextViewModel = new RegistrationStepOnePageViewModel(this.ViewModelMain);
                        ViewModelMain.NavigateForward(nextViewModel, this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the NavigateForwardCommand.
        /// Signs in user to QM online services
        /// </summary>
        public DelegateCommand NavigateForwardCommand { get; private set; }

        /// <summary>
        /// Gets the NavigateToForgottenIdCommand.
        /// Navigates to IUS forgot ID portal
        /// </summary>
        public DelegateCommand NavigateToForgottenIdCommand { get; private set; }

        /// <summary>
        /// Gets the NavigateToForgottenPasswordCommand.
        /// Navigates to IUS forgot password portal
        /// </summary>
        public DelegateCommand NavigateToForgottenPasswordCommand { get; private set; }

        /// <summary>
        /// Gets the RegisterLaterCommand.
        /// Continues registration locally, but defers the registration process.
        /// </summary>
        public DelegateCommand RegisterLaterCommand { get; private set; }

        /// <summary>
        /// Gets the SignOutFromIntuitIdCommand.
        /// Registration type 5
        /// </summary>
        public DelegateCommand SignOutFromIntuitIdCommand { get; private set; }

        /// <summary>
        /// Gets the IntuitIDLinkCommand.
        /// Launches IntuitIDURL 
        /// </summary>
        public DelegateCommand IntuitIDLinkCommand { get; private set; }

        /// <summary>
        /// Gets the UseCreateLoginCommand.
        /// User option to create a login for a pre-exisiting account.
        /// </summary>
        public DelegateCommand UseCreateLoginCommand { get; private set; }

        /// <summary>
        /// Determines whether the NavigateForward command can execute.
        /// </summary>
        /// <returns>true if command can execute.</returns>
        public bool CanNavigateForwardExecute()
        {
            // While a sign-in is in flight, Next stays disabled and no validation runs.
            if (this.SignInWorker.IsBusy)
                return false;
            // Validation runs as a side effect each time the command queries CanExecute.
            this.CheckRegistrationDataForError();
            return (this.IsFormValid);
        }

        /// <summary>
        /// Executes the NavigateForward command
        /// </summary>
        private void OnNavigateForwardExecuted()
        {
            // The worker is started before the busy flag is set, so a second click is already
            // refused by the worker's IsBusy check.
            SignInWorker.RunWorkerAsync();
            ViewModelMain.IsBusy = true;
        }

        /// <summary>
        /// Determine when we can cancel onboarding from this window
        /// </summary>
        /// <returns>true if cancel can execute.</returns>
        protected override bool CanCancelExecute()
        {
            // Cancelling mid sign-in is blocked, so the completion handler never runs against a
            // closed window.
            return !SignInWorker.IsBusy;
        }

        protected override void OnCancelCommmandExecuted()
        {
            ViewModelMain.CancelWindow();
        }

        /// <summary>
        /// Determines whether the NavigateToForgottenId command can execute.
        /// </summary>
        /// <returns>true if command can execute.</returns>
        public bool CanNavigateForgottenIdExecute()
        {
            return (true);
        }

        /// <summary>
        /// Executes the NavigateForgottenId command
        /// </summary>
        private void OnNavigateForgottenIdExecuted()
        {
            // Failures to open the browser or build the link are swallowed, and the page stays
            // usable.
            try
            {
                QWClientUploader.BehaviorTracker.TrackBehavior(this, "FirstUse/ForgotID", enumEventGroup.MSDE_FirstUse);
                Process.Start(Intuit.Dalvevik.Quicken.Interface.IoC.Resolve<Intuit.Dalvevik.Services.Authentication.IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").GetIUSUsernameRecoveryURL(this.UserName));
            }
            catch { }
        }

        /// <summary>
        /// Determines whether the NavigateToForgottenPassword command can execute.
        /// </summary>
        /// <returns>true if command can execute.</returns>
        public bool CanNavigateForgottenPasswordExecute()
        {
            return (true);
        }

        /// <summary>
        /// Executes the NavigateForgottenPassword command
        /// </summary>
        private void OnNavigateForgottenPasswordExecuted()
        {
            try
            {
                QWClientUploader.BehaviorTracker.TrackBehavior(this, "FirstUse/ForgotPwd", enumEventGroup.MSDE_FirstUse);
                Process.Start(Intuit.Dalvevik.Quicken.Interface.IoC.Resolve<Intuit.Dalvevik.Services.Authentication.IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").GetIUSPasswordRecoveryURL(this.UserName));
            }
            catch { }
        }

        private bool CanRegisterLaterExecute()
        {
            return (true);
        }

        private void OnRegisterLaterExecuted()
        {
            QWClientUploader.BehaviorTracker.TrackBehavior(this, "FirstUse/UseWithoutConnecting", enumEventGroup.MSDE_FirstUse);
            ViewModelMain.FlagRegistrationForLater();
        }

        private void OnSignOutFromIntuitIdExecuted()
        {
            // Nothing happens unless the sign-out succeeds. If it does, this window closes and
            // registration restarts as type 5.
            if (QuickenInteropNS.CQWAppManager.Instance().DoIntuitIDSignOut())
            {
                ViewModelMain.CancelWindow();
                RegistrationIntroEventArgs args = new RegistrationIntroEventArgs();
                args.RegFlowEnum = Intuit.Dalvevik.Quicken.Interface.App.RegFlowSelection.RegistrationType.Type5;
                QuickenInteropNS.CQWAppManager.Instance().handleRegistrationIntro(null, args);
            }
        }

        private void OnIntuitIDLinkExecuted()
        {
			try
			{
				System.Diagnostics.Process.Start((string)RegistrationSettings.Default["IntuitIDUrl"]);
			}
			catch
			{
			}
        }

        private bool CanIntuitIDLinkExecute()
        {
            return true;
        }

        /// <summary>
        /// User would like to use create login rather than signin into existing account
        /// </summary>
        private void OnUseCreateLoginExecuted()
        {
            // Clears what the sign-in flow collected, so step one starts empty and is treated as a
            // new account.
            ViewModelMain.RegistrationInformation.EmailAddress = null;
            ViewModelMain.RegistrationInformation.SecurityQuestionAnswer = null;
            ViewModelMain.RegistrationInformation.SelectedSecurityQuestion = null;
            ViewModelMain.RegistrationInformation.Password = null;
            ViewModelMain.RegistrationInformation.ConfirmedPassword = null;
            ViewModelMain.HasIntuitId = false;
            ViewModelMain.PreExistingAccount = false;
            ViewModelMain.ExistingUserSignIn = false;
            // Set before CurrentViewModel, so the new page can navigate back here.
            ViewModelMain.PreviousPageViewModel = this;
            ViewModelMain.CurrentViewModel = new RegistrationStepOnePageViewModel(ViewModelMain);
        }

        private bool CanUseCreateLoginExecute()
        {
            if (SignInWorker.IsBusy)
            {
                return false;
            }
            return true;
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NavigateForwardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This method validates registration form
        /// </summary>
        private void CheckRegistrationDataForError()
        {
            // Set IsFormValid to false until we complete validation.
            this.IsFormValid = false;

            // only do validation when data is not null
            if (this.UserName != null && this.Password != null)
            {
                // Only the username is trimmed. A password of spaces counts as entered, because
                // only its length is checked.
                var username = this.UserName.Trim();
                var password = this.Password;

                if (string.IsNullOrWhiteSpace(username))
                {
                    return;
                }

                if (password.Length == 0)
                {
                    return;
                }

                // Reached only when both fields are present and non-empty. Every other path leaves
                // the form invalid.
                this.IsFormValid = true;
            }
        }
    }
}
