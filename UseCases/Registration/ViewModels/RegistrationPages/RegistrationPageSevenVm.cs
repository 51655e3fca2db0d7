/*
 * Collects a user name and password for an existing account and signs in on a BackgroundWorker so
 * the dialog stays responsive. The forward command is enabled only while the worker is idle and
 * both fields are filled, and any property change on this view model re-queries it. When the
 * worker finishes, the response code either shows an error message and leaves the user on this
 * page, or, for a pre-existing account that signed in, records the user as signed up, loads user
 * and survey data, creates a grant and picks the next page. Credentials are read from and written
 * to the RegistrationData held by the main view model, so other pages see what is typed here.
 */
using Intuit.Dalvevik.Map;
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Services.Authentication;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Security;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationPageSevenVm : RegistrationWizardBase
    {

        #region Constructor

        public RegistrationPageSevenVm(RegistrationViewModel vm)
            : base(vm)
        {
            // Keeps the RegistrationData taken from the main view model; UserName and Password
            // read and write through it.
            _data = vm.RegistrationInformation;
            // Every property change on this page, including SignInResponse, makes the forward
            // command re-evaluate CanNavigateForwardExecute.
            PropertyChanged += OnDataPropertyChanged;
            // DoSignInWork runs on a thread-pool thread; OnSignInComplete is raised when it
            // finishes, on the starting thread when that thread has a synchronization context.
            SignInWorker.DoWork += DoSignInWork;
            SignInWorker.RunWorkerCompleted += OnSignInComplete;
            vm.DialogTitle = RegistrationResources.SignInPageLabel;
            
        }

        #endregion

        #region Properties

        /// <summary>
        /// One worker per page instance; RunWorkerAsync throws if the worker is already busy, which
        /// is why the forward and backward checks test IsBusy first.
        /// </summary>
        BackgroundWorker SignInWorker = new BackgroundWorker();

        private string _signInRespone;
        private bool m_isformValid;
        private readonly RegistrationData _data;

        public string SignInResponse
        {
            get
            {
                return _signInRespone;
            }
            set
            {
                _signInRespone = value;
                RaisePropertyChanged(() => SignInResponse);
            }
        }

        public RegistrationData RegistrationInformation
        {
            get
            {
                return (_data);
            }
        }

        /// <summary>
        /// The setter raises no notification; the value is only read by CanNavigateForwardExecute
        /// right after CheckRegistrationDataForError sets it.
        /// </summary>
        public bool IsFormValid
        {
            get
            {
                return m_isformValid;
            }
            set
            {
                if (m_isformValid != value)
                {
                    m_isformValid = value;
                }
            }
        }

        public SecureString Password
        {
            get
            {
                return RegistrationInformation.Password;
            }
            set
            {
                RegistrationInformation.Password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string UserName
        {
            get
            {
                return RegistrationInformation.UserName;
            }
            set
            {
                RegistrationInformation.UserName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        protected sealed override void InitializePropertyValidators()
        {

        }
        #endregion

        #region Commands

        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        private void InitializeCommandsAndRequests()
        {

            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted,
                                                          CanNavigateForwardExecute);

            NavigateBackwardCommand = new DelegateCommand(OnNavigateBackwardExecuted,
                                                           CanNavigateBackwardExecute);

            CancelWindowCommand = new DelegateCommand(OnCancelCommmandExecuted,
                                                       CanCancelExecute);

            NavigateToForgottenIdCommand = new DelegateCommand(OnNavigateForgottenIdExecuted,
                                                           CanNavigateForgottenIdExecute);

            NavigateToForgottenPasswordCommand = new DelegateCommand(OnNavigateForgottenPasswordExecuted,
                                                           CanNavigateForgottenPasswordExecute);

            RegisterLaterCommand = new DelegateCommand(OnRegisterLaterExecuted,
                                                       CanRegisterLaterExecute);

        }

        public DelegateCommand CancelWindowCommand { get; private set; }
        public DelegateCommand NavigateForwardCommand { get; private set; }
        public DelegateCommand NavigateBackwardCommand { get; private set; }
        public DelegateCommand NavigateToForgottenIdCommand { get; private set; }
        public DelegateCommand NavigateToForgottenPasswordCommand { get; private set; }
        public DelegateCommand RegisterLaterCommand { get; private set; }

        /// <summary>
        /// Example: with the worker idle, a user name of "a" and a one-character password make this
        /// true; a user name of only spaces makes it false.
        /// </summary>
        public bool CanNavigateForwardExecute()
        {
            if (SignInWorker.IsBusy)
            {
                return false;
            }

            CheckRegistrationDataForError();
            return IsFormValid;
        }

        private void OnNavigateForwardExecuted()
        {
            // While the worker runs, CanNavigateForwardExecute returns false, so the command
            // cannot start a second sign-in.
            SignInWorker.RunWorkerAsync();
            ViewModelMain.IsBusy = true;
        }

        private void DoSignInWork(object sender, DoWorkEventArgs e)
        {
            // The SignUpResponse from SignInUser travels through e.Result and is cast back in
            // OnSignInComplete.
            e.Result = ViewModelMain.SignInUser();
        }

        private void OnSignInComplete(object sender, RunWorkerCompletedEventArgs e)
        {

            // Reading e.Result throws when DoSignInWork ended with an exception, as
            // RunWorkerCompletedEventArgs does whenever Error is set.
            SignUpResponse signUpResponse = (SignUpResponse)e.Result;
            ViewModelMain.IsBusy = false;

            // Each failure code sets a message and returns, keeping the user on this page; only
            // the pre-existing-account code breaks out to choose a next page, and unlisted codes
            // share the default message.
            switch (signUpResponse.ResponseCodeEnum)
            {
                case SignUpReturnCode.SignInFailed_InvalidCredentials:
                    SignInResponse = RegistrationResources.Service_InvalidCredentials_Response;
                    return;

                case SignUpReturnCode.SignUpFailed_ServerInternalError:
                    SignInResponse = RegistrationResources.Service_ServerError_Response;
                    return;

                case SignUpReturnCode.SignUpFailed_ProxyError:
                    SignInResponse = RegistrationResources.Service_ProxyIssue_Response;
                    return;

                case SignUpReturnCode.SignUpFailed_NoInternet:
                    SignInResponse = RegistrationResources.Service_NoInternet_Response;
                    return;
               
                case SignUpReturnCode.SignUp_UnknownError:
                default:

                    SignInResponse = RegistrationResources.Service_FailedDefault_Response;
                    return;

                // Sits after default, but case order does not affect matching in C#, so this code
                // still reaches this branch; the message is cleared and account data is loaded
                // before navigation.
                case SignUpReturnCode.SignUP_PreExistingAccountSignedIn:
                    SignInResponse = "";
                    ViewModelMain.SetUserAsSignedUp();
                    ViewModelMain.ReadUserInfo();
                    ViewModelMain.ReadSurveyInfo();
                    ViewModelMain.CreateUserGrant();
                    break;
            }

            RegistrationWizardBase nextPage = null;

            // Goes to RegistrationPageCompleteProfileVm when the security level is not high or
            // there is no email, else to RegistrationPageThreeVm when the vault does not report
            // the user as registered, else to RegistrationPageYouAreDoneVm.
            if(!ViewModelMain.IsHighSecLevel || ViewModelMain.NoEmail)
            {
                nextPage = new RegistrationPageCompleteProfileVm(ViewModelMain);
            }
            else if(!ViewModelMain.Vault.IsUserRegistered())
            {
                nextPage = new RegistrationPageThreeVm(ViewModelMain);
            }
            else
            {
                nextPage = new RegistrationPageYouAreDoneVm(ViewModelMain);
            }

            ViewModelMain.NavigateForward(nextPage, this);
        }

        private bool CanNavigateBackwardExecute()
        {
            return !SignInWorker.IsBusy;
        }

        private void OnNavigateBackwardExecuted()
        {
            // Going back resets both account flags and sets both stored passwords to null, so the
            // sign-up page starts without credentials.
            ViewModelMain.HasIntuitId = false;
            ViewModelMain.PreExistingAccount = false;
            ViewModelMain.RegistrationInformation.Password = null;
            ViewModelMain.RegistrationInformation.ConfirmedPassword = null;
            ViewModelMain.NavigatgeBackward(new RegistrationPageTwoVm(ViewModelMain));
        }

        private bool CanCancelExecute()
        {
            return true;
        }

        private void OnCancelCommmandExecuted()
        {
            ViewModelMain.CancelWindow();
        }

        public bool CanNavigateForgottenIdExecute()
        {
            return true;
        }

        private void OnNavigateForgottenIdExecuted()
        {
            // Resolves the authentication service by name on each click and opens the returned
            // recovery address with the system's default handler.
            IAuthenticationServices authenticationServices = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices");
            Process.Start(authenticationServices.GetIUSUsernameRecoveryURL());
        }

        public bool CanNavigateForgottenPasswordExecute()
        {
            return true;
        }

        private void OnNavigateForgottenPasswordExecuted()
        {
            IAuthenticationServices authenticationServices = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices");
            Process.Start(authenticationServices.GetIUSPasswordRecoveryURL());
        }

        private bool CanRegisterLaterExecute()
        {
            return true;
        }

        private void OnRegisterLaterExecuted()
        {
            ViewModelMain.FlagRegistrationForLater();
        }

        #endregion

        #region events
        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-querying CanExecute reruns the validation in CanNavigateForwardExecute, so the
            // button follows every edit.
            NavigateForwardCommand.RaiseCanExecuteChanged();
        }
        #endregion

        /// <summary>
        /// Starts from invalid and becomes valid only when both fields are non-null, the user name
        /// has a non-whitespace character and the password has at least one character.
        /// </summary>
        private void CheckRegistrationDataForError()
        {
            IsFormValid = false;

            if (UserName != null && Password != null)
            {
                if (string.IsNullOrWhiteSpace(UserName))
                {
                    return;
                }

                if (Password.Length == 0)
                {
                    return;
                }

                IsFormValid = true;
            }
        }
    }
}
