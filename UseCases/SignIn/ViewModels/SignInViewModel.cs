/*
 * Drives a sign-in dialog that takes a user ID and password, runs the sign-in call on a
 * BackgroundWorker, and maps the returned code to dialog text, error state and whether the dialog
 * closes. After a successful sign-in the same dialog may switch to a second step that creates or
 * unlocks a password vault through the IAuth service and stores the credentials there. Validation
 * follows IDataErrorInfo: the indexer records the names of properties with failing validators in a
 * shared list, each change to that list re-raises Error, and the vault command reads Error to
 * decide whether it may run. Property changes refresh the sign-in command's CanExecute state until
 * sign-in succeeds, and the vault command's state after that.
 */
namespace UseCases.SignIn.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Security;
    using System.Windows.Forms;
    using Intuit.Dalvevik.Map.Interactions;
    using Intuit.Dalvevik.Map.Validation;
    using Intuit.Dalvevik.Map.ViewModels;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.Helpers;
    using Intuit.Dalvevik.Service.Authentication;
    using Intuit.Dalvevik.Services.Authentication;
    using Intuit.Dalvevik.Quicken.Interface.App;
    using UseCases.Registration.Helper;
    using Res = UseCases.SignIn.Resources.Strings.SignInResources;
    using Help.ViewModels;

    public class SignInViewModel : DialogViewModelBase, IDataErrorInfo
    {
        // Instance/member declarations
        private string userId;
        private SecureString password;
        private string dialogTitle;
        private string dialogMessage;
        private bool isbusy;
        private bool noweb;
        private string checkBoxText;
        private bool success;
        private bool savecreds;
        
        private bool doNotForceStorePassword;
        private bool createvault;
        /// <summary>
        /// Snapshot taken once in InitializeViewModel and never refreshed; OnSignInComplete and
        /// DoVaultnWork branch on this stored value, while other checks query the vault directly.
        /// </summary>
        private bool vaultIsOpen;
        private bool vaultpasswordshow;
        private bool showVaultLogin;
        private string vaultError;
        private bool bError;
        private SecureString vaultpassword;
        private SecureString confirmvaultpassword;
        private string vaultId;

        // Business service accessors
        private readonly IAuthenticationServices authServices;

        // Other
        private readonly BackgroundWorker signInWorker = new BackgroundWorker();
        /// <summary>
        /// Names of properties whose validators currently fail; it is filled and emptied only by
        /// the indexer and read by Error.
        /// </summary>
        private readonly ObservableCollection<string> propertiesWithErrorsList;

        // Oauth variables

        private System.EventArgs clientArgs;

        // Constructors
        public SignInViewModel(bool vaultFailed, string user, bool noweb = false, EventArgs args = null)
        {
            // Call our validation helper to set everything up
            this.PropertyValidators = new ObservableCollection<IPropertyValidator>();

            // Create our collection for tracking the properties with errors
            this.propertiesWithErrorsList = new ObservableCollection<string>();
            // Subscribing before any validation runs means every add or remove in the error list
            // raises a change notification for Error.
            this.propertiesWithErrorsList.CollectionChanged += this.OnPropertiesWithErrorsChanged;

            // Stored before InitializeViewModel runs because that method reads clientArgs to set
            // DoNotForceStorePasswordInVault.
            this.clientArgs = args;

            // Create/initialize all Model commands and interaction requests
            this.InitializeCommandsAndRequests();

            // Initialize our View Model
            this.InitializeViewModel(vaultFailed, user, noweb);

            // Create instance of back-end services (normally injected)
            this.authServices = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices");

            // Set the default Oauth version to v2.
            this.authServices.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
        }

        /// <summary>
        /// Replacing the value later affects the session check in OnSignInComplete but does not
        /// recompute DoNotForceStorePasswordInVault.
        /// </summary>
        public EventArgs ClientArgs
        {
            get { return this.clientArgs; }
            set { this.clientArgs = value; }
        }

        /// <summary>
        /// Holds two validators, keyed by VaultPassword and ConfirmVaultPassword, which are added
        /// in InitializeCommandsAndRequests; the indexer looks them up by property name.
        /// </summary>
        public ObservableCollection<IPropertyValidator> PropertyValidators { get; private set; }
       
        public string VaultError
        {
            get
            {
                return this.vaultError;
            }

            set
            {
                this.vaultError = value;
                this.RaisePropertyChanged(() => this.VaultError);
            }
        }

        /// <summary>
        /// Set to OK on success and to Cancel only when the dialog is cancelled before a successful
        /// sign-in; otherwise it keeps the enum default, None.
        /// </summary>
        public DialogResult DialogResult { get; protected set; }

        public SecureString Password
        {
            get
            {
                return this.password;
            }

            set
            {
                this.password = value;
                this.RaisePropertyChanged(() => this.Password);
            }
        }

        public string DialogTitle
        {
            get
            {
                return this.dialogTitle;
            }

            set
            {
                this.dialogTitle = value;
                this.RaisePropertyChanged(() => this.DialogTitle);
            }
        }

        public string UserId
        {
            get
            {
                return this.userId;
            }

            set
            {
                this.userId = value;
                this.RaisePropertyChanged(() => this.UserId);
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isbusy;
            }

            set
            {
                this.isbusy = value;
                this.RaisePropertyChanged(() => this.IsBusy);
            }
        }

        /// <summary>
        /// Setting true replaces both message and title with the no-connection text; setting false
        /// leaves whatever text was already shown.
        /// </summary>
        public bool NoConnectionToWeb
        {
            get
            {
                return this.noweb;
            }

            set
            {
                this.noweb = value;
                if (this.noweb)
                {
                    this.DialogMessage = Res.SignIn_NoWebConnection;
                    this.DialogTitle = Res.SignIn_NoWebConnection;
                }

                this.RaisePropertyChanged(() => this.NoConnectionToWeb);
            }
        }

        public bool CreatePasswordVault
        {
            get
            {
                return this.createvault;
            }

            set
            {
                this.createvault = value;
                this.RaisePropertyChanged(() => this.CreatePasswordVault);
            }
        }
        
        public string DialogMessage
        {
            get
            {
                return this.dialogMessage;
            }

            set
            {
                this.dialogMessage = value;
                this.RaisePropertyChanged(() => this.DialogMessage);
            }
        }

        public bool OnError
        {
            get
            {
                return this.bError;
            }

            set
            {
                this.bError = value;
                this.RaisePropertyChanged(() => this.OnError);
            }
        }

        public string CheckBoxText
        {
            get
            {
                return this.checkBoxText;
            }

            set
            {
                this.checkBoxText = value;
                this.RaisePropertyChanged(() => this.CheckBoxText);
            }
        }

        /// <summary>
        /// Also chooses which command OnDataPropertyChanged refreshes.
        /// </summary>
        public bool SignInSuccessful
        {
            get
            {
                return this.success;
            }

            set
            {
                this.success = value;
                this.RaisePropertyChanged(() => this.SignInSuccessful);
            }
        }
                
        /// <summary>
        /// Has no change notification; it starts true and is set to false when a vault step in
        /// DoVaultnWork fails.
        /// </summary>
        public bool VaultSuccessful { get; set; }
        
        public bool VaultInformationShow
        {
            get
            {
                return this.vaultpasswordshow;
            }

            set
            {
                this.vaultpasswordshow = value;
                this.RaisePropertyChanged(() => this.VaultInformationShow);
            }
        }

        /// <summary>
        /// InitializeViewModel assigns this after NoConnectionToWeb, so when both flags are true
        /// the vault update text is what remains shown.
        /// </summary>
        public bool VaultScreenLogin
        {
            get
            {
                return this.showVaultLogin;
            }

            set
            {
                this.showVaultLogin = value;
                if (this.showVaultLogin)
                {
                    this.DialogMessage = Res.SignIn_Update_Vault_Message;
                    this.DialogTitle = Res.SignIn_Update_Vault_Message;
                }

                this.RaisePropertyChanged(() => this.VaultScreenLogin);
            }
        }

        /// <summary>
        /// Starts equal to whether the vault is open; after sign-in, a true value sends the flow
        /// into the vault step unless the vault was already open at start.
        /// </summary>
        public bool SaveCredsToVault
        {
            get
            {
                return this.savecreds;
            }

            set
            {
                this.savecreds = value;
                this.RaisePropertyChanged(() => this.SaveCredsToVault);
            }
        }

        /// <summary>
        /// Holds the inverse of StorePasswordInVault from AuthEventArgs; nothing else in this class
        /// reads it.
        /// </summary>
        public bool DoNotForceStorePasswordInVault
        {
            get 
            { 
                return this.doNotForceStorePassword;
            }
            set
            {
                this.doNotForceStorePassword = value;
                this.RaisePropertyChanged(() => this.DoNotForceStorePasswordInVault);
            }
        }

        public SecureString VaultPassword
        {
            get
            {
                return this.vaultpassword;
            }

            set
            {
                this.vaultpassword = value;
                this.RaisePropertyChanged(() => this.VaultPassword);
            }
        }

        public SecureString ConfirmVaultPassword
        {
            get
            {
                return this.confirmvaultpassword;
            }

            set
            {
                this.confirmvaultpassword = value;
                this.RaisePropertyChanged(() => this.ConfirmVaultPassword);
            }
        }

        public string VaultId
        {
            get
            {
                return this.vaultId;
            }

            set
            {
                this.vaultId = value;
                this.RaisePropertyChanged(() => this.VaultId);
            }
        }

        /// <summary>
        /// Resolved from the IoC container by name on every read; this class keeps no reference of
        /// its own.
        /// </summary>
        public IAuth Vault
        {
            get
            {
                return IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
            }
        }

        // Private Properties
        private int NumAttempts { get; set; }
        
        // Private Methods

        // Set up initial data for the Model
        private void InitializeViewModel(bool vaultFailed, string user, bool noConnection)
        {            
            // Order matters: the generic message and title are set first so that NoConnectionToWeb
            // and VaultScreenLogin below can overwrite them. With both noConnection and
            // vaultFailed true, the vault update message is the final text.
            this.DialogMessage = Res.SignIn_DIalogMessage;
            this.DialogTitle = Res.SignIn_DialogTitle;
            this.UserId = user;
            this.NoConnectionToWeb = noConnection;
            this.SignInSuccessful = false;
            this.OnError = false;
            this.VaultScreenLogin = vaultFailed;
            this.vaultIsOpen = this.Vault.IsPasswordVaultOpen();
            // The checkbox text offers saving to an existing vault, or creating one when none
            // exists.
            this.CheckBoxText = this.Vault.IsPasswordVaultExist() ? Res.SignIn_SaveToValut : Res.SignIn_CreateVault;
            this.SaveCredsToVault = this.Vault.IsPasswordVaultOpen();
            // Worker handlers are attached here, and this method runs only from the constructor,
            // so each handler fires once per sign-in.
            this.signInWorker.DoWork += new DoWorkEventHandler(this.DoSignInWork);
            this.signInWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnSignInComplete);

            // Counts consecutive bad-credential responses; OnSignInComplete closes the dialog on
            // the second one and resets the count to 0.
            this.NumAttempts = 0;
            this.VaultSuccessful = true;
            // Subscribed after the assignments above, so their change notifications do not reach
            // OnDataPropertyChanged.
            this.PropertyChanged += this.OnDataPropertyChanged;

            // When args is null or any other EventArgs type, storing is not forced.
            AuthEventArgs authArgs = this.clientArgs as AuthEventArgs;
            if (authArgs != null)
            {
                this.DoNotForceStorePasswordInVault = !authArgs.StorePasswordInVault;
            }
            else
            {
                this.DoNotForceStorePasswordInVault = true;
            }
        }

        // Update command states when one of our properties changes
        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Updates may be needed while the working is in validation mode, while after
            if (!this.SignInSuccessful)
            {
                // Before success, typing into either field or IsBusy turning true re-evaluates
                // CanSignInExecute.
                this.SignInCommand.RaiseCanExecuteChanged();
            }
            else
            { 
                // After success the dialog shows the vault step, so vault password edits and Error
                // changes re-evaluate CanVaultCommandExecute instead.
                this.SignInOrCreateVaultCommand.RaiseCanExecuteChanged();
            }
        }

        // Initialize commands owned by the View Model (those not owned by a dialog)
        private void InitializeCommandsAndRequests()
        {
            // Create our commands --these are for User-initiated actions on this dialog
            // The command initialized below will not wait for an action to complete before returning.
            this.CancelWindowCommand = new DelegateCommand(this.OnCancelCommmandExecuted, this.CanCancelExecute);
            // Each command pairs an execute handler with a CanExecute predicate;
            // OnDataPropertyChanged calls RaiseCanExecuteChanged for this command and the vault
            // command.
            this.SignInCommand = new DelegateCommand(this.OnSignInExecuted, this.CanSignInExecute);
            this.NavigateToForgottenIdCommand = new DelegateCommand(this.OnNavigateForgottenIdExecuted, this.CanNavigateForgottenIdExecute);
            this.NavigateToForgottenPasswordCommand = new DelegateCommand(this.OnNavigateForgottenPasswordExecuted, this.CanNavigateForgottenPasswordExecute);
            this.HelpCommand = new DelegateCommand(this.OnHelpExecuted, this.CanHelpExecute);
            this.OpenHelpWindowRequest = new InteractionRequest<BaseHelpViewModel>();          
            
            // Serves the second step both for creating a new vault and for unlocking an existing
            // one; DoVaultnWork decides which.
            this.SignInOrCreateVaultCommand = new DelegateCommand(this.OnVaultCommandExecuted, this.CanVaultCommandExecute);
            
            // Add the different property validation methods for the vault passwords to the list
            this.PropertyValidators.Add(
                new PropertyValidator<SignInViewModel>(
                      this,
                      "VaultPassword",
                      new List<Func<SignInViewModel, string>>() 
                      {
                        this.ValidateVaultPassword,
                      },
                      "VaultPassword"));

            // The confirm validator also depends on VaultPassword, but it is keyed under
            // ConfirmVaultPassword, so its error appears only when the indexer is queried for that
            // name.
            this.PropertyValidators.Add(
                new PropertyValidator<SignInViewModel>(
                      this,
                      "ConfirmVaultPassword",
                      new List<Func<SignInViewModel, string>>() 
                      {
                        this.ValidateConfirmVaultPassword,
                      },
                      "ConfirmVaultPassword"));
        }
           
        /// <summary>
        /// Closing is neither cancelled nor altered here; DialogResult keeps whatever the commands
        /// last set.
        /// </summary>
        public override void OnDialogWindowClosing(object sender, CancelEventArgs e)
        {
        }
       
        // Work to be done in the background for the Sign In (an internet call we'll want to execute in the background)
        private void DoSignInWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; the SignUpResponse it returns reaches OnSignInComplete as
            // e.Result.
            e.Result = authServices.SignInUser(this.UserId, this.Password);
        }
        
        // After our background call completes, update our View Model
        private void OnSignInComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // IsBusy is cleared before the switch so every outcome re-enables input. closeflag
            // becomes true only on success when no vault prompt remains.
            SignUpResponse response = (SignUpResponse)e.Result;
            this.IsBusy = false;
            bool closeflag = false;

            // Only the success branch can set closeflag, so every other code leaves the dialog
            // open unless the bad-credentials branch reaches its second attempt.
            switch (response.ResponseCodeEnum)
            {
                case SignUpReturnCode.INVALID_USER:
                // The service reports a wrong password as AUTH_FAIL_INVALID_APP and a locked or
                // blocked account as one of the two codes below.
                case SignUpReturnCode.AUTH_FAIL_INVALID_APP:
                case SignUpReturnCode.AUTH_FAIL_EMAIL_AUTH_FAILED:
                case SignUpReturnCode.AUTH_FAIL_ACCESS_DENIED:
                    {
                        this.DialogMessage = Res.SignIn_Error_BadUserPassword;
                        this.OnError = true;
                        this.SignInSuccessful = false;
                        this.NumAttempts++;
                        // Worked case: the first failure leaves NumAttempts at 1 and shows the
                        // error; a second consecutive failure makes it 2, resets it to 0 and calls
                        // CloseDialog without changing DialogResult.
                        if (this.NumAttempts == 2)
                        {
                            this.NumAttempts = 0;
                            this.CloseDialog();
                        }

                        break;
                    }

                // Proxy failures show their own message and do not count toward the two-attempt
                // limit.
                case SignUpReturnCode.GENERAL_PROXY_ERROR:
                    {
                        this.DialogMessage = Res.SignIn_Error_ProxyIssue;
                        this.OnError = true;
                        this.SignInSuccessful = false;
                        break;
                    }

                // Success resets the attempt counter, so failures before a success do not carry
                // over.
                case SignUpReturnCode.UP_SUCCESSS:
                    {
                        this.SignInSuccessful = true;
                        this.DialogMessage = Res.SignIn_DIalogMessage;
                        this.OnError = false;
                        this.DialogResult = DialogResult.OK;
                        this.NumAttempts = 0;

                        // Get the password to session for our tokens to work without a sign-in
                        AuthEventArgs eventArgs = this.clientArgs as AuthEventArgs;
                        // Only AuthEventArgs with bMaintainSession set leave the password on the
                        // authentication service for later token use.
                        if (eventArgs != null)
                        {
                            // Check if the properties are set and update
                            if (eventArgs.bMaintainSession)
                            {
                                this.authServices.CurrentPassword = this.Password;
                            }
                        }

                        // Always update the one intuit ID password
                        this.Vault.UpdateOneIntuitPassword(this.Password.MarshallPasswordString());

                        // Three outcomes follow. If saving is requested and no vault exists, the
                        // dialog switches to the create step. If saving is requested and the vault
                        // was closed at start, an automatic unlock is tried, with the vault
                        // sign-in step as the fallback. Otherwise the dialog may close.
                        if (this.SaveCredsToVault && (!this.Vault.IsPasswordVaultExist()))
                        {
                            this.CreatePasswordVault = true;
                            this.VaultInformationShow = true;
                            this.DialogMessage = Res.SignIn_CreateValut;
                            this.DialogTitle = Res.SignIn_CreateValut;
                        }
                        else if (this.SaveCredsToVault && (!this.vaultIsOpen))
                        {
                            // A true result means the vault opened without a separate vault
                            // password, so no prompt is needed.
                            closeflag = this.Vault.OpenVaultIfOIPUsedAsVaultPwd();

                            if (!closeflag)
                            {
                                // CreatePasswordVault false makes CanVaultCommandExecute skip the
                                // confirmation check, since an existing vault needs only one
                                // password.
                                this.CreatePasswordVault = false;
                                this.VaultInformationShow = true;
                                this.DialogMessage = Res.SignIn_SignInToVault;
                                this.DialogTitle = Res.SignIn_SignInToVault;
                            }
                        }
                        else
                        {
                            closeflag = true;
                        }
                        
                        break;
                    }

                // These codes change nothing but IsBusy, leaving the dialog as it was so the user
                // can try again.
                case SignUpReturnCode.INVALID_INPUTS:
                case SignUpReturnCode.NO_MATCH:
                    {
                        break;
                    }

                // UD_SUCCESSS and any code not listed above are treated as a lost connection and
                // show the no-connection text.
                case SignUpReturnCode.UD_SUCCESSS:
                default:
                    {
                        this.NoConnectionToWeb = true;
                        this.DialogTitle = Res.SignIn_NoWebConnection;
                        this.DialogMessage = Res.SignIn_NoWebConnection;
                        break;
                    }
            }

            // Credentials are saved only if the vault is actually open now; with SaveCredsToVault
            // false and an open vault, this branch still closes with OK but skips the save.
            if (closeflag && this.Vault.IsPasswordVaultOpen())
            {
                if (this.SaveCredsToVault)
                {
                    this.Vault.SaveAuthPassword(this.UserId, this.Password.MarshallPasswordString());
                }

                this.DialogResult = DialogResult.OK;
                this.RaiseRequestDialogClose();
            }
            else if (closeflag && !this.SaveCredsToVault)
            {
                // Not saving means no vault is needed, so the OK close goes ahead even with the
                // vault closed. When closeflag is true, saving is requested and the vault is not
                // open, neither branch runs and the dialog stays open.
                this.DialogResult = DialogResult.OK;
                this.RaiseRequestDialogClose();
            }
        }

        /// <summary>
        /// Runs the vault step. Create path: when no vault exists, the two vault passwords must
        /// match; OpenPasswordVault is then called with the new password, and if the vault reports
        /// open, the account password is saved and the dialog closes. Unlock path: when the vault
        /// was closed at start, a failed OpenPasswordVault shows the invalid-password message, and
        /// an open vault leads to the same save and close. The create path reads
        /// ConfirmVaultPassword, which CanVaultCommandExecute requires only while
        /// CreatePasswordVault is true, as OnSignInComplete sets it in the no-vault case.
        /// </summary>
        private void DoVaultnWork()
        {
            if ((!this.Vault.IsPasswordVaultExist()) && this.SaveCredsToVault)
            {
                // Compares plain-string copies; for example, entries of abcdef and abcdeg set the
                // mismatch error and keep the dialog open.
                if (!this.VaultPassword.MarshallPasswordString().Equals(this.ConfirmVaultPassword.MarshallPasswordString()))
                {
                    this.VaultSuccessful = false;
                    this.DialogMessage = Res.Signin_Error_Password_Mismatch;
                    this.OnError = true;
                    return;
                }

                this.Vault.OpenPasswordVault(this.VaultPassword.MarshallPasswordString());

                if (this.Vault.IsPasswordVaultOpen())
                {
                    this.Vault.SaveAuthPassword(this.UserId, this.Password.MarshallPasswordString());
                    this.VaultSuccessful = true;
                    this.OnError = false; 
                    this.RaiseRequestDialogClose();
                    return;
                }
            }

            if (!this.vaultIsOpen && this.SaveCredsToVault)
            {
                // The return value only picks the error message; whether to save and close is
                // decided by IsPasswordVaultOpen below.
                if (!this.Vault.OpenPasswordVault(this.VaultPassword.MarshallPasswordString()))
                {
                    this.VaultSuccessful = false;
                    this.DialogMessage = Res.SignIn_InvalidVaultPassword;
                    this.OnError = true;
                }

                if (this.Vault.IsPasswordVaultOpen())
                {
                    this.Vault.SaveAuthPassword(this.UserId, this.Password.MarshallPasswordString());
                    this.VaultSuccessful = true;
                    this.OnError = false;
                    this.RaiseRequestDialogClose();
                }
            }
        }

        // Public commands
        public DelegateCommand CancelWindowCommand { get; private set; }
        public DelegateCommand NavigateToForgottenIdCommand { get; private set; }
        public DelegateCommand NavigateToForgottenPasswordCommand { get; private set; }
        public DelegateCommand HelpCommand { get; private set; }
        public DelegateCommand SignInCommand { get; private set; }
        public DelegateCommand SignInOrCreateVaultCommand { get; private set; }

        /// <summary>
        /// OnHelpExecuted raises this with a BaseHelpViewModel whose HelpSource points at the
        /// sign-in help page, passing no callback.
        /// </summary>
        public InteractionRequest<BaseHelpViewModel> OpenHelpWindowRequest { get; private set; }

        // Command determination methods - will be called by the command when determining if the command can run

        // Should all operations to save to the vault succeed?
        private bool CanVaultCommandExecute()
        {
            // Check if both of the passwords meet the requirements
            if (this.VaultPassword == null || this.VaultPassword.Length < 6)
            {
                // Six characters is the minimum; a five-character vault password keeps the command
                // disabled whatever the validators say.
                return false;
            }

            // Error is non-empty whenever any property name is in the error list, so a single
            // failing validator blocks the command.
            if (!string.IsNullOrWhiteSpace(this.Error))
            {
                return false;
            }

            // Confirmation is required only when a new vault is being created.
            if (CreatePasswordVault && (this.ConfirmVaultPassword == null || this.ConfirmVaultPassword.Length < 6))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// After a successful sign-in DialogResult stays OK, so cancelling the vault step still
        /// reports the sign-in as successful.
        /// </summary>
        private void OnCancelCommmandExecuted()
        {
            if (!this.SignInSuccessful)
            {
                this.DialogResult = DialogResult.Cancel;
            }    

            this.RaiseRequestDialogClose();
        }

        /// <summary>
        /// Cancel is unavailable while the sign-in call is running.
        /// </summary>
        private bool CanCancelExecute()
        {
            return !this.IsBusy;
        }
        
        private void OnVaultCommandExecuted()
        {
            this.DoVaultnWork();
        }               

        // Navigate to Forgotten ID page
        public bool CanNavigateForgottenIdExecute()
        {
            return true;
        }

        /// <summary>
        /// Logs a usage event, then opens the recovery URL for the typed ID with the system's
        /// default handler; any exception from either step is caught and dropped, leaving the
        /// dialog open.
        /// </summary>
        private void OnNavigateForgottenIdExecuted()
        {
            try
            {
                QWClientUploader.BehaviorTracker.TrackBehavior(this, "FirstUse/ForgotID", enumEventGroup.kEventGroup_UsageStats);
                System.Diagnostics.Process.Start(this.authServices.GetIUSUsernameRecoveryURL(this.UserId));
            }
            catch
            {
            }
        }
        
        // Navigate to Forgotten Password page
        public bool CanNavigateForgottenPasswordExecute()
        {
            return true;
        }

        /// <summary>
        /// Same sequence as the forgotten-ID handler, but with the password recovery URL and its
        /// own usage event.
        /// </summary>
        private void OnNavigateForgottenPasswordExecuted()
        {
            try
            {
                QWClientUploader.BehaviorTracker.TrackBehavior(this, "FirstUse/ForgotPwd", enumEventGroup.kEventGroup_UsageStats);
                System.Diagnostics.Process.Start(this.authServices.GetIUSPasswordRecoveryURL(this.UserId));
            }
            catch
            {
            }
        }

        // Open the Sign In help
        private bool CanHelpExecute()
        {
            return true;
        }

        /// <summary>
        /// The help page path is built from the application base directory rather than the working
        /// directory.
        /// </summary>
        private void OnHelpExecuted()
        {
            this.OpenHelpWindowRequest.Raise(new BaseHelpViewModel { HelpSource = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SignInHelp.htm") }, null);
        }

        // Sign In Command
        private bool CanSignInExecute()
        {
            // The bindings will never set anything to null, but for unit testing and this is our way of handling the universal CM_UPDATE_COMMANDS
            if (this.UserId == null || this.Password == null || this.IsBusy || this.signInWorker.IsBusy)
            {
                // Checking signInWorker.IsBusy also blocks a second start, because RunWorkerAsync
                // throws InvalidOperationException on a worker that is still running.
                return false;
            }

            // The password is converted to a plain string to test for empty input; both the ID and
            // the password must be non-empty.
            string strPwd = this.Password.MarshallPasswordString();
            if (this.UserId == string.Empty || strPwd == string.Empty)
            {
                return false;
            }
            
            return true;
        }
        
        // Sign In
        private void OnSignInExecuted()
        {                      
            // IsBusy is set before the worker starts, so the property change disables the sign-in
            // command; OnSignInComplete clears it again.
            this.IsBusy = true;
            this.signInWorker.RunWorkerAsync();
        }

        // Error-raising Code
        private void OnPropertiesWithErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Error is computed, so its change notification is raised by hand whenever the list
            // changes, letting listeners re-read it.
            this.RaisePropertyChanged("Error");
        }

        /// <summary>
        /// A null password counts as valid so that an untouched field shows no error; otherwise
        /// ValidationHelper judges the content.
        /// </summary>
        public string ValidateVaultPassword(SignInViewModel vm)
        {
            if (vm.VaultPassword == null)
            {
                return string.Empty;
            }

            return ValidationHelper.ValidateVaultPassword(vm.VaultPassword);
        }

        /// <summary>
        /// Returns empty while the first vault password is unset; once it is set, a missing
        /// confirmation returns a fixed message and a differing one returns the resource mismatch
        /// text. Comparison uses SecureStringEqual on the two SecureStrings.
        /// </summary>
        public string ValidateConfirmVaultPassword(SignInViewModel vm)
        {
            if (vm.VaultPassword == null)
            {
                return string.Empty;
            }

            if (vm.ConfirmVaultPassword == null)
            {
                return "Passwords must match.";
            }

            if (!ValidationHelper.SecureStringEqual(vm.VaultPassword, vm.ConfirmVaultPassword))
            {
                return Res.Signin_Error_Password_Mismatch;
            }

            return string.Empty;            
        }

        // Validation Helpers
        public string this[string columnName]
        {
            // Reading the indexer has a side effect: it keeps propertiesWithErrorsList in step
            // with the validators for columnName, which in turn changes Error.
            get
            {
                var propertyItems = this.PropertyValidators.Where(x => x.PropertyName == columnName).ToList();

                // Properties without validators, such as UserId, always return empty and are
                // dropped from the error list.
                if (propertyItems.Count == 0)
                {
                    if (this.propertiesWithErrorsList.Contains(columnName))
                    {
                        this.propertiesWithErrorsList.Remove(columnName);
                    }

                    // No more errors, return an empty string
                    return string.Empty;
                }

                bool isBroken = propertyItems.Any(x => x.IsValid == false);

                // Example: an invalid VaultPassword adds its name once; the first query after it
                // becomes valid removes the name, and each change re-raises Error.
                if (isBroken && !this.propertiesWithErrorsList.Contains(columnName))
                {
                    this.propertiesWithErrorsList.Add(columnName);
                }
                else if ((isBroken == false) && this.propertiesWithErrorsList.Contains(columnName))
                {
                    this.propertiesWithErrorsList.Remove(columnName);
                } 

                if (!isBroken)
                {
                    return string.Empty;
                }

                // Messages from several failing validators are joined with line breaks; Aggregate
                // without a seed throws on an empty sequence, and isBroken ensures at least one
                // element here.
                return propertyItems
                    .Where(x => x.IsValid == false)
                    .Select(x => x.GetValidationError())
                    .Aggregate((current, next) => current + Environment.NewLine + next);
            }
        }
       
        /// <summary>
        /// Lists property names rather than messages, joined by a comma and space, for example
        /// VaultPassword, ConfirmVaultPassword; it is empty when none are invalid.
        /// </summary>
        public string Error
        {
            get
            {
                if (this.propertiesWithErrorsList.Count != 0)
                {
                    return this.propertiesWithErrorsList.Aggregate((current, next) => current + ", " + next);
                }
                return string.Empty; 
            }
        }
    }
}
