/*
 * Collects an email, a password with its confirmation and a security answer for a new account,
 * validates them, and signs the user up on a BackgroundWorker. Four property validators are
 * registered with the base class, and CheckRegistrationDataForError treats a blank base Error,
 * together with all four fields being non-null, as a valid form. IsFormValid and the worker's busy
 * state gate the forward command. When the worker finishes, success records the user and
 * navigates, a pre-existing account is sent to the sign-in page, and any other outcome clears the
 * sign-up data and shows a failure page. All entered values are stored on the RegistrationData of
 * the main view model.
 */
using Intuit.Dalvevik.Map;
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using Intuit.Dalvevik.Quicken.Interface.App;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Security;
using System.Windows.Threading;
using UseCases.Registration.Helper;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{

    public class RegistrationPageTwoVm : RegistrationWizardBase
    {

        #region Constructor

        public RegistrationPageTwoVm(RegistrationViewModel vm)
            : base(vm)
        {
            _data = vm.RegistrationInformation;
            PropertyChanged += OnDataPropertyChanged;
            SetLists();
            // SetLists must run first, because the list is null until then; this also overwrites
            // any question already selected on the shared data.
            RegistrationInformation.SelectedSecurityQuestion = _securityQuestions[0];
            // DoSignUpWork runs on a thread-pool thread and OnSignupAttemptComplete runs when it
            // finishes.
            SignUpWorker.DoWork += DoSignUpWork;
            SignUpWorker.RunWorkerCompleted += OnSignupAttemptComplete;
            vm.DialogTitle = RegistrationResources.SignUpPageLabel;   
        }

        #endregion

        #region Properties
        BackgroundWorker SignUpWorker = new BackgroundWorker();

        private ObservableCollection<string> _securityQuestions;

        private bool m_isformValid;

        public ObservableCollection<string> SecurityQuestions
        {
            get
            {
                return _securityQuestions;
            }
        }

        /// <summary>
        /// Backs SignUpStarted, which is true from the forward click until the completion handler
        /// ends.
        /// </summary>
        private bool _beginSignup;

        /// <summary>
        /// Validation below reads base.Error, not this property.
        /// </summary>
        public string Error { get; protected set; }

        private readonly RegistrationData _data;

        public RegistrationData RegistrationInformation
        {
            get
            {
                return (_data);
            }
        }

        /// <summary>
        /// Notifies only on an actual change; that notification reaches OnDataPropertyChanged,
        /// which re-queries the forward command.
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
                    RaisePropertyChanged(() => IsFormValid);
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
                // Also notifies ConfirmedPassword, whose validator compares it with Password.
                RaisePropertyChanged(() => ConfirmedPassword);
            }
        }
        public SecureString ConfirmedPassword
        {
            get
            {
                return RegistrationInformation.ConfirmedPassword;
            }
            set
            {
                RegistrationInformation.ConfirmedPassword = value;
                RaisePropertyChanged(() => ConfirmedPassword);
            }
        }

        private void SetLists()
        {

            // Sixteen entries; the constructor selects index 0.
            _securityQuestions = new ObservableCollection<String>
            {
                RegistrationResources.SecurityQuestion_One,
                RegistrationResources.SecurityQuestion_Two,
                RegistrationResources.SecurityQuestion_Four,
                RegistrationResources.SecurityQuestion_Five,
                RegistrationResources.SecurityQuestion_Six,
                RegistrationResources.SecurityQuestion_Seven,
                RegistrationResources.SecurityQuestion_Eight,
                RegistrationResources.SecurityQuestion_Nine,
                RegistrationResources.SecurityQuestion_Ten,
                RegistrationResources.SecurityQuestion_Eleven,
                RegistrationResources.SecurityQuestion_Twelve,
                RegistrationResources.SecurityQuestion_Thirteen,
                RegistrationResources.SecurityQuestion_Fourteen,
                RegistrationResources.SecurityQuestion_Fifteen,
                RegistrationResources.SecurityQuestion_Sixteen,
                RegistrationResources.SecurityQuestion_Seventeen
            };
        }

        public string SecurityQuestionAnswer
        {
            get
            {
                return RegistrationInformation.SecurityQuestionAnswer;
            }
            set
            {
                RegistrationInformation.SecurityQuestionAnswer = value;
                RaisePropertyChanged(() => SecurityQuestionAnswer);
            }
        }

        public string EmailAddress
        {
            get
            {
                return RegistrationInformation.EmailAddress;
            }
            set
            {
                RegistrationInformation.EmailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }
        public bool SignUpStarted
        {
            get
            {
                return _beginSignup;
            }

            set
            {
                if (_beginSignup != value)
                {
                    _beginSignup = value;
                    RaisePropertyChanged(() => SignUpStarted);
                }
            }
        }
        #endregion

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

            UseExistingLoginCommand = new DelegateCommand(OnUseExistingLoginExecuted,
                                                           CanUseExistingLoginExecute);

            RegisterLaterCommand = new DelegateCommand(OnRegisterLaterExecuted,
                                                       CanRegisterLaterExecute);

            IntuitIDLinkCommand = new DelegateCommand(OnIntuitIDLinkExecuted,
                                                 CanIntuitIDLinkExecute);


        }

        public DelegateCommand CancelWindowCommand { get; private set; }
        public DelegateCommand NavigateForwardCommand { get; private set; }
        public DelegateCommand NavigateBackwardCommand { get; private set; }
        public DelegateCommand UseExistingLoginCommand { get; private set; }
        public DelegateCommand IntuitIDLinkCommand { get; private set; }
        public DelegateCommand RegisterLaterCommand { get; private set; }

        /// <summary>
        /// Disabled while the worker runs; otherwise validation is redone on every query and its
        /// result returned.
        /// </summary>
        public bool CanNavigateForwardExecute()
        {
            if (SignUpWorker.IsBusy)
            {
                return false;
            }

            CheckRegistrationDataForError();

            return IsFormValid;
        }

        private void OnNavigateForwardExecuted()
        {
            // Set before the worker starts, so anything bound to it sees the sign-up as started
            // even before the busy indicator appears.
            SignUpStarted = true;
            SignUpWorker.RunWorkerAsync();
            ViewModelMain.IsBusy = true;
        }

        private void DoSignUpWork(object sender, DoWorkEventArgs e)
        {
            // SignUpUser runs only when CheckUser returns false; the completion handler never
            // reads e.Result and instead uses SignUpFailed and PreExistingAccount on the main view
            // model.
            if (!ViewModelMain.CheckUser())
            {
                e.Result = ViewModelMain.SignUpUser();
            }
        }

        private void OnSignupAttemptComplete(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            ViewModelMain.IsBusy = false;

            // The first test wins: no exception and no failure flag completes sign-up and
            // navigates; no exception with a pre-existing account navigates to sign-in; everything
            // else, including a worker exception, clears the data and shows
            // RegistrationPageSignInFailed.
            if (runWorkerCompletedEventArgs.Error == null && !ViewModelMain.SignUpFailed)
            {
                ViewModelMain.SetUserAsSignedUp();
                ViewModelMain.ReadUserInfo();
                ViewModelMain.ReadSurveyInfo();
                ViewModelMain.CreateUserGrant();
                // Queued on the dispatcher of the thread running this handler, so navigation runs
                // only after this handler returns and SignUpStarted has been reset.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)DoForwardNavigation);
            }
            else if (runWorkerCompletedEventArgs.Error == null && ViewModelMain.PreExistingAccount == true)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)DoForwardNavigation);
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    ViewModelMain.ClearSignUpInfo();
                    ViewModelMain.CurrentViewModel = new RegistrationPageSignInFailed(ViewModelMain);
                }));
            }
            SignUpStarted = false;
        }

        private void DoForwardNavigation()
        {
            // The forward navigation logic here
            RegistrationWizardBase nextPage = null;

            // The email becomes the user name, so the sign-in page opens with it already filled
            // in.
            RegistrationInformation.UserName = EmailAddress;

            // PreExistingAccount is checked before the vault, so it takes priority.
            if (ViewModelMain.PreExistingAccount)
            {
                // if its an existing account, clear previously typed passwords and
                // go to sign in page to get credentials
                ViewModelMain.RegistrationInformation.Password = new SecureString();
                nextPage = new RegistrationPageSevenVm(ViewModelMain);
            }
            else if (!ViewModelMain.Vault.IsUserRegistered())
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
            return !SignUpWorker.IsBusy;
        }

        private void OnNavigateBackwardExecuted()
        {
            // Clearing the SecureString objects in place also empties them on
            // RegistrationInformation, because these properties return its objects; the null
            // checks cover leaving before anything was typed.
            if(Password != null)
            {
                Password.Clear();
            }

            if(ConfirmedPassword != null)
            {
                ConfirmedPassword.Clear();
            }

            ViewModelMain.NavigatgeBackward(new RegistrationPageOneVm(ViewModelMain));
        }

        private bool CanCancelExecute()
        {
            return true;
        }

        private void OnUseExistingLoginExecuted()
        {
            // Marks that the user has an ID, stores this page as the previous one, and swaps in an
            // empty password; it sets CurrentViewModel directly instead of calling
            // NavigateForward.
            ViewModelMain.HasIntuitId = true;
            ViewModelMain.PreExistingAccount = false;
            ViewModelMain.PreviousPageViewModel = this;
            ViewModelMain.RegistrationInformation.Password = new SecureString();
            ViewModelMain.CurrentViewModel = new RegistrationPageSevenVm(ViewModelMain);
        }

        private bool CanUseExistingLoginExecute()
        {
            if (SignUpWorker.IsBusy)
            {
                return false;
            }

            return true;
        }

        private void OnIntuitIDLinkExecuted()
        {
            // Reads the IntuitIDUrl setting and opens it with the shell; the cast throws if the
            // setting is not a string.
            var url = RegistrationSettings.Default["IntuitIDUrl"];
            Process.Start((string)url);
        }

        private bool CanIntuitIDLinkExecute()
        {
            return true;
        }

        private void OnCancelCommmandExecuted()
        {
            ViewModelMain.CancelWindow();
        }

        private bool CanRegisterLaterExecute()
        {
            return true;
        }

        private void OnRegisterLaterExecuted()
        {
            ViewModelMain.FlagRegistrationForLater();
        }

        #region events
        void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to Error reruns validation so IsFormValid follows the validators; other
            // changes only re-query the forward command, whose CanExecute also validates.
            if (e.PropertyName == "Error")
            {
                CheckRegistrationDataForError();
            }

            NavigateForwardCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region validation
        private void CheckRegistrationDataForError()
        {

            // Example: all four fields entered and a blank base.Error give true; any field still
            // null gives false whatever Error says.
            if (EmailAddress != null && SecurityQuestionAnswer != null && ConfirmedPassword != null && Password != null)
            {
                IsFormValid = string.IsNullOrWhiteSpace(base.Error);
            }
            else
            {
                IsFormValid = false;
            }
        }

        protected sealed override void InitializePropertyValidators()
        {
            // Each validator ties one property name to one rule returning a message; an empty
            // string means no error, as ValidatePasswordsMatch shows.
            PropertyValidators.Add(new PropertyValidator<RegistrationPageTwoVm>(this, "EmailAddress",
                new List<Func<RegistrationPageTwoVm, string>> { ValidateEmailAddress }, "EmailAddress"));

            PropertyValidators.Add(new PropertyValidator<RegistrationPageTwoVm>(this, "Password",
                new List<Func<RegistrationPageTwoVm, string>> { ValidatePassword }, "Password"));

            PropertyValidators.Add(new PropertyValidator<RegistrationPageTwoVm>(this, "ConfirmedPassword",
                new List<Func<RegistrationPageTwoVm, string>> { ValidatePasswordsMatch }, "ConfirmedPassword"));

            PropertyValidators.Add(new PropertyValidator<RegistrationPageTwoVm>(this, "SecurityQuestionAnswer",
                new List<Func<RegistrationPageTwoVm, string>> { ValidateSecurityAnswer }, "SecurityQuestionAnswer"));
        }

        private string ValidateSecurityAnswer(RegistrationPageTwoVm data)
        {
            return ValidationHelper.SecurityAnswerValidator(data.SecurityQuestionAnswer);
        }

        private string ValidatePassword(RegistrationPageTwoVm data)
        {
            return ValidationHelper.PasswordValidator(data.Password);
        }

        private string ValidateEmailAddress(RegistrationPageTwoVm data)
        {
            return ValidationHelper.EmailAddressValidator(data.EmailAddress);
        }

        private string ValidatePasswordsMatch(RegistrationPageTwoVm data)
        {
            // A null confirmation yields no message here; CheckRegistrationDataForError still
            // keeps the form invalid while it is null.
            if (data.ConfirmedPassword == null)
            {
                return string.Empty;
            }

            // Compared through the helper because two SecureString instances holding the same text
            // are still different objects.
            if (!ValidationHelper.SecureStringEqual(data.Password, data.ConfirmedPassword))
            {
                return "Passwords must match.";
            }
            return string.Empty;
        }
        #endregion
    }
}
