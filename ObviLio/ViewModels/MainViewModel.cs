/*
 * Connects the main window to events raised by the unmanaged application and answers them with
 * managed UI and authentication calls. The constructor subscribes handlers on the CQMainManager
 * singleton for sign-in, registration, field validation, user attributes, symbol lookup, tax
 * import and instrumentation. Many of these handlers return their results by writing into the
 * event args they receive. Menus and global gestures are created only when WindowLoadedCommand
 * runs, so any code that uses qMenu, menuManager or gestureManager depends on that command having
 * executed first. Registration content is shown through UserControlContent, and its setter
 * rebuilds the menu and swaps accessibility state between the host control and the menu bar.
 * Sign-in dialogs are shown through interaction requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using UseCases.Registration.ViewModels;

using Intuit.Dalvevik.Map.Interactions;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Services.Authentication;

using ObviLio.Controls;
using ObviLio.Extensions;
using ObviLio.Helpers;
using InsideQuicken;
using Intuit.Dalvevik.Quicken.Interface.IniReader;

namespace ObviLio.ViewModels
{
    /// <summary>
    /// Every settable property below stores its value and then calls RaisePropertyChanged with a
    /// lambda naming itself. Some setters also copy the value into static members of other classes
    /// or run extra layout logic.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Injected service used for sign-out, deactivation, reset of the user token, the tax
        /// single sign-on and password checks. Its GetAuthStateDone event drives
        /// AuthorizationStateCheck. Several other handlers resolve IAuthenticationServices from IoC
        /// by name instead of using this field.
        /// </summary>
        private readonly IAuthenticationServices authenticationService;
        /// <summary>
        /// Replaced by a new instance on every import-initialize request. The later payer-name and
        /// import-data requests read whichever instance was stored last.
        /// </summary>
        TurboTaxImport.TurboTaxImportManager turboTaxImportManager = null; 
        #region Fields

        private string applicationTitle;
        private bool debugMode;
        /// <summary>
        /// The gesture manager, the menu manager and qMenu are assigned together in
        /// OnWindowLoadedCommandExecuted and stay null until that runs.
        /// </summary>
        private GlobalGestureManager gestureManager;
        private ApplicationMenuManager menuManager;
        private QMenu qMenu;

        private bool showUserControl;
        private object userControlContent;
        private Visibility isMenuVisible;

        /// <summary>
        /// Grid row and row span of the hosted window. When the menu is collapsed they are 0 and 3,
        /// so the host starts at the top row and covers three rows. When the menu is visible they
        /// are 2 and 1, so the host sits in row 2 only.
        /// </summary>
        private int garmevoHostGridRow;
        private int garmevoHostGridRowSpan;

        /// <summary>
        /// Set when showing a user control turns the host's accessibility mode off. Cleared when
        /// that mode is restored after the control is removed.
        /// </summary>
        private bool wasGarmevoInAccessibilityMode;
        /// <summary>
        /// Only ever set to 12 or 18, by SetMenuFontSize.
        /// </summary>
        private int fontSize;
        private bool isMenuEnabled;

        /// <summary>
        /// This class never assigns the field. The view sets it through CloseManagedWindowsCommand,
        /// and the menu, gesture and close-request handlers execute it.
        /// </summary>
        private ICommand closeManagedWindowsCommand;

        /// <summary>
        /// Window handles supplied from outside through ManagedHandle and UnmanagedHostHandle. They
        /// are passed to the dimming, enable and lightbox calls.
        /// </summary>
        IntPtr managedHandle;
        IntPtr unmanagedHostHandle;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The service must be stored before InitializeViewModel runs, because that method
        /// subscribes to the service's GetAuthStateDone event.
        /// </summary>
        public MainViewModel(IAuthenticationServices authenticationService)
        {
            this.authenticationService = authenticationService;
            // Going through the setter also resets the static
            // InputGestureViewModelBase.FullScreenIAMInDisplay flag to false at construction.
            ShowUserControl = false;
            InitializeViewModel();
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Flag to display Content.
        /// </summary>
        /// 
        public bool ShowUserControl
        {
            get
            {
                return showUserControl;
            }
            set
            {
                showUserControl = value;
                // Mirrors the flag into a static member so the gesture view models can tell that a
                // full-screen control is on display.
                InputGestureViewModelBase.FullScreenIAMInDisplay = showUserControl;
                RaisePropertyChanged(() => ShowUserControl);
            }
        }

        /// <summary>
        /// Bound by the view to place the hosted window. It is recomputed by
        /// DoAccessibilityStuffForMenu and first set on window load.
        /// </summary>
        public int GarmevoHostGridRow
        {
            get { return garmevoHostGridRow; }
            set
            {
                garmevoHostGridRow = value;
                RaisePropertyChanged(() => GarmevoHostGridRow);
            }
        }

        public int GarmevoHostGridRowSpan
        {
            get { return garmevoHostGridRowSpan; }
            set
            {
                garmevoHostGridRowSpan = value;
                RaisePropertyChanged(() => GarmevoHostGridRowSpan);
            }
        }

        /// <summary>
        /// UserControl to shown in ObviLio.
        /// </summary>
        public object UserControlContent
        {
            get
            {
                return userControlContent;
            }
            set
            {
                userControlContent = value;
                // The order matters. ShowUserControl must be updated before
                // DoAccessibilityStuffForIAM reads it, and the menu is rebuilt without the
                // standard and classic menus while a control is shown. menuManager is assigned
                // only on window load, which the engine may ask for a control before; the menu
                // is built then.
                ShowUserControl = !(userControlContent == null);
                if (menuManager != null)
                {
                    menuManager.CanShowStandardAndClassicMenu = userControlContent == null;
                    menuManager.GenerateMenu();
                }
                DoAccessibilityStuffForIAM();
                RaisePropertyChanged(() => UserControlContent);
            }
        }

        /// <summary>
        /// Title of the ObviLio.
        /// </summary>
        public string ApplicationTitle
        {
            get
            {
                return applicationTitle;
            }
            set
            {
                applicationTitle = value;
                RaisePropertyChanged(() => ApplicationTitle);
            }
        }

        /// <summary>
        /// List of all of the MenuItems off the Application Menu.
        /// </summary>
        public ObservableCollectionExt<MenuItemViewModel> MenuItems
        {
            get
            {
                // Before the window has loaded, each read returns a new empty collection.
                // OnMenuChangedEvent later raises a change notification so that bindings read the
                // real menu items.
                if (menuManager == null)
                {
                    return new ObservableCollectionExt<MenuItemViewModel>();
                }

                return menuManager.MenuItems;
            }
        }

        /// <summary>
        /// Flag to Disable Menu Bar
        /// </summary>
        public bool IsMenuEnabled
        {
            get
            {
                return isMenuEnabled;
            }
            set
            {
                isMenuEnabled = value;
                RaisePropertyChanged(() => IsMenuEnabled);
            }
        }

        /// <summary>
        /// Flag to determine the Debug status.
        /// </summary>
        public bool DebugMode
        {
            get
            {
                return debugMode;
            }
            set
            {
                debugMode = value;
                RaisePropertyChanged(() => DebugMode);
            }
        }

        /// <summary>
        /// List of all of the Global Gestures used by the Application.
        /// </summary>
        public ObservableCollectionExt<IInputGestureViewModel> GlobalGestures
        {
            get
            {
                // Same pattern as MenuItems: an empty collection until the gesture manager exists,
                // then the manager's own live collection.
                if (gestureManager == null)
                {
                    return new ObservableCollectionExt<IInputGestureViewModel>();
                }

                return gestureManager.Gestures;
            }
        }

        public Visibility IsMenuVisible
        {
            get
            {
                return isMenuVisible;
            }
            set
            {
                // The setter has no equality check, so every assignment recomputes the host row,
                // row span and mode flags. The field is written before DoAccessibilityStuffForMenu
                // runs because that method reads isMenuVisible.
                isMenuVisible = value;
                DoAccessibilityStuffForMenu();
                RaisePropertyChanged(() => IsMenuVisible);
            }
        }

        /// <summary>
        /// Font Size to be used.
        /// </summary>
        public int FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                fontSize = value;
                RaisePropertyChanged(() => FontSize);
            }
        }
        #endregion Properites

        #region Commands
        /// <summary>
        /// Command for the WindowLoaded Event.
        /// </summary>
        public DelegateCommand WindowLoadedCommand { get; private set; }

        /// <summary>
        /// Command to close the Managed Windows.
        /// </summary>
        public ICommand CloseManagedWindowsCommand
        {
            get
            {
                return closeManagedWindowsCommand;
            }
            set
            {
                closeManagedWindowsCommand = value;
                RaisePropertyChanged(() => CloseManagedWindowsCommand);
            }
        }
        #endregion Commands

        #region Interaction Requests
        /// <summary>
        /// Request used by the Menu Item to raise the test dialog.
        /// </summary>
        public InteractionRequest<TestDialogViewModel> TestDialogInteractionRequest
        {
            get;
            private set;
        }

        /// <summary>
        /// Sign In Dialog Interaction Request.
        /// </summary>
        public InteractionRequest<UseCases.SignIn.ViewModels.SignInViewModel> SignInDialogIneractionRequest
        {
            get;
            private set;
        }
        #endregion Interaction Requests

        #region View Model Initialization
        /// <summary>
        /// Initializes the View Model.
        /// </summary>
        private void InitializeViewModel()
        {
            // Runs OnWindowLoadedCommandExecuted, which builds the menus and gestures. Its
            // CanExecute predicate always returns true.
            WindowLoadedCommand = new DelegateCommand(OnWindowLoadedCommandExecuted, CanExecuteWindowLoadedCommand);
            TestDialogInteractionRequest = new InteractionRequest<TestDialogViewModel>();
            SignInDialogIneractionRequest = new InteractionRequest<UseCases.SignIn.ViewModels.SignInViewModel>();
            // Each event from the unmanaged side is routed to one handler below. Handlers that
            // fill in fields of the args, such as Result, bStatus or response, are how replies
            // travel back to the raiser.
            QuickenInteropNS.CQMainManager.Instance().InstrumentationEvent += new EventHandler<InstrumentationEventArgs>(MainViewModel_InstrumentationChange);
            QuickenInteropNS.CQMainManager.Instance().InstrumentationUpload += new EventHandler<EventArgs>(MainViewModel_InstrumentationUpload);
            QuickenInteropNS.CQMainManager.Instance().FileUpdate += new EventHandler<FileEventArgs>(OnFileUpdate);
            QuickenInteropNS.CQMainManager.Instance().TitleChange += new EventHandler<TitleEventArgs>(OnUnmanagedApplicationTitleChanged);
            QuickenInteropNS.CQMainManager.Instance().SymbolLookUpRequest += new EventHandler<SymbolLookupResultArgs>(OnSymbolLookupRequest);

            QuickenInteropNS.CQMainManager.Instance().SymbolLookUpSelection += new EventHandler<SymbolLookupResultArgs>(OnSymbolLookupSelection);
            // Attached as a method group with plain EventArgs. The handler casts the args to
            // SignupEventArgs, so a raiser passing another type would cause an
            // InvalidCastException there.
            QuickenInteropNS.CQMainManager.Instance().StartRegistration += OnUserRegistrationRequest;

            QuickenInteropNS.CQMainManager.Instance().RequestAuthHeaders += new EventHandler<RequestAuthHeadersEventArgs>(OnUnmanagedRequestAuthHeaders);
            QuickenInteropNS.CQMainManager.Instance().GetUserInfo += new EventHandler<GetUserInfoEventArgs>(OnUnmanagedGetUserInfo);
            QuickenInteropNS.CQMainManager.Instance().ResetUserAuthToken += new EventHandler<EventArgs>(OnUnmanagedResetUserAuthToken);
            QuickenInteropNS.CQMainManager.Instance().RegistrationProcessIntro += new EventHandler<RegistrationIntroEventArgs>(OnUserRegistrationIntroRequest);
            QuickenInteropNS.CQMainManager.Instance().CloseManagedWindows += new EventHandler<EventArgs>(OnCloseManagedWindowsRequest);
            QuickenInteropNS.CQMainManager.Instance().EndUpdateSession += new EventHandler<EventArgs>(OnUnmanagedEndUpdateSessionRequest);
            QuickenInteropNS.CQMainManager.Instance().ValidateField += new EventHandler<ValidateFieldEventArgs>(OnUnmanagedValidateField);
            QuickenInteropNS.CQMainManager.Instance().SignOut += new EventHandler<EventArgs>(OnUnmanagedSignOut);
            QuickenInteropNS.CQMainManager.Instance().UpdateUserAttribute += new EventHandler<UserAttributeEventArgs>(OnUpdateUserAttribute);
            QuickenInteropNS.CQMainManager.Instance().GetUserAttribute += new EventHandler<UserAttributeEventArgs>(OnGetUserAttribute);
            QuickenInteropNS.CQMainManager.Instance().SignIn += new EventHandler<UpdateUserInfoEventArgs>(OnSignInEvent);
            QuickenInteropNS.CQMainManager.Instance().ValidateIntuitID += new EventHandler<UpdateUserInfoEventArgs>(OnValidateIntuitIdEvent);
            QuickenInteropNS.CQMainManager.Instance().AutoPatchFileDownloaderRequest += new EventHandler<AutoPatchFileDownloaderArgs>(OnAutoPatchFileDownloaderRequest);
            QuickenInteropNS.CQMainManager.Instance().ContactMessageRequest += new EventHandler<ContactsMessageArgs>(OnContactMessageRequest);
            QuickenInteropNS.CQMainManager.Instance().TurboTaxImportInitializeRequest += new EventHandler<TT_InitializeEventArgs>(OnTurboTaxImportInitializeRequest);
            QuickenInteropNS.CQMainManager.Instance().TurboTaxGetTaxPayerNamesRequest += new EventHandler<TT_GetTaxPayerNamesEventArgs>(OnTurboTaxGetTaxPayerNamesRequest);
            QuickenInteropNS.CQMainManager.Instance().TurboTaxImportDataRequest += new EventHandler<TT_DoImportEventArgs>(OnTurboTaxImportDataRequest);
            QuickenInteropNS.CQMainManager.Instance().SingleSignOnForTaxOptimizerRequest += new EventHandler<TaxOptimizerSSOEventArgs>(OnSingleSignOnForTaxOptimizerRequest);

            // Auth-state completions come back through this handler, which opens either the
            // sign-up content or the sign-in flow.
            authenticationService.GetAuthStateDone += new AuthenticationServices.AuthStateHandler(AuthorizationStateCheck);
            // The menu bar starts enabled. The registration wizard can toggle it later through
            // OnEnableDisableMenuEvent.
            IsMenuEnabled = true;
        }

        private void MainViewModel_InstrumentationUpload(object sender, EventArgs e)
        {
            // Asks the behavior tracker to upload its collected events when the unmanaged side
            // requests it.
            QWClientUploader.BehaviorTracker.UploadEvents();
        }

        private void MainViewModel_InstrumentationChange(object sender, InstrumentationEventArgs e)
        {
            // Forwards each instrumentation event's data and group, together with the sender, to
            // the behavior tracker.
            QWClientUploader.BehaviorTracker.TrackBehavior(sender, e.EventData, e.EventGroup);
        }

        private void OnFileUpdate(object sender, FileEventArgs e)
        {
            // Hands the updated file's path to a new parser instance, which refreshes its error
            // file from it.
            new QInformationSender.FIInfoXMLParser().UpdateCCErrorFile(e.Filepath);
        }
        #endregion View Model Initialization

        #region OAuth
        /// <summary>
        /// State of the OAuth request.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">event args</param>
        void AuthorizationStateCheck(object sender, Intuit.Dalvevik.Service.Authentication.AuthEventArgs e)
        {
            // Only the sign-up and sign-in target states are acted on. Any other state falls
            // through the switch and is ignored.
            switch (e.TargetAuthState)
            {
                case Intuit.Dalvevik.Service.Authentication.AuthEventArgs.AuthState.GetSignUp:
                    SignUpExecution(e);
                    break;
                case Intuit.Dalvevik.Service.Authentication.AuthEventArgs.AuthState.GetSignIn:
                    SignInExecution(e);
                    break;
            }
        }
        #endregion OAuth

        #region Menu Item Command Execution

        /// <summary>
        /// Execution method for showing the test dialog.
        /// </summary>
        private void OnShowTestDialogCommandExecuted(MenuItemViewModel menuItem)
        {
            // The completion callback is an empty method, so closing the test dialog has no
            // further effect.
            TestDialogInteractionRequest.Raise(new TestDialogViewModel(), OnTestDialogInteractionComplete);
        }

        private void OnTestDialogInteractionComplete(TestDialogViewModel testDialogViewModel)
        {
        }

        private void OnShowRegistrationDialogCommandExecuted(MenuItemViewModel menuItem)
        {
            // Debug-menu entry. This constructor overload takes no client event args, unlike the
            // sign-up and unmanaged registration paths.
            UserControlContent = new UseCases.Registration.ViewModels.RegistrationViewModel(qMenu.IsMobileEnabled(), OnRegistrationDialogInteractionComplete);
        }

        private void SignUpExecution(EventArgs e)
        {
            // Here e is the AuthEventArgs from AuthorizationStateCheck. It is handed to the
            // registration view model and comes back as ClientArgs on completion.
            UserControlContent = new UseCases.Registration.ViewModels.RegistrationViewModel(qMenu.IsMobileEnabled(), e, OnRegistrationDialogInteractionComplete);
        }

        private void SignInExecution(EventArgs e)
        {
            // The cast throws if e is not an AuthEventArgs. Both callers, AuthorizationStateCheck
            // and OnUnmanagedRequestAuthHeaders, pass that type.
            Intuit.Dalvevik.Service.Authentication.AuthEventArgs authEventArgs = (Intuit.Dalvevik.Service.Authentication.AuthEventArgs)e;
            bool attemptPasswordRecovery = false;

            // If a password vault exists, a silent login is tried first, honoring the caller's
            // OpenVault and bMaintainSession choices. Success hands the original args to
            // AfterSignIn and skips the dialog altogether.
            IAuth PassswordVault = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            if (PassswordVault.IsPasswordVaultExist())
            {
                SignUpReturnCode? serviceCode;
                if (AttemptLogin(PassswordVault, authEventArgs.OpenVault, out serviceCode, authEventArgs.bMaintainSession))
                {
                    IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").AfterSignIn(e);
                    return;
                }

                // A crypto entitlement denial is the only outcome that sets the recovery flag.
                // Every other failure, including a null code from an early AttemptLogin exit,
                // opens the dialog without it.
                if (serviceCode == SignUpReturnCode.ENTITLEMENT_DENIED_CRYPTO)
                {
                    attemptPasswordRecovery = true;
                }
            }

            // Reached when no vault exists or the silent login failed. The dialog is prefilled
            // with the vault's user name, and OnServiceSignInComplete calls AfterSignIn only if
            // the user confirms with OK.
            SignInDialogIneractionRequest.Raise(new UseCases.SignIn.ViewModels.SignInViewModel(attemptPasswordRecovery, PassswordVault.GetAuthUserName(), false, e), OnServiceSignInComplete);
        }

        private void OnRegistrationDialogInteractionComplete(RegistrationViewModel regDialogViewModel)
        {
            // Null for a null ClientArgs or one of another type (the sign-up state request passes
            // AuthEventArgs), which skips the response.
            SignupEventArgs signUpEventArgs = regDialogViewModel.ClientArgs as SignupEventArgs;

            if (signUpEventArgs != null)
            {
                // For asynchronous sign-ups the managed window is dimmed through the app manager
                // with true before the response is sent. This pairs with the calls made in
                // OnUserRegistrationRequest.
                if (signUpEventArgs.Async)
                {
                    QuickenInteropNS.CQWAppManager.Instance().DimWindow(ManagedHandle, true);
                }
                
                CSignupResponseObj response = new CSignupResponseObj();

                // OK maps to not cancelled, and Cancel or Ignore map to cancelled. Any other
                // DialogResult leaves _bCancelled as the newly constructed response object holds
                // it.
                if (regDialogViewModel.DialogResult == DialogResult.OK)
                {
                    response._bCancelled = false;
                }
                else if (regDialogViewModel.DialogResult == DialogResult.Cancel || regDialogViewModel.DialogResult == DialogResult.Ignore)
                {
                    response._bCancelled = true;
                }

                IAuth vault = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

                // The status reflects the vault's sign-up state at this moment, not the dialog
                // result. A cancelled dialog can therefore still report a signed-up user.
                response._bStatus = vault.IsUserSignedup();
                // Hands back the caller's own struct unchanged with the response.
                response._userObject = signUpEventArgs.CallerStruct;

                vault.SendSignUpResponse(response);
            }

            // Cleared on every path. Through the setter this hides the control, rebuilds the full
            // menu once the menu manager exists, and restores the accessibility state.
            UserControlContent = null;
        }



        /// <summary>
        /// Execution method for running sign out.
        /// </summary>
        private void OnSignOutCommandExecuted(MenuItemViewModel menuItem)
        {
            // Like every sign-out path here, OAuth version 2 is set on the service immediately
            // before the call.
            authenticationService.OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            authenticationService.SignOutUser();
        }

        /// <summary>
        /// Execution method for deactivating Garmevo.
        /// </summary>
        private void OnDeactivateCommandExecuted(MenuItemViewModel menuItem)
        {
            authenticationService.OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            // Debug-menu action. It sets OAuth version 2 and then asks the injected service to
            // deactivate.
            authenticationService.DeactivateQuicken();
        }

        private void OnEnableMainWindowCommandExecuted(MenuItemViewModel menuItem)
        {
            // Re-enables the managed window through the native helper, using the raw handle field.
            NativeMethodsHelper.EnableWindow(managedHandle, true);
        }

        /// <summary>
        /// Execution method for closing the managed windows.
        /// </summary>
        private void OnCloseWindowCommandExecuted(MenuItemViewModel menuItem)
        {
            // Runs the view-supplied close command with a null parameter. Unlike
            // CloseManagedChildren, this path does not check the command for null.
            CloseManagedWindowsCommand.Execute(null);
        }
        
        private void OnShowSignInDialogExecuted(MenuItemViewModel menuItem)
        {
            // Debug-menu variant of sign-in. It always allows the vault to be opened, never keeps
            // a session, and does not call AfterSignIn on success. Whenever the silent login
            // fails, the same dialog is raised with null client args and a completion callback
            // that does nothing. The recovery flag is true only when the code is a crypto
            // entitlement denial.
            bool attemptPasswordRecovery = false;

            IAuth auth = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            if (auth.IsPasswordVaultExist())
            {
                SignUpReturnCode? ResponseCode;

                if (AttemptLogin(auth, true, out ResponseCode))
                {
                    return;
                }

                if (ResponseCode == SignUpReturnCode.ENTITLEMENT_DENIED_CRYPTO)
                {
                    attemptPasswordRecovery = true;
                }
                else if (ResponseCode == SignUpReturnCode.SERVICE_NOT_BOUND)
                {
                    SignInDialogIneractionRequest.Raise(new UseCases.SignIn.ViewModels.SignInViewModel(attemptPasswordRecovery, auth.GetAuthUserName(), false, null), OnSignInExecuted);

                    return;
                }
                else if (ResponseCode == SignUpReturnCode.NOT_ENTITLED_TO_APPLICATION)
                {
                    SignInDialogIneractionRequest.Raise(new UseCases.SignIn.ViewModels.SignInViewModel(attemptPasswordRecovery, auth.GetAuthUserName(), false, null), OnSignInExecuted);

                    return;
                }


                // Both branches raise an identical dialog, so the outcome does not depend on
                // whether the vault holds an auth password.
                if (auth.IsVaultContainsAuthPassword())
                {
                    SignInDialogIneractionRequest.Raise(new UseCases.SignIn.ViewModels.SignInViewModel(attemptPasswordRecovery, auth.GetAuthUserName(), false, null), OnSignInExecuted);
                }
                else
                {
                    SignInDialogIneractionRequest.Raise(new UseCases.SignIn.ViewModels.SignInViewModel(attemptPasswordRecovery, auth.GetAuthUserName(), false, null), OnSignInExecuted);
                }
            }
            else
            {
                SignInDialogIneractionRequest.Raise(new UseCases.SignIn.ViewModels.SignInViewModel(attemptPasswordRecovery, auth.GetAuthUserName(), false, null), OnSignInExecuted);
            }
        }

        private void OnRunTestsCommandExecuted(MenuItemViewModel menuItem)
        {
            // The menu item handles its own Uid. For the "Run Unit Tests" entry that is the Uid
            // assigned in GenerateAdditionalMenus.
            menuItem.HandleMenuUid();
        }

        /// <summary>
        /// Every early exit returns false and leaves responseCode null: no stored auth password, a
        /// closed vault when openVault is false, a failed vault password fetch or open, or a failed
        /// auth password read. For example, with the vault closed, openVault true and both vault
        /// calls succeeding, the method goes on to read the auth password. If that read fails, it
        /// still returns false with a null code. Only a completed SignInUser call sets
        /// responseCode.
        /// </summary>
        private bool AttemptLogin(IAuth vault, bool openVault, out SignUpReturnCode? responseCode, bool bMaintainSession = false)
        {
            responseCode = null;

            if (!vault.IsVaultContainsAuthPassword())
            {
                return false;
            }

            if (!vault.IsPasswordVaultOpen())
            {
                if (openVault)
                {
                    bool openVaultSuccess = false;
                    string vaultPassword;
                    // The second call runs only if the vault password was retrieved, because &&
                    // short-circuits. A failure of either step makes the method return false.
                    if (vault.GetVaultPassword(out vaultPassword) && vault.OpenPasswordVault(vaultPassword))
                    {
                        openVaultSuccess = true;
                    }

                    if (!openVaultSuccess)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // OAuth version 2 is set on the IoC-resolved service before SignInUser is called on
            // it.
            IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;

            string authPassword = null;
            if (!vault.GetAuthPassword(ref authPassword))
            {
                return false;
            }

            SignUpResponse response = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").SignInUser(vault.GetAuthUserName(), IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").ConvertStringToSecureString(authPassword));
            responseCode = response.ResponseCodeEnum;

            // Only this one return code counts as success here. OnSignInEvent, by contrast, also
            // accepts plain SUCCESS.
            bool success = (response.ResponseCodeEnum == SignUpReturnCode.TAX_TO_INTUIT_ID_SUCCESS);
            // When a session is kept, the password is stored on the service as a SecureString
            // whether or not the sign-in succeeded.
            if (bMaintainSession)
            {
                IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").CurrentPassword = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").ConvertStringToSecureString(authPassword);
            }

            return success;
        }

        private void OnServiceSignInComplete(UseCases.SignIn.ViewModels.SignInViewModel signInViewModel)
        {
            // AfterSignIn receives the args that were given to the dialog, which are the original
            // AuthEventArgs in the SignInExecution path. Any other result does nothing further.
            if (signInViewModel.DialogResult == DialogResult.OK)
            {
                IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").AfterSignIn(signInViewModel.ClientArgs);
            }
        }

        private void OnSignInExecuted(UseCases.SignIn.ViewModels.SignInViewModel signInViewModel)
        {
        }

        /// <summary>
        /// These CanExecute predicates always return true, so the debug-menu items they guard are
        /// never disabled.
        /// </summary>
        private bool CanExecuteShowTestDialogCommand(MenuItemViewModel menuItem)
        {
            return true;
        }

        private bool CanSignInDialogExecute(MenuItemViewModel menuItem)
        {
            return true;
        }

        private bool CanExecuteShowRegistrationDialogCommand(MenuItemViewModel menuItem)
        {
            return true;
        }

        #endregion Menu Item Command Execution

        #region Unmanaged Interaction

        /// <summary>
        /// Event handling method for when the Application Title changes.
        /// </summary>
        private void OnUnmanagedApplicationTitleChanged(object sender, TitleEventArgs e)
        {
            // The window title follows the unmanaged side's title changes.
            ApplicationTitle = e.Title;
        }

        private void OnAutoPatchFileDownloaderRequest(object sender, AutoPatchFileDownloaderArgs eventArgs)
        {
            // The download request is passed through unchanged to the downloader, which reads its
            // parameters from the args.
            UseCases.AutoPatchFileDownloader.AutoPatchFileDownloader.DownloadFile(eventArgs);
        }

        private void OnContactMessageRequest(object sender, ContactsMessageArgs eventArgs)
        {
            // The support message from the runtime configuration is written back into the args for
            // the raiser to read.
            eventArgs.ContactMessage = UseCases.AutoPatchFileDownloader.RuntimeConfigHelper.GetRuntimeConfigData().SupportMessage;
        }

        private void OnTurboTaxImportInitializeRequest(object sender, TT_InitializeEventArgs turboTaxArgs)
        {
            // Built from the file name and export data file sent by the unmanaged side. The
            // integer result of Initialize is returned to the caller cast to UInt32.
            turboTaxImportManager = new TurboTaxImport.TurboTaxImportManager(turboTaxArgs.FileName, turboTaxArgs.FileTTaxExpDat);

            if (turboTaxImportManager != null)
            {
                turboTaxArgs.Result = (UInt32)turboTaxImportManager.Initialize();
            }
        }

        private void OnTurboTaxGetTaxPayerNamesRequest(object sender, TT_GetTaxPayerNamesEventArgs turboTaxArgs)
        {
            // Uses the manager stored by the last initialize request, so that request must come
            // first. Result is set to 0 only when names were returned; with an empty list the args
            // are left untouched.
            List<TurboTaxImport.TurboTaxImportedData> retData = turboTaxImportManager.GetTaxPayersName();

            if (retData.Count > 0)
            {
                turboTaxArgs.Result = 0;

                foreach (var data in retData)
                {
                    
                    // Entries with field ID "151" are matched by owner. A later matching entry
                    // overwrites an earlier one, and TaxYear takes the year of whichever entry
                    // matched last.
                    if (data.FieldID == "151" && data.Owner == TurboTaxImport.Owner.Taxpayer)
                    {                       
                        turboTaxArgs.TaxPayerName = data.Value;
                        turboTaxArgs.TaxYear = Convert.ToUInt16(data.Year);
                        // The buffer size is the length plus one. For example, a seven-character
                        // name gives 8. Convert.ToUInt16 throws an OverflowException for values
                        // above 65535.
                        turboTaxArgs.TaxPayerBufferSize = Convert.ToUInt16(data.Value.Length + 1);
                    }
                    else if (data.FieldID == "151" && data.Owner == TurboTaxImport.Owner.Spouse)
                    {                       
                        turboTaxArgs.SpouseName = data.Value;
                        turboTaxArgs.TaxYear = Convert.ToUInt16(data.Year);
                        turboTaxArgs.SpouseBufferSize = Convert.ToUInt16(data.Value.Length + 1);
                    }
                }
                
            }
        }

        private void OnTurboTaxImportDataRequest(object sender, TT_DoImportEventArgs turboTaxArgs)
        {
            // Only a non-empty import is handed to the unmanaged writer, whose return value
            // becomes Result. An empty list leaves Result unset.
            List<TurboTaxImport.TurboTaxImportedData> retData = turboTaxImportManager.ImportData();

            if (retData.Count > 0)
            {
                turboTaxArgs.DataList = retData;
                turboTaxArgs.Result = QuickenInteropNS.CQWAppManager.Instance().TT_ConvertAndWriteValueToDB(turboTaxArgs);
            }
        }

        private void OnSingleSignOnForTaxOptimizerRequest(object sender, TaxOptimizerSSOEventArgs eventArgs)
        {
            // The endpoint produced by the service's single sign-on call is written back for the
            // raiser.
            eventArgs.TaxOptimizerEndPoint = authenticationService.SingleSignOnForTaxOptimizer();
        }

        /// <summary>
        /// The modal loop flag is raised before the dialog and lowered after it closes.
        /// EnsureHandle creates the dialog's window handle before it is shown, so the handle can be
        /// registered as the managed child first. ShowDialog blocks, so the selection is read only
        /// after the user closes the window.
        /// </summary>
        private void OnSymbolLookupRequest(object sender, SymbolLookupResultArgs symbolRequestArgs)
        {
            QuickenInteropNS.CQWAppManager.Instance().SetModalLoop(true);
            UseCases.SymbolLookup.SymbolLookup wnd = new UseCases.SymbolLookup.SymbolLookup(symbolRequestArgs.SecurityName,false);
            wnd.Owner = System.Windows.Application.Current.MainWindow;
          
            QuickenInteropNS.CQWAppManager.Instance().SetManagedChildWindow(new WindowInteropHelper(wnd).EnsureHandle());
            wnd.ShowDialog();
            QuickenInteropNS.CQWAppManager.Instance().SetModalLoop(false);
            symbolRequestArgs.Result = wnd.GetUserSelection();         
        }

        /// <summary>
        /// Same sequence as OnSymbolLookupRequest. The only difference is that the lookup window is
        /// constructed with true instead of false.
        /// </summary>
        private void OnSymbolLookupSelection(object sender, SymbolLookupResultArgs symbolSelectionArgs)
        {
            QuickenInteropNS.CQWAppManager.Instance().SetModalLoop(true);
            UseCases.SymbolLookup.SymbolLookup wnd = new UseCases.SymbolLookup.SymbolLookup(symbolSelectionArgs.SecurityName,true);
            wnd.Owner = System.Windows.Application.Current.MainWindow;
         
            QuickenInteropNS.CQWAppManager.Instance().SetManagedChildWindow(new WindowInteropHelper(wnd).EnsureHandle());
            wnd.ShowDialog();
            QuickenInteropNS.CQWAppManager.Instance().SetModalLoop(false);
            symbolSelectionArgs.Result = wnd.GetUserSelection();
        }

        private void OnUnmanagedRequestAuthHeaders(object sender, RequestAuthHeadersEventArgs e)
        {
            // When the UI must always be shown, five request fields are copied into a new
            // AuthEventArgs and the full sign-in flow runs: a silent vault login, then the dialog.
            if (e.ShowUIAlways)
            {
                Intuit.Dalvevik.Service.Authentication.AuthEventArgs authEventArgs = new Intuit.Dalvevik.Service.Authentication.AuthEventArgs();

                authEventArgs.bMaintainSession = e.bMaintainSession;
                authEventArgs.OpenVault = e.OpenVault;
                authEventArgs.IsRequestForManaged = e.IsRequestForManaged;
                authEventArgs.StorePasswordInVault = e.StorePasswordInVault;
                authEventArgs.CallerStruct = e.CallerStruct;

                SignInExecution(authEventArgs);
            }
            else
            {
                // Otherwise the request args go straight to the service after OAuth version 2 is
                // set.
                IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
                IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").RequestAuthHeaders(e);
            }
        }

        /// <summary>
        /// Identical to the debug-menu sign-out: set OAuth version 2, then sign out through the
        /// injected service.
        /// </summary>
        private void OnUnmanagedSignOut(object sender, EventArgs e)
        {
            authenticationService.OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            authenticationService.SignOutUser();
        }

        private void OnUnmanagedValidateField(object sender, ValidateFieldEventArgs e)
        {
            string validationErrorMsg = null;
            // bStatus is set to true for every field type, and bValid carries the actual outcome.
            // An unrecognized field type produces no message and is therefore reported as valid.
            e.bStatus = true;

            switch (e.FieldToCheck)
            {
                case eValidateField.ADDRESS:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.AddressValidator(e.StrToCheck);
                    // Most cases echo the input unchanged into ValidatedString, whether or not it
                    // passed.
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.CITY:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.CityValidator(e.StrToCheck);
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.EMAIL_ADDRESS:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.EmailAddressValidator(e.StrToCheck);
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.FIRST_NAME:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.FNameValidator(e.StrToCheck);
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.LAST_NAME:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.LNameValidator(e.StrToCheck);
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.PASSWORD:
                    // A null or empty password gets a fixed message. Any other value is converted
                    // to a SecureString before it is validated.
                    if (!String.IsNullOrEmpty(e.StrToCheck))
                    {
                        validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.PasswordValidator(authenticationService.ConvertStringToSecureString(e.StrToCheck));
                    }
                    else
                    {
                        validationErrorMsg = "Password cannot be empty.";
                    }

                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.SECURITY_ANSWER:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.SecurityAnswerValidator(e.StrToCheck);
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.STATE_PROVINCE:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.StateValidator(e.StrToCheck);
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.ZIP_POSTALCODE:
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.ZipValidator(e.StrToCheck);
                    e.ValidatedString = e.StrToCheck;
                    break;
                case eValidateField.PHONE_NUMBER:
                    {
                        // The phone validator takes the number by ref and may rewrite it.
                        // ValidatedString receives the rewritten value, and only when validation
                        // passed.
                        string strNumber = e.StrToCheck;
                        validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.PhoneNumberValidator(ref strNumber);
                        if (string.IsNullOrEmpty(validationErrorMsg))
                            e.ValidatedString = strNumber;
                        break;
                    }
                case eValidateField.INTUIT_ID:
                    // ValidatedString is not set for user names.
                    validationErrorMsg = UseCases.Registration.Helper.ValidationHelper.UserNameValidator(e.StrToCheck);
                    break;
                default:
                    break;
            }

            // A null or empty message means valid. Otherwise the message is returned in ErrorMsg.
            if (String.IsNullOrEmpty(validationErrorMsg))
            {
                e.bValid = true;
            }
            else
            {
                e.bValid = false;
                e.ErrorMsg = validationErrorMsg;
            }
        }

        private void OnUnmanagedEndUpdateSessionRequest(object sender, EventArgs eventArgs)
        {
            // Ends the update session on the IoC-resolved service. Unlike other service calls
            // here, it does not set the OAuth version first.
            IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").EndUpdateSession();
        }

        private void OnUnmanagedResetUserAuthToken(object sender, EventArgs eventArgs)
        {
            // A token reset is handled exactly like a sign-out.
            authenticationService.OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            authenticationService.SignOutUser();
        }

        private void OnUpdateUserAttribute(object sender, UserAttributeEventArgs eventArgs)
        {
            // The attribute payload is cast to UserAttribute, which throws if the args carry
            // another type. The service response is always returned, and Status is true only for
            // SUCCESS.
            UserAttribute requestToken = (UserAttribute)eventArgs.UserAttributeData;
            IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            SignUpResponse response = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").UpdateAttribute(requestToken, eventArgs.EncryptData);

            eventArgs.response = response;

            eventArgs.Status = (response.ResponseCodeEnum == SignUpReturnCode.SUCCESS);
        }

        private void OnGetUserAttribute(object sender, UserAttributeEventArgs eventArgs)
        {
            string qdataId = null;
            UserAttribute requestToken;

            // A null or empty attribute name is passed to the service as a null ID.
            if (!string.IsNullOrEmpty(eventArgs.AttributeName))
            {
                qdataId = eventArgs.AttributeName;
            }

            IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            SignUpResponse response = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").GetAttribute(out requestToken, eventArgs.EncryptData, qdataId, eventArgs.QDBNotOpen, eventArgs.UserId);

            eventArgs.response = response;

            // UserAttributeData is replaced with the fetched attribute only on SUCCESS. On failure
            // the args keep their original data.
            if (response.ResponseCodeEnum == SignUpReturnCode.SUCCESS)
            {
                eventArgs.Status = true;
                eventArgs.UserAttributeData = requestToken;
            }
            else
            {
                eventArgs.Status = false;
            }
        }

        private void OnSignInEvent(object sender, UpdateUserInfoEventArgs eventArgs)
        {
            IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            SignUpResponse response = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").SignInUser(eventArgs.CurrentUsername, IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").ConvertStringToSecureString(eventArgs.CurrentPassword));

            eventArgs.response = response;

            // Either of the two success codes counts as signed in. The full response is returned
            // in both cases.
            if ((response.ResponseCodeEnum == SignUpReturnCode.SUCCESS) || (response.ResponseCodeEnum == SignUpReturnCode.TAX_TO_INTUIT_ID_SUCCESS))
            {
                eventArgs.bStatus = true;
            }
            else
            {
                eventArgs.bStatus = false;
            }
        }

        private void OnValidateIntuitIdEvent(object sender, UpdateUserInfoEventArgs eventArgs)
        {
            IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            // bStatus is true only when the service reports the user name as available. Any other
            // return code gives false.
            eventArgs.bStatus = (IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").CheckUsernameAvailability(eventArgs.CurrentUsername) == SignUpReturnCode.CHECK_INTUIT_USER_AVAIL_IS_AVAILABLE);
        }

        private void OnUnmanagedGetUserInfo(object sender, GetUserInfoEventArgs eventArgs)
        {
            IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = Intuit.Dalvevik.Services.Authentication.AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            SignUpRequest requestToken;
            SignUpResponse response = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").GetUserInfoExternal(out requestToken, eventArgs.bMaintainSession);
            eventArgs.response = response;

            bool bIsLockOut = false;
            UseCases.Registration.ViewModels.RegistrationViewModel.IUSERROR userError = default(UseCases.Registration.ViewModels.RegistrationViewModel.IUSERROR);
            string errMsg = null;
            // The lockout flag and error kind are discarded. Only the error message is used, and
            // it overwrites ResponseMessage whether or not the call succeeded.
            UseCases.Registration.ViewModels.RegistrationViewModel.GetErrorDetails(response, out bIsLockOut, out userError, out errMsg);
            eventArgs.response.ResponseMessage = errMsg;

            // User info is handed back only on SUCCESS.
            if (response.ResponseCodeEnum == SignUpReturnCode.SUCCESS)
            {
                eventArgs.bStatus = true;
                eventArgs.UserInfoData = requestToken;
            }
            else
            {
                eventArgs.bStatus = false;
            }
        }

        private void OnUserRegistrationIntroRequest(object sender, RegistrationIntroEventArgs e)
        {
            // A new SignupEventArgs carrying only the requested flow type. Because it is a
            // SignupEventArgs, the completion handler sends a sign-up response for it.
            SignupEventArgs eventArgs = new SignupEventArgs();
            eventArgs.RegType = e.RegFlowEnum;
            UserControlContent = new UseCases.Registration.ViewModels.RegistrationViewModel(qMenu.IsMobileEnabled(), eventArgs, OnRegistrationDialogInteractionComplete);           
        }

        private void OnCloseManagedWindowsRequest(object sender, EventArgs e)
        {
            // The close command is executed without a null check. The content is then cleared only
            // if something is shown, which avoids running the setter's menu rebuild and
            // accessibility changes for nothing.
            CloseManagedWindowsCommand.Execute(null);
            if (UserControlContent != null)
            {
                UserControlContent = null;
            }
        }

        private void OnUserRegistrationRequest(object sender, EventArgs e)
        {
            // The window is dimmed through the app manager with false, the content is shown, and
            // the call is then repeated with true. In the async case the final call with true runs
            // before the queued action.
            QuickenInteropNS.CQWAppManager.Instance().DimWindow(ManagedHandle, false);

            SignupEventArgs eventArgs = (SignupEventArgs)e;

            if (eventArgs.Async)
            {
                // BeginInvoke queues the work on the current thread's dispatcher. The queued
                // action calls DimWindow with false again and shows the registration content after
                // this handler has returned. Completion later calls DimWindow with true, because
                // the args are Async.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action( ()=> {
                    QuickenInteropNS.CQWAppManager.Instance().DimWindow(ManagedHandle, false);
                    UserControlContent = new UseCases.Registration.ViewModels.RegistrationViewModel(qMenu.IsMobileEnabled(), e, OnRegistrationDialogInteractionComplete);
                }));                
            }
            else
            {
                UserControlContent = new UseCases.Registration.ViewModels.RegistrationViewModel(qMenu.IsMobileEnabled(), e, OnRegistrationDialogInteractionComplete);
            }

            QuickenInteropNS.CQWAppManager.Instance().DimWindow(ManagedHandle, true);
        }

        #endregion Unmanaged Interaction

        #region Command Handling

        /// <summary>
        /// Hides the menu when accessibility is enabled.
        /// </summary>
        private void AccessibilityEnabled()
        {
            // Collapsing the menu goes through the IsMenuVisible setter, which moves the host to
            // row 0 with span 3 and turns the host modes on.
            IsMenuVisible = Visibility.Collapsed;
        }

        /// <summary>
        /// Executed when the Window.Loaded Event happens.
        /// </summary>
        private void OnWindowLoadedCommandExecuted()
        {
            // Order matters: the menu manager needs qMenu, and the initial gestures are collected
            // from the menu items before the extra gesture callbacks run and BuildGestures is
            // called.
            qMenu = new QMenu();
            menuManager = new ApplicationMenuManager(qMenu);
            menuManager.AccessibilityEnabledHandler += AccessibilityEnabled;
            menuManager.CanShowStandardAndClassicMenu = true;
            menuManager.AddAdditionalMenuGenerationCallback(GenerateAdditionalMenus);
            menuManager.MenuChanged += new EventHandler(OnMenuChangedEvent);

            gestureManager = new GlobalGestureManager(qMenu);
            gestureManager.GesturesChanged += new EventHandler(OnGesturesChangedEvent);

            // Initial gestures are taken from every submenu item that has one, across all
            // top-level items.
            var gestures = menuManager.MenuItems.SelectMany(x => menuManager.GetAllSubMenuItemsWithGestures(x));
            gestureManager.Gestures.AddRange(gestures);
            gestureManager.AddAdditionalGestureGenerationCallback(AddClearLightboxGesture);
            gestureManager.AddAdditionalGestureGenerationCallback(AddDebugGestures);
            gestureManager.BuildGestures();

            // Static event, raised by the registration wizard to enable or disable the menu bar.
            RegistrationWizardBase.EnableDisableMenuEvent += OnEnableDisableMenuEvent;

            // The initial layout follows the host's accessibility mode at load time: row 0 and
            // span 3 when it is on, row 2 and span 1 when it is off.
            GarmevoHostGridRow = QuickenHostControl.InAccessibilityMode ? 0 : 2;
            GarmevoHostGridRowSpan = QuickenHostControl.InAccessibilityMode ? 3 : 1;
        }

        /// <summary>
        /// Generates the additional debug menu.
        /// </summary>
        private void GenerateAdditionalMenus()
        {
            // The debug menu is added only when the setting is on or a debugger is attached. It is
            // appended after the manager's own items whenever the manager calls this back.
            if (AppSettingsHelper.SHOW_DEBUG_MENU || Debugger.IsAttached)
            {
                MenuItemViewModel debugMenu = new MenuItemViewModel()
                {
                    MenuItemText = "Debug"
                };

                debugMenu.Children.AddRange(new[]
                        {
                            new MenuItemViewModel(OnRemoveHostOffsetMenuItemExecuted, CanExecuteRemoveHostOffsetMenuItem)
                            {
                                MenuItemText = "Show Native Menus & Toolbar"
                            },
                            new MenuItemViewModel(OnShowTestDialogCommandExecuted, CanExecuteShowTestDialogCommand)
                            {
                                MenuItemText = "Show Test Dialog"
                            },
                            new MenuItemViewModel(OnShowRegistrationDialogCommandExecuted, CanExecuteShowRegistrationDialogCommand)
                            {
                                MenuItemText = "Registration Test"
                            },
                            new MenuItemViewModel(OnDimWindowCommandExecuted, CanExcecuteDimWindowCommand)
                            {
                                MenuItemText = "Dim Window Test"
                            },
                            new MenuItemViewModel(OnShowSignInDialogExecuted, CanSignInDialogExecute)
                            {
                                MenuItemText = "SignIn Dialog Test"
                            },
                            new MenuItemViewModel(OnSignOutCommandExecuted, CanExcecuteSignOutCommand)
                            {
                                MenuItemText = "SignOut - Invalidate Refresh and Access Tokens"
                            },
                            new MenuItemViewModel(OnDeactivateCommandExecuted, CanExcecuteDeactivateCommand)
                            {
                                MenuItemText = "Deactivate Garmevo - Delete All IAM tokens & data"
                            },
                            new MenuItemViewModel(OnEnableMainWindowCommandExecuted, x => true )
                            {
                                MenuItemText = "Enable Main Window"
                                  
                            },                            
                            new MenuItemViewModel(OnCloseWindowCommandExecuted, x => true)
                            {
                                MenuItemText = "Close Managed Windows"
                            },
                            new MenuItemViewModel(OnRunTestsCommandExecuted, x => true)
                            {
                                Uid = 15600,
                                MenuItemText = "Run Unit Tests"
                            }
                        });
                // Added to the manager's live collection, so the view sees it through MenuItems.
                menuManager.MenuItems.Add(debugMenu);
            }
        }

        /// <summary>
        /// Triggered when user clicks on check buton in menu - debug
        /// </summary>
        /// <param name="menuItemViewModel"></param>
        private void OnRemoveHostOffsetMenuItemExecuted(MenuItemViewModel menuItemViewModel)
        {
            // Toggles the debug flag and mirrors it in the item's check mark.
            DebugMode = !DebugMode;
            menuItemViewModel.IsChecked = DebugMode;
        }

        private bool CanExecuteRemoveHostOffsetMenuItem(MenuItemViewModel menuItemViewModel)
        {
            return true;
        }

        /// <summary>
        /// Event handling method for when the Menu Changed.
        /// </summary>
        private void OnMenuChangedEvent(object sender, EventArgs e)
        {
            // The menu may have been rebuilt, so the binding is refreshed and gestures from any
            // new items are merged in.
            RaisePropertyChanged(() => MenuItems);

            // The filter skips gestures already in the collection, so a rebuild does not add
            // duplicates of existing gesture objects.
            var gestures = menuManager.MenuItems.SelectMany(x => menuManager.GetAllSubMenuItemsWithGestures(x)).Where(x => !gestureManager.Gestures.Contains(x));
            gestureManager.Gestures.AddRange(gestures);
            // The font setting is read from the ini file again on every menu change.
            SetMenuFontSize();

            RaisePropertyChanged(() => GlobalGestures);
        }

        /// <summary>
        /// Event handling method for when the Menu is enabled or disabled.
        /// </summary>
        private void OnEnableDisableMenuEvent(object sender, UseCases.Registration.Events.MenuEventArgs menuEventArgs)
        {
            // Null args are ignored. Otherwise the menu bar's enabled state follows the wizard's
            // flag.
            if (menuEventArgs == null)
            {
                return;
            }

            IsMenuEnabled = menuEventArgs.EnableMenuItems;
        }

        /// <summary>
        /// Event handling method for when the Gestures Changed.
        /// </summary>
        private void OnGesturesChangedEvent(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => GlobalGestures);
        }

        /// <summary>
        /// Determines if the WindowLoadedCommand can be executed.
        /// </summary>
        private static bool CanExecuteWindowLoadedCommand()
        {
            return true;
        }

        private void OnDimWindowCommandExecuted(MenuItemViewModel item)
        {
            // Unlike the other dimming calls, this one targets the unmanaged host handle.
            QuickenInteropNS.CQWAppManager.Instance().DimWindow(unmanagedHostHandle, false);
        }

        private bool CanExcecuteDimWindowCommand(MenuItemViewModel item)
        {
            return true;
        }

        private bool CanExcecuteSignOutCommand(MenuItemViewModel item)
        {
            return true;
        }

        private bool CanExcecuteDeactivateCommand(MenuItemViewModel item)
        {
            return true;
        }

        /// <summary>
        /// Example with a control shown while the host is in accessibility mode: IsMenuVisible
        /// becomes Visible, so DoAccessibilityStuffForMenu records the saved flag, turns the host
        /// mode off and places the host at row 2 with span 1. IAM accessibility mode is then
        /// switched on. When the control is removed with the flag saved, IsMenuVisible becomes
        /// Collapsed, the host mode comes back on at row 0 with span 3, and IAM mode is switched
        /// off.
        /// </summary>
        private void DoAccessibilityStuffForIAM()
        {
            if (ShowUserControl && QuickenHostControl.InAccessibilityMode)
            {
                IsMenuVisible = Visibility.Visible;
                QuickenHostControl.InIAMAccessibilityMode = true;
            }
            else if (!ShowUserControl && wasGarmevoInAccessibilityMode)
            {
                IsMenuVisible = Visibility.Collapsed;
                QuickenHostControl.InIAMAccessibilityMode = false;
            }
        }

        private void DoAccessibilityStuffForMenu()
        {
            // While a user control is shown, the host's accessibility mode is turned off and
            // remembered in wasGarmevoInAccessibilityMode, so it can be restored once the control
            // is removed.
            if (ShowUserControl && QuickenHostControl.InAccessibilityMode)
            {
                wasGarmevoInAccessibilityMode = true;
                QuickenHostControl.InAccessibilityMode = false;
                QuickenHostControl.InDebugMode = false;
            }
            else if (!ShowUserControl && wasGarmevoInAccessibilityMode)
            {
                wasGarmevoInAccessibilityMode = false;
                QuickenHostControl.InAccessibilityMode = true;
                QuickenHostControl.InDebugMode = true;
            }


            // This second block sets the host's modes from menu visibility alone, after the block
            // above. Collapsed turns both modes on and gives the host rows 0 to 2. Visible turns
            // both off and leaves the host in row 2.
            if (isMenuVisible == Visibility.Collapsed)
            {
                GarmevoHostGridRow = 0;
                GarmevoHostGridRowSpan = 3;
                QuickenHostControl.InAccessibilityMode = true;
                QuickenHostControl.InDebugMode = true;
            }
            else
            {
                GarmevoHostGridRow = 2;
                GarmevoHostGridRowSpan = 1;
                QuickenHostControl.InAccessibilityMode = false;
                QuickenHostControl.InDebugMode = false;
            }
        }

        /// <summary>
        /// Set from outside. Each value is also copied into a static member that the input gesture
        /// view models read.
        /// </summary>
        public IntPtr UnmanagedHostHandle
        {
            get
            {
                return unmanagedHostHandle;
            }
            set
            {
                unmanagedHostHandle = value;
                RaisePropertyChanged(() => UnmanagedHostHandle);

                InputGestureViewModelBase.UnmanagedFrameHandle = value;
            }
        }

        /// <summary>
        /// Set from outside. Each value is also copied into static members of the gesture and
        /// registration wizard base classes, which read the handle there.
        /// </summary>
        public IntPtr ManagedHandle
        {
            get
            {
                return managedHandle;
            }
            set
            {
                managedHandle = value;
                RaisePropertyChanged(() => ManagedHandle);

                InputGestureViewModelBase.ManagedWindowHandle = value;
                RegistrationWizardBase.ManagedWindowHandle = value;
            }
        }

        private void AddClearLightboxGesture()
        {
            // Ctrl+Alt+F5 is always added, regardless of debug settings.
            var gestures = new List<GlobalGestureViewModel>
            {
                new GlobalGestureViewModel(OnClearLightboxCommandExecuted, x => true)
                {
                    InputGestureKey = Key.F5,
                    InputGestureModifier = ModifierKeys.Alt | ModifierKeys.Control,
                }
            };

            gestureManager.Gestures.AddRange(gestures);
        }

        private void AddDebugGestures()
        {
            // Ctrl+Alt+C, which closes the managed windows, is added only under the same condition
            // as the debug menu.
            if (AppSettingsHelper.SHOW_DEBUG_MENU || Debugger.IsAttached)
            {
                var gestures = new List<GlobalGestureViewModel>
                {
                    new GlobalGestureViewModel(CloseManagedChildren, x => true)
                    {
                        InputGestureKey = Key.C,
                        InputGestureModifier = ModifierKeys.Alt | ModifierKeys.Control
                    }
                };

                gestureManager.Gestures.AddRange(gestures);
            }
        }

        private void OnClearLightboxCommandExecuted(GlobalGestureViewModel model)
        {
            // Nothing happens unless the native helper reports the lightbox as on. If it is on,
            // the managed window is dimmed through the app manager with true and then re-enabled.
            bool lightboxOn = NativeMethodsHelper.IsLightboxOn(ManagedHandle);

            

            if (!lightboxOn)
            {
                return;
            }
            QuickenInteropNS.CQWAppManager.Instance().DimWindow(ManagedHandle, true);
            NativeMethodsHelper.EnableWindow(ManagedHandle, true);            
        }

        private void CloseManagedChildren(GlobalGestureViewModel vm)
        {
            // The close command is supplied by the view and may not have been set yet, so it is
            // checked for null first.
            if (CloseManagedWindowsCommand != null)
            {
                CloseManagedWindowsCommand.Execute(null);
            }
        }

        #endregion Command Handling

        private void SetMenuFontSize()
        {
            const string UseLargeFontsIniFilePath = @"\Intuit\Quicken\Config\Quicken.ini";
            // The ini path is built by appending the relative path to the machine-wide common
            // application data folder.
            IniParser UseLargeFontsIniFile = new IniParser(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + UseLargeFontsIniFilePath);
            string UseLargeFonts = UseLargeFontsIniFile.Read("UseLargeFonts", "Quicken", "");    

            int value;
            bool ret = int.TryParse(UseLargeFonts, out value);           
            // The large size applies only when the value parses to exactly 1. For example, "1"
            // gives 18, while "2", "yes", or the empty default used for a missing key gives 12.
            FontSize = ((ret == true) && (value == 1)) ? 18 : 12;
        }
    }
}
