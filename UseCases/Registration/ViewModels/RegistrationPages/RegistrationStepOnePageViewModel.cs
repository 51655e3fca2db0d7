/*
 * The view model behind the sign-up page of the registration wizard. It holds the email, password,
 * confirmation and security answer in a shared RegistrationData object and checks each field with
 * a property validator. The forward command stays enabled only while all four fields are set and
 * the base Error text is blank. Going forward starts a BackgroundWorker that calls CheckUser, and
 * it also calls SignUpUserWithBasicInformation when that returns false and the vault reports the
 * product registered. The completion handler queues either the failure page or DoForwardNavigation
 * on the dispatcher, and back, cancel and forward are all disabled while the worker is busy.
 */
using Intuit.Dalvevik.Map;
using Intuit.Dalvevik.Map.Validation;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Security;
using System.Windows.Threading;
using UseCases.Registration.Helper;
using UseCases.Registration.Model;
using System.Diagnostics;
using QWClientUploader;
using Intuit.Dalvevik.Quicken.Interface.App;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    /// <summary>
    /// The page reads and writes the main view model's state throughout, while its own fields track
    /// only the question list, form validity and whether a sign-up is in flight.
    /// </summary>
    public class RegistrationStepOnePageViewModel : RegistrationWizardBase
    {
        /// <summary>
        /// Filled once by SetLists in the constructor, before anything reads index 0.
        /// </summary>
        private ObservableCollection<string> _securityQuestions;
        private bool m_isformValid = false;
        private bool _beginSignup = false;
        /// <summary>
        /// Taken from the view model passed to the constructor, so the wrapper properties below
        /// write straight into that view model's registration object rather than into a copy held
        /// by this page.
        /// </summary>
        private readonly RegistrationData _data;

        /// <summary>
        /// A single worker serves the page; its IsBusy flag is what the back, forward and cancel
        /// predicates test.
        /// </summary>
        private BackgroundWorker SignUpWorker = new BackgroundWorker();

        #region Constructor

        public RegistrationStepOnePageViewModel(RegistrationViewModel vm) : base(vm)
        {
            _data = vm.RegistrationInformation;
            // Listening to its own PropertyChanged means every change raised by a setter here
            // re-queries the forward command's CanExecute.
            PropertyChanged += OnDataPropertyChanged;
            SetLists();
            // Makes the first question in the list the default selection; this depends on SetLists
            // having run on the line above.
            RegistrationInformation.SelectedSecurityQuestion = _securityQuestions[0];

            // DoWork runs on a thread-pool thread, while RunWorkerCompleted is raised on the
            // synchronization context that called RunWorkerAsync, which is the UI thread when the
            // command fires from WPF.
            SignUpWorker.DoWork += DoSignUpWork;
            SignUpWorker.RunWorkerCompleted += OnSignupAttemptComplete;

            vm.DialogTitle = RegistrationResources.SignUpPageLabel;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Bindable security questions
        /// </summary>
        public ObservableCollection<string> SecurityQuestions
        {
            get
            {
                return _securityQuestions;
            }
        }

        /// <summary>
        /// Bindable method for registration data
        /// </summary>
        public RegistrationData RegistrationInformation
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Validity of registration page form for enabling forward navigation
        /// </summary>
        public bool IsFormValid
        {
            get
            {
                return m_isformValid;
            }
            set
            {
                if( m_isformValid != value )
                {
                    m_isformValid = value;
                    RaisePropertyChanged( () => IsFormValid );
                }
            }
        }

        /// <summary>
        /// Wrapped Password portion of the Registration data
        /// </summary>
        public SecureString Password
        {
            get
            {
                return RegistrationInformation.Password;
            }
            // Setting the password also raises ConfirmedPassword, because whether the two match
            // depends on both values. Unlike IsFormValid, it raises on every set, even when the
            // value is unchanged.
            set
            {
                RegistrationInformation.Password = value;
                RaisePropertyChanged( () => Password );
                RaisePropertyChanged( () => ConfirmedPassword );
            }
        }

        /// <summary>
        /// Wrapped ConfirmedPassword portion of the Registration data
        /// </summary>
        public SecureString ConfirmedPassword
        {
            get
            {
                return RegistrationInformation.ConfirmedPassword;
            }
            set
            {
                RegistrationInformation.ConfirmedPassword = value;
                RaisePropertyChanged( () => ConfirmedPassword );
            }
        }

        /// <summary>
        /// Wrapped SecurityQuestionAnswer portion of the Registration data
        /// </summary>
        public string SecurityQuestionAnswer
        {
            get
            {
                return RegistrationInformation.SecurityQuestionAnswer;
            }
            set
            {
                RegistrationInformation.SecurityQuestionAnswer = value;
                RaisePropertyChanged( () => SecurityQuestionAnswer );
            }
        }

        /// <summary>
        /// Wrapped EmailAddress portion of the Registration data
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return RegistrationInformation.EmailAddress;
            }
            set
            {
                RegistrationInformation.EmailAddress = value;
                RaisePropertyChanged( () => EmailAddress );
            }
        }

        public bool SignUpStarted
        {
            get
            {
                return( _beginSignup );
            }

            // True from the moment the forward command runs until the worker's completion handler
            // finishes; it is raised only on a real change.
            set
            {
                if( _beginSignup != value )
                {
                    _beginSignup = value;
                    RaisePropertyChanged( () => SignUpStarted );
                }
            }
        }
        #endregion
        
        #region Methods

        /// <summary>
        /// Sets the list of security questions avaliable
        /// </summary>
        private void SetLists()
        {
            // The order here is the display order, and the first entry becomes the default
            // question in the constructor.
            _securityQuestions = new ObservableCollection<string>() { RegistrationResources.SecurityQuestion_One,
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
                                                                     RegistrationResources.SecurityQuestion_Seventeen };
        }

        #endregion

        #region Corresponding Abstract Method Implementations

        /// <summary>
        /// The base-class hook that creates the page's commands.
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        private void InitializeCommandsAndRequests()
        {
            // Each command pairs an execute handler with its can-execute predicate, so WPF enables
            // or disables the bound button by calling the predicate.
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            NavigateBackwardCommand = new DelegateCommand(OnNavigateBackwardExecuted, CanNavigateBackwardExecute);
            RegisterLaterCommand = new DelegateCommand(OnRegisterLaterExecuted, CanRegisterLaterExecute);
            IntuitIDLinkCommand = new DelegateCommand(OnIntuitIDLinkExecuted, CanIntuitIDLinkExecute);
        }

        public DelegateCommand NavigateForwardCommand { get; private set; }
        public DelegateCommand NavigateBackwardCommand { get; private set; }
        public DelegateCommand IntuitIDLinkCommand { get; private set; }
        public DelegateCommand RegisterLaterCommand { get; private set; }

        /// <summary>
        /// Determines whether a backward navigation may occur
        /// </summary>
        /// <returns>Whether or not we can navigate backward and allow the command to execute</returns>
        private bool CanNavigateBackwardExecute()
        {
            // Going back is blocked while a sign-up call is still running in the background.
            return !SignUpWorker.IsBusy;
        }

        /// <summary>
        ///  Determines whether a forward navigation may occur
        /// </summary>
        /// <returns>True if we have completed the current form, false otherwise</returns>
        public bool CanNavigateForwardExecute()
        {
            // The busy check comes first, so the form is not re-validated while a sign-up is in
            // flight.
            if (SignUpWorker.IsBusy)
            {
                return false;
            }

            // This predicate also updates IsFormValid as a side effect. A change raises
            // PropertyChanged, which calls RaiseCanExecuteChanged again, but the setter's equality
            // guard stops a loop: the second query finds the same value and raises nothing.
            CheckRegistrationDataForError();
            return IsFormValid;
        }

        /// <summary>
        /// Occurs once forward navigation has been triggered
        /// </summary>
        private void OnNavigateForwardExecuted()
        {
            // The flags are set before the worker starts. Resetting SignUpFailed keeps a previous
            // attempt's failure from steering the completion handler. RunWorkerAsync throws if the
            // worker is already busy, and the busy check in CanNavigateForwardExecute keeps the
            // command from reaching that point.
            SignUpStarted = true;
            ViewModelMain.SignUpFailed = false;
            SignUpWorker.RunWorkerAsync();
            ViewModelMain.IsBusy = true;
        }

        /// <summary>
        /// Occurs once backward navigation has been triggered
        /// </summary>
        private void OnNavigateBackwardExecuted()
        {
            // Clears the account flags and both passwords before returning to the sign-in page, so
            // nothing typed here carries back.
            ViewModelMain.HasIntuitId = false;
            ViewModelMain.PreExistingAccount = false;
            ViewModelMain.ExistingUserSignIn = false;

            ViewModelMain.RegistrationInformation.Password = null;
            ViewModelMain.RegistrationInformation.ConfirmedPassword = null;

            ViewModelMain.NavigatgeBackward(new RegistrationSignInPageViewModel( ViewModelMain, false ));
        }

        private void DoSignUpWork( object sender, DoWorkEventArgs e )
        {
            // Runs on the worker thread, so only calls that are fine off the UI thread belong
            // here.
            BehaviorTracker.TrackBehavior( this, "FirstUse/SignUP", enumEventGroup.MSDE_FirstUse );
            // e.Result holds a boxed bool, which the condition below unboxes.
            e.Result = ViewModelMain.CheckUser();

            //General CheckUser Failure, not logged as an error, just not able to recover the user's account.
            //we do this check instead of just calling SignUpUser so we know that we're dealing with a First Time User,
            //and not an Existing User
            if ( (bool) e.Result == false && ViewModelMain.Vault.IsProductRegistered() )
            {
                // The sign-up result replaces CheckUser's result in e.Result.
                e.Result = ViewModelMain.SignUpUserWithBasicInformation();
            }
        }

        private void OnSignupAttemptComplete( object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs )
        {
            // Cleared first, so the busy state ends whether the attempt succeeded, failed or
            // threw.
            ViewModelMain.IsBusy = false;

            // An exception thrown inside DoSignUpWork arrives here as Error and is turned into a
            // failure. Otherwise, whatever value SignUpFailed already holds is kept.
            if ( runWorkerCompletedEventArgs.Error != null )
            {
                ViewModelMain.SignUpFailed = true;
            }

            if ( ViewModelMain.SignUpFailed )
            {
                // CurrentDispatcher is the dispatcher of the thread running this handler.
                // BeginInvoke queues the page switch, so SignUpStarted is reset below before the
                // new page is built.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new Action(
                        () =>
                        {
                            ViewModelMain.ClearSignUpInfo();
                            ViewModelMain.CurrentViewModel = new RegistrationSignInFailedPageViewModel( ViewModelMain );
                        }
                        )
                );
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke( new Action( DoForwardNavigation ) );
            }
            // Reset after the navigation is queued but before it runs.
            SignUpStarted = false;
        }

        /// <summary>
        /// Chooses the next page. An existing account goes back to sign-in. An unregistered product
        /// goes to step two. Otherwise a user grant is created, and a US user goes to the profile
        /// page while any other user goes to the done page.
        /// </summary>
        private void DoForwardNavigation()
        {
            RegistrationWizardBase page = null;

            // The email the user entered also becomes the user name.
            RegistrationInformation.UserName = EmailAddress;

            if ( ViewModelMain.PreExistingAccount )
            {
                // An empty SecureString replaces the password, so the sign-in page starts with a
                // blank rather than a null value.
                ViewModelMain.RegistrationInformation.Password = new SecureString();
                page = new RegistrationSignInPageViewModel( ViewModelMain, false );
            }
            else if (!ViewModelMain.IsProductRegistered)
            {
                page = new RegistrationStepTwoPageViewModel(ViewModelMain);
            }
            else
            {
                // Called only on the registered-product path, before the finishing page is chosen.
                ViewModelMain.CreateUserGrant();

                if(ViewModelMain.CountryIsUS)
                {
                    page = new RegistrationCompleteProfilePageViewModel( ViewModelMain );
                }
                else
                {
                    page = new RegistrationYouAreDonePageViewModel(ViewModelMain);
                }
            }

            // Passes this page along with the chosen one, so the navigation call knows which page
            // is being left.
            ViewModelMain.NavigateForward( page, this );
        }

        protected override bool CanCancelExecute()
        {
            // Cancel follows the same rule as going back: it is disabled while the worker is busy.
            return !SignUpWorker.IsBusy;
        }

        void OnIntuitIDLinkExecuted()
        {
            try
            {
                // The URL comes from the settings key and is cast to string. Any exception,
                // whether from a missing value, a bad cast or a failed launch, is swallowed, so
                // the link just does nothing.
                System.Diagnostics.Process.Start( (string)RegistrationSettings.Default[ "IntuitIDUrl" ] );
            }
            catch
            {
            }
        }

        bool CanIntuitIDLinkExecute()
        {
            // The link is always enabled, even during a sign-up.
            return true;
        }

        protected override void OnCancelCommmandExecuted()
        {
            // Cancelling closes the whole registration window rather than stepping back a page.
            ViewModelMain.CancelWindow();
        }

        private bool CanRegisterLaterExecute()
        {
            // Always enabled, even while the worker is busy.
            return true;
        }

        private void OnRegisterLaterExecuted()
        {
            // The choice is recorded before the registration is flagged for later.
            BehaviorTracker.TrackBehavior(this, "FirstUse/UseWithoutConnecting", enumEventGroup.MSDE_FirstUse);
            ViewModelMain.FlagRegistrationForLater();
        }
        #endregion

        #region Corresponding Event Handlers

        /// <summary>
        /// Wrapper for property changed so we can check that the registration page is in a valid state to execute the forward command
        /// </summary>
        /// <param name="sender">The event source raising this event</param>
        /// <param name="e">Change event args containing the property name that has changed on this object</param>
        private void OnDataPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Full re-validation runs only when the Error property changes, but every change
            // re-queries the forward command below, and that query also calls
            // CheckRegistrationDataForError.
            if( e.PropertyName == "Error" )
            {
                CheckRegistrationDataForError();
            }

            NavigateForwardCommand.RaiseCanExecuteChanged();
        }

        private void CheckRegistrationDataForError()
        {
            // All four fields must be non-null, and null means a field was never set, while an
            // empty string counts as set. For example, with the email "a", the answer "x", both
            // passwords set and base.Error blank or whitespace, the form is valid; if any of the
            // four is null, it is invalid whatever Error says.
            if(EmailAddress != null && SecurityQuestionAnswer != null && ConfirmedPassword != null && Password != null)
            {
                IsFormValid = string.IsNullOrWhiteSpace(base.Error);
            }
            else
            {
                IsFormValid = false;
            }
        }
        #endregion

        #region PropertyValidator Definitions

        /// <summary>
        /// Registers four validators, each tying one property name to a single check function.
        /// </summary>
        protected sealed override void InitializePropertyValidators()
        {

            PropertyValidators.Add(new PropertyValidator<RegistrationStepOnePageViewModel>(this, "EmailAddress",
                                                                                         new List<Func<RegistrationStepOnePageViewModel, string>>()
                                                                                                  {
                                                                                                      ValidateEmailAddress
                                                                                                  },
                                                                                                  "EmailAddress") );

            PropertyValidators.Add(new PropertyValidator<RegistrationStepOnePageViewModel>(this, "Password",
                                                                                        new List<Func<RegistrationStepOnePageViewModel, string>>()
                                                                                                  {
                                                                                                      ValidatePassword
                                                                                                  },
                                                                                        "Password") );

            PropertyValidators.Add(new PropertyValidator<RegistrationStepOnePageViewModel>(this, "ConfirmedPassword",
                                                                                            new List<Func<RegistrationStepOnePageViewModel, string>>()
                                                                                                  {
                                                                                                      ValidatePasswordsMatch
                                                                                                  },
                                                                                            "ConfirmedPassword") );

            PropertyValidators.Add( new PropertyValidator<RegistrationStepOnePageViewModel>( this, "SecurityQuestionAnswer",
                                                                                             new List<Func<RegistrationStepOnePageViewModel, string>>()
                                                                                                   {
                                                                                                       ValidateSecurityAnswer
                                                                                                   },
                                                                                             "SecurityQuestionAnswer" ) );
        }

        /// <summary>
        /// Validates the security answer
        /// </summary>
        /// <param name="data">The data we are looking at</param>
        /// <returns>A string containing the security error if it exists</returns>
        private string ValidateSecurityAnswer(RegistrationStepOnePageViewModel data)
        {
            // The security-answer rules live in ValidationHelper; this only passes the current
            // answer in.
            return ValidationHelper.SecurityAnswerValidator(data.SecurityQuestionAnswer);
        }

        /// <summary>
        /// Validates the password
        /// </summary>
        /// <param name="data">The data we are looking at</param>
        /// <returns>A string containing the password error if it exists</returns>
        private string ValidatePassword( RegistrationStepOnePageViewModel data )
        {
            // Checks only the first password; matching it against the confirmation happens in
            // ValidatePasswordsMatch.
            return ValidationHelper.PasswordValidator( data.Password );
        }

        /// <summary>
        /// Validates the email address
        /// </summary>
        /// <param name="data">The data we are looking at</param>
        /// <returns>A string containing the email address error if it exists</returns>
        private string ValidateEmailAddress( RegistrationStepOnePageViewModel data )
        {
            // The email text goes to ValidationHelper as it is, without trimming or other changes
            // here.
            return ValidationHelper.EmailAddressValidator( data.EmailAddress );
        }

        /// <summary>
        /// Validates the password confirm
        /// </summary>
        /// <param name="data">The data we are looking at</param>
        /// <returns>A string containing the password confirm error if it exists</returns>
        private string ValidatePasswordsMatch( RegistrationStepOnePageViewModel data )
        {
            // While the confirmation is null, no mismatch message appears. The form still stays
            // invalid, because CheckRegistrationDataForError requires it to be non-null.
            if ( data.ConfirmedPassword == null )
            {
                return "";
            }
            // Compared with SecureStringEqual rather than as plain strings; the message is a
            // literal English string rather than a resource.
            if( !ValidationHelper.SecureStringEqual( data.Password, data.ConfirmedPassword ) )
                return "Passwords must match.";

            // An empty result marks the confirmation as matching.
            return String.Empty;
        }
        #endregion
    }
}
