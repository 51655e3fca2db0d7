/*
 * Runs a multi-page registration and sign-in wizard. It holds the shared RegistrationData and
 * picks the first page from the registration type. It swaps the current page as pages call
 * NavigateForward or NavigatgeBackward, and it closes the dialog through four exit paths, each
 * ending with the optional completion callback. Pages call its public methods to reach the
 * authentication service, which is resolved from IoC; each method sets OAuthVersion2 first, and
 * most pass the SignUpResponse through CheckIUSResponse, which turns the return code into
 * SignUpFailed, SignUpError and SignUpErrorMessage for display. Account details read back are
 * copied into RegistrationData, while ids, passwords and registration flags go to the IAuth vault,
 * and US installs load a support message from runtime config on a background worker.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Intuit.Dalvevik.Map;
using Intuit.Dalvevik.Map.ViewModels;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Helpers;
using Intuit.Dalvevik.Services.Authentication;
using UseCases.Registration.Model;
using UseCases.Registration.ViewModels.RegistrationPages;
using System.Windows;
using ObviLio.Helpers;
using InsideQuicken;
using QuickenInteropNS;

namespace UseCases.Registration.ViewModels
{
    /// <summary>
    /// Derives from DialogViewModelBase, whose RaiseRequestDialogClose is how every exit path below
    /// asks the view to close.
    /// </summary>
    public class RegistrationViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Outcome categories that GetErrorDetails maps service return codes onto; IUS_SUCCESSFUL
        /// is the only one paired with a true result.
        /// </summary>
        public enum IUSERROR
        {
            INVALID_IUS_PASSWORD,           // displays invalid password message
            INVALID_IUS_EMAIL,              // displays invalid email message
            IUS_NO_INTERNET,                // It displays internet connection issue message 
            IUS_PROXY_ISSUE,                // It displays proxy issue message 
            IUS_DUPLICATE_USER,             // to tell if user already exist
            IUS_FAILED,                     // overall the login failed
            IUS_SUCCESSFUL                  // signup/login is successful
        };

        #region Data Members
        /// <summary>
        /// Holds the EventArgs given to the second constructor; InitializeRegistration resets it to
        /// null, so it is stored only after that call.
        /// </summary>
        private EventArgs _clientArgs;

        /// <summary>
        /// Written only by CheckIUSResponse, together with _signUpError, so both describe the last
        /// response that was checked.
        /// </summary>
        private string _signUpErrorMessage;

        // Current Registration Page
        private RegistrationWizardBase _registrationPageVm;
        /// <summary>
        /// Replaced by a new instance in InitializeViewModel and InitRegistrationInformation; pages
        /// and service calls all read and write this one object.
        /// </summary>
        private RegistrationData _data;
        /// <summary>
        /// Backing field of ServiceResponseString, written here only through that property so the
        /// change is raised.
        /// </summary>
        private string _serviceResponsError;

        private bool _hasintuitid;
        private bool _preexistinguser;
        private bool _signupfail;
        private bool _isBusy;
        private bool _vaultskipped;
        private bool _vaultOpen;
        /// <summary>
        /// The country flags are read once from QMenu in InitializeRegistration and are not written
        /// anywhere else; both can be false.
        /// </summary>
        private bool _countryIsUS;
        private bool _countryIsCanada;
        private bool _vaultExists;
        private bool _vaultPasswordInvalid;
        /// <summary>
        /// Starts true when the sync interface reports at least one valid account; the public
        /// setter can change it later.
        /// </summary>
        private bool _hasValidAccount;
        private bool showContactInfo;
        private string contactMessageToShow;

        private IUSERROR _signUpError;
        private QMenu _qMenu;
        /// <summary>
        /// The last request built or read back; ReadUserInfo, RegisterProduct and UpdateUserInfo
        /// each replace it.
        /// </summary>
        private SignUpRequest _signUpRequest;
        /// <summary>
        /// Starts as High in InitializeRegistration; ReadUserInfo replaces it with the account's
        /// own level, or Low when that level does not parse. IsHighSecLevel reads it.
        /// </summary>
        private SignUpRequest.eSecurityLevel _secLevel;
        private string _dialogTitle;
        #endregion

        #region Event Binding
        /// <summary>
        /// Optional callback run last by FlagRegistrationForLater, FinishRegistration, CloseDialog
        /// and CancelWindow, after the close request, so it sees the DialogResult that path left.
        /// </summary>
        private Action<RegistrationViewModel> registrationCompletedAction;
        #endregion
        // The type the wizard started with; the pages overwrite RegType on the way.
        private RegFlowSelection.RegistrationType startRegType;
        /// <summary>
        /// Runs DownloadContactInfoFile off the calling thread; it is created only for US installs.
        /// </summary>
        private BackgroundWorker contactInfoFileDownloader;

        /// <summary>
        /// This constructor does not assign RegType, so its current value decides the first page in
        /// InitializeViewModel and the FullScreenMode result.
        /// </summary>
        public RegistrationViewModel(bool isSynchUser, Action<RegistrationViewModel> registrationCompletedAction = null)   
        {
            this.registrationCompletedAction = registrationCompletedAction;
            this.InitializeRegistration(isSynchUser);
        }
        public RegistrationViewModel(bool isSynchUser, EventArgs e, Action<RegistrationViewModel> registrationCompletedAction = null)   
        {
            this.registrationCompletedAction = registrationCompletedAction;
            // Only SignupEventArgs carry a type; any other EventArgs, or null, gives NoType, which
            // opens sign-in without a pre-filled id and keeps full-screen mode off.
            SignupEventArgs args = e as SignupEventArgs;
            this.RegType = args != null ? args.RegType : RegFlowSelection.RegistrationType.NoType;
            // Kept apart from RegType so the exit paths can still tell whether the wizard began as
            // a first-time registration.
            this.startRegType = this.RegType;
            // RegType must be set before this call, because InitializeViewModel picks the first
            // page from it.
            this.InitializeRegistration(isSynchUser);
            // Stored after InitializeRegistration, which sets _clientArgs to null; if it were
            // stored earlier, that reset would discard it.
            this._clientArgs = e;
        }

        #region public properties
        /// <summary>
        /// Written by the background config download, so it stays false until that download has
        /// finished.
        /// </summary>
        public bool BlockOIPDuringReg { get; set; }
        /// <summary>
        /// The download worker writes the backing field directly, without this setter;
        /// AfterContactInfoFileDownload raises the change afterwards.
        /// </summary>
        public string ContactMessageToShow
        {
            get { return this.contactMessageToShow; }
            set
            {
                this.contactMessageToShow = value;
                this.RaisePropertyChanged(() => this.ContactMessageToShow);
            }
        }

        public bool ShowContactInfo 
        {
            get { return this.showContactInfo; }
            set 
            {
                this.showContactInfo = value;
                this.RaisePropertyChanged(()=>this.ShowContactInfo);
            }
        }

        /// <summary>
        /// True for every registration type except NoType; IsBusy locks the window and the
        /// application only when this is true.
        /// </summary>
        public override bool FullScreenMode
        {
            get
            {
                if (RegType == RegFlowSelection.RegistrationType.NoType)
                    return false;
                else
                    return true;
            }
        }

        public RegFlowSelection.RegistrationType RegType { get; set; }
        /// <summary>
        /// The vault is queried on each read, so these two values are never cached.
        /// </summary>
        public bool IsCheckBookSKU { get { return Vault.IsCheckBookSKU(); } }
        public bool IsProductRegistered { get { return Vault.IsProductRegistered(); } }
        public bool IsNonMobileDataFile { get { return !_data.IsSynchUser; } }
        /// <summary>
        /// Both mobile checks need a sync user in the US and differ only on the vault's conversion
        /// state, so at most one of them is true.
        /// </summary>
        public bool IsQW2013MobileUpgrader { get { return (_data.IsSynchUser && !Vault.IsConvertedToIAM() && CountryIsUS); } }
        public bool IsMobileUpgrader { get { return (_data.IsSynchUser && Vault.IsConvertedToIAM() && CountryIsUS); } }
        public bool HasValidAccount { get { return _hasValidAccount; } set { _hasValidAccount = value; } }
        /// <summary>
        /// Reads the current RegistrationInformation, so replacing that object changes the answer;
        /// whitespace counts as missing.
        /// </summary>
        public bool NoEmail { get { return string.IsNullOrWhiteSpace(RegistrationInformation.EmailAddress); } }
        public bool NoZipCode { get { return string.IsNullOrWhiteSpace(RegistrationInformation.Zip); } }
        public bool IsHighSecLevel { get { return _secLevel == SignUpRequest.eSecurityLevel.High; } }

        public string ServiceResponseString
        {
            get { return _serviceResponsError; }
            set { _serviceResponsError = value; this.RaisePropertyChanged(() => this.ServiceResponseString); }
        }

        public EventArgs ClientArgs
        {
            get { return _clientArgs; }
            set { _clientArgs = value; }
        }

        /// <summary>
        /// FinishRegistration sets OK, and the cancel and defer paths set Cancel; CloseDialog
        /// leaves the value as it was.
        /// </summary>
        public DialogResult DialogResult { get; protected set; }

        // Current view model
        public RegistrationWizardBase CurrentViewModel
        {
            get
            {
                return _registrationPageVm;
            }
            set
            {
                _registrationPageVm = value;
                this.RaisePropertyChanged("CurrentViewModel");
            }
        }

        /// <summary>
        /// Set only by NavigateForward; NavigatgeBackward reads it but never changes it.
        /// </summary>
        public RegistrationWizardBase PreviousPageViewModel
        {
            get;
            set;
        }

        public RegistrationData RegistrationInformation
        {
            get { return _data; }
            protected set { _data = value; }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            // In full-screen mode, true disables the managed window and restricts closing, and
            // false re-enables both; otherwise only the change is raised.
            set
            {
                _isBusy = value;
                if (this.FullScreenMode)
                {
                    NativeMethodsHelper.EnableWindow(RegistrationWizardBase.ManagedWindowHandle, !_isBusy);
                    this.RestrictClosingQuicken(_isBusy);
                }
                this.RaisePropertyChanged(() => this.IsBusy);
            }
        }

        public bool HasIntuitId
        {
            get { return _hasintuitid; }
            set { _hasintuitid = value; this.RaisePropertyChanged(() => this.HasIntuitId); }
        }

        public bool PreExistingAccount
        {
            get { return _preexistinguser; }
            set { _preexistinguser = value; this.RaisePropertyChanged(() => this.PreExistingAccount); }
        }

        public bool VaultSkipped
        {
            get { return _vaultskipped; }
            set { _vaultskipped = value; this.RaisePropertyChanged(() => this.VaultSkipped); }
        }

        public bool VaultExists
        {
            get { return _vaultExists; }
            set { _vaultExists = value; this.RaisePropertyChanged(() => this.VaultExists); }
        }

        public bool VaultIsOpen
        {
            get { return _vaultOpen; }
            set { _vaultOpen = value; this.RaisePropertyChanged(() => this.VaultIsOpen); }
        }

        public bool CountryIsUS
        {
            get { return _countryIsUS; }
        }

        public bool CountryIsCanada
        {
            get { return _countryIsCanada; }
        }

        public bool SignUpFailed
        {
            get { return _signupfail; }
            set { _signupfail = value; this.RaisePropertyChanged(() => this.SignUpFailed); }
        }

        /// <summary>
        /// Read-only; CheckIUSResponse writes the field, so it reflects the last response checked.
        /// </summary>
        public IUSERROR SignUpError
        {
            get
            {
                return _signUpError;
            }
        }

        public string SignUpErrorMessage
        {
            get
            {
                return _signUpErrorMessage;
            }
        }

        public bool SignInFailed { get; set; }

        public bool VaultPasswordInvalid
        {
            get { return _vaultPasswordInvalid; }
            set { _vaultPasswordInvalid = value; this.RaisePropertyChanged(() => this.VaultPasswordInvalid); }
        }

        /// <summary>
        /// Resolved from IoC on every access rather than held in a field.
        /// </summary>
        public IAuth Vault
        {
            get
            {
                return IoC.Resolve<IAuth>(IoC.IAuth);
            }
        }

        /// <summary>
        /// Created in InitializeRegistration; UpdateUserInfo still asks it for the country on each
        /// call instead of using _countryIsUS.
        /// </summary>
        public QMenu MenuInterface
        {
            get { return _qMenu; }
        }

        public string DialogTitle
        {
            get
            {
                return _dialogTitle;
            }

            set
            {
                _dialogTitle = value;
                this.RaisePropertyChanged(() => this.DialogTitle);
            }
        }

        public bool ExistingUserSignIn { get; set; }
        #endregion

        #region public methods

        /// <summary>
        /// Sets up the page, the data, the vault state, the country flags and the valid-account
        /// flag, once RegType is known.
        /// </summary>
        private void InitializeRegistration(bool isSyncUser)
        {
            DialogTitle = UseCases.Registration.Resources.Strings.RegistrationResources.QuickenConnectedLabel;

            // Initialize wizard page
            InitializeViewModel();

            // Must come after InitializeViewModel, which creates _data; before that call _data is
            // null.
            _data.IsSynchUser = isSyncUser;
            this.VaultIsOpen = Vault.IsPasswordVaultOpen();
            this.VaultExists = Vault.IsPasswordVaultExist();
            this.PreExistingAccount = false;
            // Reset here; the second constructor stores the real args again after this method
            // returns.
            _clientArgs = null;
            _qMenu = new QMenu();
            _countryIsUS = _qMenu.Country_US();
            _countryIsCanada = _qMenu.Country_CA();
            // The default until ReadUserInfo reads the account's own level.
            _secLevel = SignUpRequest.eSecurityLevel.High;
            // A count of 0 gives false; any other count, such as 3, gives true.
            _hasValidAccount = (CSyncInterface.Instance().GetValidAccountsCount() != 0); // at least 1 valid account

            // Only US installs start the download, so elsewhere ShowContactInfo stays false unless
            // it is set directly.
            if (_countryIsUS)
                InitializeContactsInfo();
        }

        /// <summary>
        /// Creates fresh RegistrationData, then picks the first page. First-time opens the intro
        /// page and e-upgrade opens the upgrade options. Check-book upgrade opens sign-in with the
        /// id pre-filled, and sign-in or NoType opens it without.
        /// </summary>
        private void InitializeViewModel()
        {
            RegistrationInformation = new RegistrationData();

            if (RegType == RegFlowSelection.RegistrationType.RegistrationFirstTime)
                CurrentViewModel = new RegistrationIntroPageViewModel(this);
            else if (RegType == RegFlowSelection.RegistrationType.RegistrationEUpgrade)
                CurrentViewModel = new RegistrationUpgradeOptionPageViewModel(this);
            else if (RegType == RegFlowSelection.RegistrationType.RegistrationCheckBookUpgrade)
                CurrentViewModel = new RegistrationSignInPageViewModel(this,prePopIntuitID: true);
            else if (RegType == RegFlowSelection.RegistrationType.RegistrationSignIn || RegType == RegFlowSelection.RegistrationType.NoType)
                CurrentViewModel = new RegistrationSignInPageViewModel(this,prePopIntuitID: false);

            // The navigation methods move this subscription to each new page, so only the current
            // page is hooked.
            CurrentViewModel.PropertyChanged += OnCurrentWizardPartPropertyChanged;
        }

        /// <summary>
        /// Drops all entered and read-back data; every service call below reads whatever this
        /// object holds.
        /// </summary>
        public void InitRegistrationInformation()
        {
            RegistrationInformation = new RegistrationData();
        }

        private void InitializeContactsInfo()
        {
            //Download contact info file 
            contactInfoFileDownloader = new BackgroundWorker();
            contactInfoFileDownloader.DoWork += new DoWorkEventHandler(DownloadContactInfoFile);
            contactInfoFileDownloader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AfterContactInfoFileDownload);
            // RunWorkerAsync returns at once, so construction does not wait for the config to
            // arrive.
            contactInfoFileDownloader.RunWorkerAsync();
        }

        /// <summary>
        /// Runs after DoWork ends; with a synchronization context, BackgroundWorker raises it on
        /// the thread that started the worker. A null or empty message hides the contact info.
        /// </summary>
        private void AfterContactInfoFileDownload(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowContactInfo = !string.IsNullOrEmpty(this.contactMessageToShow);
            this.RaisePropertyChanged(() => this.ContactMessageToShow);
        }

        /// <summary>
        /// Runs on a worker thread and sets the fields without raising change events;
        /// AfterContactInfoFileDownload raises them.
        /// </summary>
        void DownloadContactInfoFile(object sender, DoWorkEventArgs e)
        {
            AutoPatchFileDownloader.RuntimeConfigData runtimeConfigData = AutoPatchFileDownloader.RuntimeConfigHelper.GetRuntimeConfigData();
            this.contactMessageToShow = runtimeConfigData.SupportMessage;
            this.BlockOIPDuringReg = runtimeConfigData.BlockOIPDuringReg;
        }

        /// <summary>
        /// Opens the vault with the marshalled VaultPassword. On failure it flags
        /// VaultPasswordInvalid and returns false without saving. On success it clears the flag and
        /// stores UserName and Password in the vault.
        /// </summary>
        public bool AttemptVaultLogin()
        {
            if (!Vault.OpenPasswordVault(PasswordHelper.MarshallPasswordString(_data.VaultPassword)))
            {
                this.VaultPasswordInvalid = true;
                return false;
            }

            this.VaultPasswordInvalid = false;
            SaveUserIDandPasswordToValut();
            return true;
        }

        public void ClearSignUpInfo()
        {
            this.Vault.ClearSignUpInfo();
        }

        /// <summary>
        /// The navigation methods keep this handler attached to the current page only.
        /// </summary>
        private void OnCurrentWizardPartPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The current page decides: when its CanCancelWindow is false, the close is cancelled.
        /// </summary>
        public override void OnDialogWindowClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !CurrentViewModel.CanCancelWindow;
        }

        /// <summary>
        /// Moves the handler from the old page to current and records previous, which
        /// NavigatgeBackward uses for Back.
        /// </summary>
        public void NavigateForward(RegistrationWizardBase current, RegistrationWizardBase previous)
        {
            CurrentViewModel.PropertyChanged -= OnCurrentWizardPartPropertyChanged;
            CurrentViewModel = current;
            PreviousPageViewModel = previous;
            CurrentViewModel.PropertyChanged += OnCurrentWizardPartPropertyChanged;
        }

        /// <summary>
        /// Example: on a sign-in page with an intro page recorded as previous, Back shows the
        /// intro. A second Back from that intro finds a previous page of its own type and so takes
        /// its fallback.
        /// </summary>
        public void NavigatgeBackward(RegistrationWizardBase fallbackPage)
        {
            CurrentViewModel.PropertyChanged -= OnCurrentWizardPartPropertyChanged;
            // The fallback is taken when there is no previous page or when the previous page has
            // the same type as the current one, so Back never lands on a page of the current
            // page's type.
            CurrentViewModel = (PreviousPageViewModel != null && CurrentViewModel.GetType() != PreviousPageViewModel.GetType()) ? PreviousPageViewModel : fallbackPage;
            CurrentViewModel.PropertyChanged += OnCurrentWizardPartPropertyChanged;
        }

        /// <summary>
        /// True marks registration in progress with the app manager and disables the menu; false
        /// undoes both.
        /// </summary>
        public void RestrictClosingQuicken(bool restrictClosingQuicken)
        {
            CQWAppManager.Instance().SetRegistrationInProgress(restrictClosingQuicken);
            RegistrationWizardBase.EnableMenu(!restrictClosingQuicken);
        }

        /// <summary>
        /// Defers registration. The navigator is shown only when the wizard began as first-time,
        /// judged by startRegType because the pages overwrite RegType.
        /// </summary>
        public void FlagRegistrationForLater()
        {
            if (startRegType == RegFlowSelection.RegistrationType.RegistrationFirstTime)
            {
                CQWAppManager.Instance().DisplayNavigator();
            }
            SetRegistrationFlagForLater();
            DialogResult = DialogResult.Cancel;
            OnDialogWindowClosing(this, new CancelEventArgs(true));
            // The closing restriction is lifted before the close is requested, and the callback
            // runs last so it sees DialogResult Cancel.
            RestrictClosingQuicken(false);
            base.RaiseRequestDialogClose();

            if (registrationCompletedAction != null)
            {
                registrationCompletedAction(this);
            }
        }

        /// <summary>
        /// Marks the user as registered and the first-time flow as complete in the vault, and
        /// clears the app manager's first-time flag. It then closes with OK and notifies the
        /// callback.
        /// </summary>
        public void FinishRegistration()
        {
            this.Vault.SetUserAsRegistered(true);

            // mark flags for flow complete
            this.Vault.FTUFlowComplete();
            CQWAppManager.Instance().SetFTUInProgress(false);

            if (startRegType == RegFlowSelection.RegistrationType.RegistrationFirstTime)
            {
               CQWAppManager.Instance().DisplayNavigator();
            }
            DialogResult = DialogResult.OK;

            base.RaiseRequestDialogClose();

            if(registrationCompletedAction != null){
                registrationCompletedAction(this);
            }
        }

        /// <summary>
        /// Requests the close without touching DialogResult or the closing restriction, then
        /// notifies the callback.
        /// </summary>
        public override void CloseDialog()
        {
            base.RaiseRequestDialogClose();

            if (registrationCompletedAction != null)
            {
                registrationCompletedAction(this);
            }
        }
        /// <summary>
        /// Matches FlagRegistrationForLater without the navigator step: it sets Cancel, lifts the
        /// restriction, requests the close and runs the callback.
        /// </summary>
        public void CancelWindow()
        {
            DialogResult = DialogResult.Cancel;
            RestrictClosingQuicken(false);
            base.RaiseRequestDialogClose();

            if (registrationCompletedAction != null)
            {
                registrationCompletedAction(this);
            }
        }

        /// <summary>
        /// Records UserName as the signed-up user; both sign-up paths copy EmailAddress into
        /// UserName first.
        /// </summary>
        public void SetUserAsSignedUp()
        {
            this.Vault.SetAuthUserNameAndSignedUpState(_data.UserName, true);
        }
        /// <summary>
        /// RegisterProduct calls this only with a non-empty id from a successful Canada
        /// registration.
        /// </summary>
        private void SetCanadaRegID(string regID)
        {
            this.Vault.SetRegId(regID);
        }
        private void SetRegistrationFlagForLater()
        {
            DialogResult = DialogResult.Cancel;
        }
        /// <summary>
        /// Saves UserName and the marshalled Password; AttemptVaultLogin calls this only after the
        /// vault has opened.
        /// </summary>
        public void SaveUserIDandPasswordToValut()
        {
            this.Vault.SaveAuthPassword(_data.UserName, PasswordHelper.MarshallPasswordString(_data.Password));
        }

        /// <summary>
        /// A taken e-mail sets PreExistingAccount and returns true. Plain Failure returns false and
        /// leaves the error fields as they were. Any other code returns the result of its mapping.
        /// </summary>
        public bool CheckUser()
        {
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;

            SignUpReturnCode ret = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).CheckUsernameAvailability(_data.EmailAddress);

            if (ret == SignUpReturnCode.ErrUSERNAME_UNAVAILABLE)
            {
                this.PreExistingAccount = true;
                return true;
            }
            if (ret == SignUpReturnCode.Failure)
            {
                return false;
            }

            // A free name is the way on for a new account, so it counts as success. All other
            // codes are wrapped so that GetErrorDetails sets the error fields.
            if (ret == SignUpReturnCode.ErrorConditionUsernameAvailable)
                ret = SignUpReturnCode.Success;
            SignUpResponse resp = new SignUpResponse { ResponseCodeEnum = ret };
            return CheckIUSResponse(resp);
        }

        /// <summary>
        /// Copies EmailAddress into UserName before the request is built, so the service and the
        /// vault see the e-mail as the user name.
        /// </summary>
        public bool SignUpUser()
        {
            //assigns user_name to email_address - user_name is eventually phased out as it is defunct on iTraq
            _data.UserName = _data.EmailAddress;
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            SignUpRequest regReq = (_data.GetSignUpRequest(this.CountryIsUS));
            SignUpResponse resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).SignUpUser(regReq);
            // signUp reflects only the sign-up response. ReadUserInfo and CreateUserGrant also run
            // CheckIUSResponse, so afterwards the error fields describe the last of those calls.
            bool signUp = CheckIUSResponse(resp);
            if (signUp)
            {
                SetUserAsSignedUp();
                // The id is read back only when the request did not already give one;
                // CreateUserGrant sends _data.UserId.
                if (_data.UserId == null)
                    ReadUserInfo();
                CreateUserGrant();
            }
            return signUp;
        }

        /// <summary>
        /// Like SignUpUser, but it uses the basic-information request, always reads the account
        /// back and creates no grant.
        /// </summary>
        public bool SignUpUserWithBasicInformation()
        {

            _data.UserName = _data.EmailAddress;
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            SignUpRequest regReq = (_data.GetSignUpRequestWithBasicInformation());
            SignUpResponse resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).SignUpUser(regReq);
            bool signUp = CheckIUSResponse(resp);
            if (signUp)
            {
                SetUserAsSignedUp();
                ReadUserInfo();
            }
            return signUp;
        }

        /// <summary>
        /// Maps a return code to a failed flag, an IUSERROR and a message, and returns true only
        /// for Success. Example: ErrCONNECTION_NA gives failed, IUS_NO_INTERNET and the generic
        /// subtitle text.
        /// </summary>
        public static bool GetErrorDetails(SignUpResponse responseitem, out bool bSignUpFailed, out IUSERROR errorCode, out string ErrorMessage)
        {
            switch (responseitem.ResponseCodeEnum)
            {
                // in case of password related errors
                case SignUpReturnCode.ErrPASSWORD_INVALID:
                case SignUpReturnCode.ErrPASSWORD_VALIDATIONFAILED:
                    {
                        bSignUpFailed = true;
                        errorCode = IUSERROR.INVALID_IUS_PASSWORD;
                        ErrorMessage = UseCases.Registration.Resources.Strings.RegistrationResources.SignUp_Failed_SubTitle2_password;
                        return false;
                    }
                // in case of intuitid or email id related errors
                case SignUpReturnCode.ErrUSERNAME_VALIDATIONFAILED:
                    {
                        bSignUpFailed = true;
                        errorCode = IUSERROR.INVALID_IUS_EMAIL;
                        ErrorMessage = UseCases.Registration.Resources.Strings.RegistrationResources.SignUp_Failed_SubTitle2_email;
                        return false;
                    }
                // in case of no internet
                case SignUpReturnCode.ErrCONNECTION_NA:
                    {
                        bSignUpFailed = true;
                        errorCode = IUSERROR.IUS_NO_INTERNET;
                        ErrorMessage = UseCases.Registration.Resources.Strings.RegistrationResources.SignUp_Failed_SubTitle2;
                        return false;
                    }
                // in case of proxy issue
                case SignUpReturnCode.ErrCONNECTION_PROXY_AUTH_REQ:
                    {
                        bSignUpFailed = true;
                        errorCode = IUSERROR.IUS_PROXY_ISSUE;
                        ErrorMessage = UseCases.Registration.Resources.Strings.RegistrationResources.SignUp_Failed_SubTitle2_proxy;
                        return false;
                    }
                // In case of duplicate user - iTraq username already exists
                case SignUpReturnCode.ErrUSERNAME_UNAVAILABLE:
                    {
                        bSignUpFailed = true;
                        errorCode = IUSERROR.IUS_DUPLICATE_USER;
                        ErrorMessage = "Username is already used";
                        return false;
                    }
                case SignUpReturnCode.Success:
                    {
                        bSignUpFailed = false;
                        errorCode = IUSERROR.IUS_SUCCESSFUL;
                        ErrorMessage = "";
                        return true;

                    }
                // all other errors are generalized as havent been catered for
                default:
                    {
                        bSignUpFailed = true;
                        errorCode = IUSERROR.IUS_FAILED;
                        if (responseitem.ResponseMessage == null)
                        {
                            ErrorMessage = responseitem.ResponseCodeEnum == SignUpReturnCode.UserCancelled ? UseCases.Registration.Resources.Strings.RegistrationResources.SignIn_Cancel : UseCases.Registration.Resources.Strings.RegistrationResources.SignUp_Failed_SubTitle2;
                        }
                        else
                        {
                            ErrorMessage = responseitem.ResponseCodeString + ":" + responseitem.ResponseMessage;
                        }
                        return false;
                    }
            }
        }



        /// <summary>
        /// Copies GetErrorDetails' results onto the instance; only SignUpFailed raises a change,
        /// while the code and message fields change silently.
        /// </summary>
        bool CheckIUSResponse(SignUpResponse responseitem)
        {
            bool signupFailed;
            IUSERROR signUpError;
            string signUpErrorMessage;
            bool isSuccess = RegistrationViewModel.GetErrorDetails(responseitem, out signupFailed, out signUpError, out signUpErrorMessage);
            this.SignUpFailed = signupFailed;
            this._signUpError = signUpError;
            this._signUpErrorMessage = signUpErrorMessage;
            return isSuccess;
        }

        /// <summary>
        /// Copies every survey question and its answers into RegistrationData, with each answer
        /// unchecked. Example: questions with three and with zero answers give a two-element array.
        /// The first AnswersList then holds three entries, and the second keeps what
        /// RegistrationData.Question sets.
        /// </summary>
        public bool ReadSurveyInfo()
        {
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            SurveyGetInfo sgetinfo = new SurveyGetInfo();
            SignUpResponse resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).GetSurveyInfo(out sgetinfo);
            if (!CheckIUSResponse(resp))
            {
                return false;
            }

            // Stored before the question count is checked, so a survey with no questions is kept
            // even though false is returned.
            this.RegistrationInformation.SurveyInfo = sgetinfo;

            int iQuestionCount = sgetinfo.Questions.Question.Length;
            {
                if (iQuestionCount > 0)
                {
                    RegistrationInformation.SurveyQuestion = new RegistrationData.Question[iQuestionCount];
                    for (int i = 0; i < iQuestionCount; i++)
                    {
                        SurveyGetInfo.QuestionInfo sgetQuestion = sgetinfo.Questions.Question[i];
                        RegistrationInformation.SurveyQuestion[i] = new RegistrationData.Question();
                        RegistrationInformation.SurveyQuestion[i].QuestionId = sgetQuestion.QuestionID;
                        RegistrationInformation.SurveyQuestion[i].QuestionText = sgetQuestion.questionText;
                        RegistrationInformation.SurveyQuestion[i].QuestionType = sgetQuestion.QuestionTypeID;
                        int iAnsCount = sgetQuestion.Answers.Answer.Length;
                        if (iAnsCount > 0)
                        {
                            RegistrationInformation.SurveyQuestion[i].AnswersList = new System.Collections.ObjectModel.ObservableCollection<RegistrationData.SurveyAnswer>();
                            for (int j = 0; j < iAnsCount; j++)
                            {
                                SurveyGetInfo.AnswerInfo sgetAnswer = sgetQuestion.Answers.Answer[j];
                                RegistrationData.SurveyAnswer answer = new RegistrationData.SurveyAnswer();
                                answer.IsChecked = false;
                                answer.AnswerId = sgetAnswer.ID;
                                answer.AnswerText = sgetAnswer.AnswerText;
                                RegistrationInformation.SurveyQuestion[i].AnswersList.Add(answer);
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a grant for _data.UserId and saves its id to the vault only when the response
        /// maps to success.
        /// </summary>
        public bool CreateUserGrant()
        {
            string grantID;
            SignUpResponse resp = CreateUserGrantResponse(out grantID);
            if (CheckIUSResponse(resp))
            {
                this.Vault.SetUserGrantID(grantID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the service's answer directly and leaves the error fields unchanged.
        /// </summary>
        public bool NeedToCreateGrantForQuicken(string UserID)
        {
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            return IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).NeedToCreateGrantForQuicken(UserID);
        }
        /// <summary>
        /// Reads the account with UserName and Password and copies it into RegistrationData; on
        /// failure nothing is copied. Only the first entry of each phone, challenge, name and
        /// address array is used, and a null array leaves its fields as they were.
        /// </summary>
        public bool ReadUserInfo()
        {
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            _signUpRequest = new SignUpRequest();
            SignUpResponse resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).GetUserInfoExtended(_data.UserName, _data.Password, out _signUpRequest);

            if (!CheckIUSResponse(resp))
            {
                return false;
            }
            // The id is also saved to the vault, so later grant and survey calls have it.
            this._data.UserId = _signUpRequest.UserID;
            this.Vault.SetUserId(_signUpRequest.UserID);
            _data.EmailAddress = _signUpRequest.EmailDetails.EmailID;
            _data.EmailAddressStatus = _signUpRequest.EmailDetails.EmailIDStatus;
            _data.EmailIsPrimary = _signUpRequest.EmailDetails.IsPrimary;

            if (_signUpRequest.PhoneDetails != null)
            {
                _data.Phone = _signUpRequest.PhoneDetails[0].PhoneNumber;
                _data.PhoneId = _signUpRequest.PhoneDetails[0].ID;
                _data.PhoneStatus = _signUpRequest.PhoneDetails[0].PhoneStatus;
                _data.PhoneIsPrimary = _signUpRequest.PhoneDetails[0].IsPrimary;
            }
            try
            {
                // A security level that does not parse falls back to Low. A null string throws
                // ArgumentNullException, an ArgumentException, so it falls back to Low as well.
                _secLevel = (SignUpRequest.eSecurityLevel)Enum.Parse(typeof(SignUpRequest.eSecurityLevel), _signUpRequest.SecurityLevel);
            }
            catch (ArgumentException)
            {
                _secLevel = SignUpRequest.eSecurityLevel.Low;
            }

            if (_signUpRequest.ChallengeQuestionAnswer != null)
            {
                _data.SelectedSecurityQuestion = _signUpRequest.ChallengeQuestionAnswer[0].ChallengeQuestion;

                // Security answer should not come back, but if it does, going ahead with registration
                if (_signUpRequest.ChallengeQuestionAnswer[0].ChallengeAnswer != null)
                {
                    _data.SecurityQuestionAnswer = _signUpRequest.ChallengeQuestionAnswer[0].ChallengeAnswer;
                }
            }

            if (_signUpRequest.FullNameDetails != null)
            {
                this._data.FirstName = _signUpRequest.FullNameDetails[0].GivenName;
                this._data.LastName = _signUpRequest.FullNameDetails[0].SurName;
            }

            if (_signUpRequest.AddressDetails != null)
            {
                _data.AddressIsPrimary = _signUpRequest.AddressDetails[0].IsPrimary;
                _data.Address = _signUpRequest.AddressDetails[0].Address1;
                _data.AddressId = _signUpRequest.AddressDetails[0].ID;
                _data.City = _signUpRequest.AddressDetails[0].CityOrLocality;
                _data.State = _signUpRequest.AddressDetails[0].StateOrProvince;
                _data.Zip = _signUpRequest.AddressDetails[0].PostalCode;
                _data.AddressActive = _signUpRequest.AddressDetails[0].Active;
                _data.AddressPhone = _signUpRequest.AddressDetails[0].Phone;
                _data.AddressRecipientName = _signUpRequest.AddressDetails[0].RecipientName;
                _data.AddressShared = _signUpRequest.AddressDetails[0].Shared;
                _data.AddressDefaultBilling = _signUpRequest.AddressDetails[0].DefaultBilling;
                _data.AddressDefaultShipping = _signUpRequest.AddressDetails[0].DefaultShipping;
            }
            return true;
        }

        /// <summary>
        /// Sends the purchase and PFM answers for _data.UserId and marks the survey response
        /// complete.
        /// </summary>
        public bool UpdateSurvey()
        {
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;

            SurveyUpdateInfo surveyParam = new SurveyUpdateInfo();
            surveyParam.ParticipantId = _data.UserId;
            surveyParam.Entries = new SurveyUpdateInfo.EntryList();
            surveyParam.ApplicationID = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).Survey_GetAppID();

            // The answers go under the ids of the purchase question (type 5) and the PFM question
            // (type 4), wherever the survey lists them; without both there is nothing to answer.
            RegistrationData.Question purchaseQuestion = _data.SurveyQuestion == null ? null : _data.SurveyQuestion.FirstOrDefault(q => q.QuestionType == 5);
            RegistrationData.Question pfmQuestion = _data.SurveyQuestion == null ? null : _data.SurveyQuestion.FirstOrDefault(q => q.QuestionType == 4);
            if (purchaseQuestion == null || pfmQuestion == null || _data.PFMList == null)
            {
                return false;
            }

            // Example: a PFMList of four with two checked gives three entries, with the purchase
            // answer at 0 and the two PFM answers at 1 and 2.
            int iTotalRows = 1; // one for "purchase decision"

            int i;
            for (i = 0; i < _data.PFMList.Count; i++)
            {
                if (_data.PFMList[i].IsChecked) iTotalRows++;
            }

            surveyParam.Entries.Entry = new SurveyUpdateInfo.EntryInfo[iTotalRows];

            // SelectedPurchaseLocation must be non-null.
            surveyParam.Entries.Entry[0] = new SurveyUpdateInfo.EntryInfo
            {
                QuestionID = purchaseQuestion.QuestionId,
                AnswerID = _data.SelectedPurchaseLocation.AnswerId
            };

            // dont add pfm if user opted out,
            if (iTotalRows > 1)
            {
                int j;
                j = 0;
                // i walks the entry slots from 1 while j walks PFMList, so unchecked items leave
                // no gap in the array.
                for (i = 1; j < _data.PFMList.Count; j++)
                {
                    if (_data.PFMList[j].IsChecked)
                    {
                        surveyParam.Entries.Entry[i] = new SurveyUpdateInfo.EntryInfo
                        {
                            QuestionID = pfmQuestion.QuestionId,
                            AnswerID = _data.PFMList[j].AnswerId
                        };
                        i++;
                    }
                }
            }

            // complete survey response along with entries
            surveyParam.IsCompleted = true;

            SignUpResponse resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).UpdateSurveyInfo(surveyParam);
            if (!CheckIUSResponse(resp))
            {
                return false;
            }
            return true;
        }

        // -----------------------------
        // Call Quicken Web Services  U_USER with Product Registration info
        //
        // -----------------------------
        public bool RegisterProduct()
        {
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            // The account is read again for its current UserId alone, so the name, address and
            // phone entered on step two go into the request as typed; a failed read keeps the
            // UserId held.
            SignUpRequest account;
            if (CheckIUSResponse(IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).GetUserInfoExtended(_data.UserName, _data.Password, out account)))
                _data.UserId = account.UserID;

            // The password is taken out of the request and passed as its own argument, so the
            // request itself is sent with Password null.
            _signUpRequest = _data.GetRegistrationRequest(this.CountryIsUS);
            string userPassword = _signUpRequest.Password;
            _signUpRequest.Password = null;

            SignUpResponse resp;
            // US installs pass !IsProductRegistered as the last flag. Others pass false and, if
            // the product is not yet registered, send a separate Canada registration built from
            // the same request.
            if (this.CountryIsUS)
            {
                resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).UpdateUserInfoExtended(_signUpRequest.Username, userPassword, _signUpRequest, !IsProductRegistered);
            }
            else
            {
                resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).UpdateUserInfoExtended(_signUpRequest.Username, userPassword, _signUpRequest, false);

                if (!IsProductRegistered)
                {
                    CanadaRegistrationInfo canadaRegistrationRequest = new CanadaRegistrationInfo();
                    canadaRegistrationRequest.userId = _signUpRequest.UserID;
                    canadaRegistrationRequest.username = _signUpRequest.Username;

                    // Uses the typed e-mail when the request carries none.
                    canadaRegistrationRequest.email = string.IsNullOrWhiteSpace(_signUpRequest.EmailDetails.EmailID) ? _data.EmailAddress : _signUpRequest.EmailDetails.EmailID;
                    canadaRegistrationRequest.address1 = _signUpRequest.AddressDetails[0].Address1;
                    canadaRegistrationRequest.givenName = _signUpRequest.FullNameDetails[0].GivenName;
                    canadaRegistrationRequest.surname = _signUpRequest.FullNameDetails[0].SurName;
                    canadaRegistrationRequest.city = _signUpRequest.AddressDetails[0].CityOrLocality;
                    canadaRegistrationRequest.province = _signUpRequest.AddressDetails[0].StateOrProvince;
                    // Spaces are removed, so A1B 2C3 is sent as A1B2C3.
                    canadaRegistrationRequest.postalCode = _signUpRequest.AddressDetails[0].PostalCode.Replace(" ", String.Empty);
                    canadaRegistrationRequest.country = "CA";
                    if (_data.Phone != null && _data.Phone != String.Empty)
                        canadaRegistrationRequest.phoneSMS = _data.Phone;
                    string regID = null;

                    SignUpResponse canadaResp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).RegisterUserForCanada(canadaRegistrationRequest, out regID);
                    // A failed Canada call replaces resp, so its code is the one reported; after a
                    // successful one, resp still holds the update result.
                    if (canadaResp.ResponseCodeEnum != SignUpReturnCode.Success)
                    {
                        resp = canadaResp;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(regID))
                        {
                            SetCanadaRegID(regID);
                        }
                    }
                }
            }

            if (!CheckIUSResponse(resp))
            {
                return false;
            }
            return true;
        }

        // -----------------------------
        // Call Quicken Web Services  U_USER
        //
        // -----------------------------
        public bool UpdateUserInfo(RegistrationData regData, bool isRegistrationInfo = false)
        {
            // Builds a request from the non-empty fields of regData only and sends it, with
            // isRegistrationInfo passed through.
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;

            _signUpRequest = new SignUpRequest();
            _signUpRequest.Username = regData.UserName;
            _signUpRequest.Password = PasswordHelper.MarshallPasswordString(regData.Password);

            if (!string.IsNullOrEmpty(regData.EmailAddress))
            {
                _signUpRequest.EmailDetails.EmailID = regData.EmailAddress;
                _signUpRequest.EmailDetails.IsPrimary = true;
            }

            // A phone number gives one primary entry, typed MOBILE when no type is present.
            if (!string.IsNullOrEmpty(regData.Phone))
            {
                _signUpRequest.PhoneDetails = new SignUpRequest.PhoneStruct[1];
                _signUpRequest.PhoneDetails[0].IsPrimary = true;
                _signUpRequest.PhoneDetails[0].PhoneNumber = regData.Phone;

                if (String.IsNullOrEmpty(_signUpRequest.PhoneDetails[0].Type))
                {
                    _signUpRequest.PhoneDetails[0].Type = SignUpRequest.ePhoneType.MOBILE.ToString();
                }

            }

            // An answer switches the request to High security with one question-and-answer pair;
            // without an answer, SecurityLevel is sent as null.
            if (!string.IsNullOrEmpty(regData.SecurityQuestionAnswer))
            {
                _signUpRequest.SecurityLevel = SignUpRequest.eSecurityLevel.High.ToString();
                _signUpRequest.ChallengeQuestionAnswer = new SignUpRequest.ChallengeQuestionAnswerStruct[1];
                _signUpRequest.ChallengeQuestionAnswer[0].ChallengeQuestion = regData.SelectedSecurityQuestion;
                _signUpRequest.ChallengeQuestionAnswer[0].ChallengeAnswer = regData.SecurityQuestionAnswer;
            }
            else
            {
                _signUpRequest.SecurityLevel = null; // dont send security question
            }

            bool bFirstName = !string.IsNullOrEmpty(regData.FirstName);
            bool bLastName = !string.IsNullOrEmpty(regData.LastName);

            // One name entry is created when either name is present, and a missing name stays
            // unset within it.
            if (bFirstName || bLastName)
            {
                _signUpRequest.FullNameDetails = new SignUpRequest.FullNameStruct[1];

                if (bFirstName)
                {
                    _signUpRequest.FullNameDetails[0].GivenName = regData.FirstName;
                }

                if (bLastName)
                {
                    _signUpRequest.FullNameDetails[0].SurName = regData.LastName;
                }
            }

            bool bAddress = !string.IsNullOrEmpty(regData.Address);
            bool bCity = !string.IsNullOrEmpty(regData.City);
            bool bState = !string.IsNullOrEmpty(regData.State);
            bool bPostalCode = !string.IsNullOrEmpty(regData.Zip);

            if (bAddress || bCity || bState || bPostalCode)
            {
                _signUpRequest.AddressDetails = new SignUpRequest.AddressStruct[1];

                if (bAddress)
                {
                    _signUpRequest.AddressDetails[0].Address1 = regData.Address;
                }

                if (bCity)
                {
                    _signUpRequest.AddressDetails[0].CityOrLocality = regData.City;
                }

                if (bState)
                {
                    _signUpRequest.AddressDetails[0].StateOrProvince = regData.State;
                }

                // Country and IsPrimary are set only when a street, city or state is present; a
                // postal code alone leaves them unset. Type is set to MAIN whenever any address
                // part is present.
                if (bAddress || bCity || bState)
                {
                    if (this.MenuInterface.Country_US())
                    {
                        _signUpRequest.AddressDetails[0].Country = Resources.Strings.RegistrationResources.Country_US;
                    }
                    else
                    {
                        _signUpRequest.AddressDetails[0].Country = Resources.Strings.RegistrationResources.Country_CAN;
                    }

                    _signUpRequest.AddressDetails[0].IsPrimary = true;
                }

                if (bPostalCode)
                {
                    _signUpRequest.AddressDetails[0].PostalCode = regData.Zip;
                }

                _signUpRequest.AddressDetails[0].Type = "MAIN"; // use main for now
            }
            SignUpResponse resp = IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).UpdateUserInfoExtended(_signUpRequest.Username, _signUpRequest.Password, _signUpRequest, isRegistrationInfo);
            if (!CheckIUSResponse(resp))
            {
                return false;
            }
            return true;
        }

        #endregion
        //----------------------
        // Wrappers for calls to IAuthenticationServices interface
        //
        // --------------------
        SignUpResponse CreateUserGrantResponse(out string GrantID)
        {
            // Sends _data.UserId, so ReadUserInfo or the sign-up response must have filled it
            // first.
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            return IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).CreateGrant(_data.UserId, out GrantID);
        }

        /// <summary>
        /// Returns the raw response and leaves the error fields untouched; callers do any mapping
        /// themselves.
        /// </summary>
        public SignUpResponse SignInUser()
        {
            IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            return IoC.Resolve<IAuthenticationServices>(IoC.IAuthenticationServices).SignInUser(_data.UserName, _data.Password);
        }

        #region Window Position / Size
        /// <summary>
        /// Window geometry raised on change for the view to bind to; no other member of this class
        /// reads it.
        /// </summary>
        private int _left;
        private int _top;
        private int _height;
        private int _width;

        public int WindowLeft
        {
            get { return _left; }
            set { _left = value; this.RaisePropertyChanged(() => this.WindowLeft); }
        }

        public int WindowTop
        {
            get { return _top; }
            set
            {
                _top = value; this.RaisePropertyChanged(()=>this.WindowTop);
            } 
        }

        public int WindowHeight
        {
            get
            { return _height; }
            set
            { _height = value; this.RaisePropertyChanged(()=>this.WindowHeight); }
        }

        public int WindowWidth
        {
            get
            { return _width; }
            set
            {
                _width = value; this.RaisePropertyChanged(()=>this.WindowWidth);
            }
        }

        #endregion
    }


}
