/*
 * Backs the wizard page for entering a vault password, with a matching confirmation required when
 * no vault exists yet. The two SecureString properties write through to the shared
 * RegistrationData and are checked by validators, and IsFormValid mirrors whether the base class's
 * Error is blank. Going forward moves straight to RegistrationPageYouAreDoneVm when ViewModelMain
 * reports a vault that exists and is open. Otherwise it sets IsBusy and runs
 * ViewModelMain.AttemptVaultLogin on a BackgroundWorker, whose completion handler clears IsBusy
 * and then navigates or shows the invalid-password message. Skipping moves on without any of these
 * checks and marks the vault step as skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using UseCases.Registration.Helper;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;
using System.Security;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationPageFourVm : RegistrationWizardBase
    {
        #region Fields
        private readonly RegistrationData _data;
        private bool m_isformValid;
        private string _vaultSignInRespone;
        /// <summary>
        /// Runs the vault login off the calling thread. Its IsBusy flag also makes the forward
        /// command report that it cannot run while an attempt is in progress.
        /// </summary>
        private readonly BackgroundWorker VaultWorker = new BackgroundWorker();
        #endregion

        #region Constaint

        public RegistrationPageFourVm(RegistrationViewModel vm) : base(vm)
        {
            _data = vm.RegistrationInformation;
            // Every property change re-evaluates the forward command through
            // OnDataPropertyChanged.
            PropertyChanged += OnDataPropertyChanged;
            // The handlers are attached once here, so each later RunWorkerAsync call reuses the
            // same pair.
            VaultWorker.DoWork += DoVaultWork;
            VaultWorker.RunWorkerCompleted += OnVaultWorkComplete;
            // Clears any busy flag left on the shared view model, which would otherwise make
            // VaultExist and VaultOpen read false.
            ViewModelMain.IsBusy = false;
            vm.DialogTitle = RegistrationResources.VaultPageLabel;
        }

        #endregion

        #region Properties
        public RegistrationData RegistrationInformation
        {
            get { return _data; }
        }

        public SecureString VaultConfirmedPassword
        {
            get
            {
                return RegistrationInformation.VaultConfirmedPassword;
            }
            set
            {
                // SecureString does not override equality, so this compares references. A
                // different instance holding the same characters still counts as a change and
                // raises PropertyChanged.
                if (RegistrationInformation.VaultConfirmedPassword != value)
                {
                    RegistrationInformation.VaultConfirmedPassword = value;
                    RaisePropertyChanged(() => VaultConfirmedPassword);
                }
            }
        }

        public SecureString VaultPassword
        {
            get
            {
                return RegistrationInformation.VaultPassword;
            }
            set
            {
                if (RegistrationInformation.VaultPassword != value)
                {
                    RegistrationInformation.VaultPassword = value;
                    RaisePropertyChanged(() => VaultPassword);
                    // ValidateVaultPassword compares the confirmation with this password, so the
                    // confirmation is announced as changed whenever the password changes.
                    RaisePropertyChanged(() => VaultConfirmedPassword);
                }
            }
        }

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

        /// <summary>
        /// The message shown after a vault attempt. It is set to the invalid-password resource on
        /// failure and cleared after a successful forward step.
        /// </summary>
        public string SignInResponse
        {
            get { return _vaultSignInRespone; }
            set
            {
                _vaultSignInRespone = value;
                RaisePropertyChanged(() => SignInResponse);
            }
        }

        public bool VaultExist
        {
            // Reads false while ViewModelMain.IsBusy is set, even if a vault exists, so during a
            // login attempt the page does not treat the vault as available.
            get { return (ViewModelMain.VaultExists && !ViewModelMain.IsBusy); }
        }

        public bool VaultOpen
        {
            get { return (ViewModelMain.VaultIsOpen && !ViewModelMain.IsBusy); }
        }
        #endregion

        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        private void InitializeCommandsAndRequests()
        {
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            SkipThisStepCommand = new DelegateCommand(OnSkipThisStepExecuted, CanSkipThisStepExecute);
            CancelWindowCommand = new DelegateCommand(OnCancelCommmandExecuted, CanCancelExecute);
        }

        private void DoVaultWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a background thread. The result of AttemptVaultLogin is stored in e.Result,
            // but OnVaultWorkComplete decides what to do from the Error property and
            // ViewModelMain.VaultPasswordInvalid.
            e.Result = ViewModelMain.AttemptVaultLogin();
        }

        private void OnVaultWorkComplete(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // IsBusy is cleared first on both paths. An exception thrown by AttemptVaultLogin
            // arrives here as Error and is shown as the invalid-password message, with no
            // navigation.
            ViewModelMain.IsBusy = false;
            if (runWorkerCompletedEventArgs.Error != null)
            {
                SignInResponse = RegistrationResources.INVALID_VAULT_PASSWORD;
                return;
            }
            DoNavigateForward();
        }

        /// <summary>
        /// The command to cancel the registration for the current page view model
        /// </summary>
        public DelegateCommand CancelWindowCommand { get; private set; }

        /// <summary>
        /// The command to navigate to the next page view model 
        /// </summary>
        public DelegateCommand NavigateForwardCommand { get; private set; }

        public DelegateCommand SkipThisStepCommand { get; private set; }

        /// <summary>
        /// Three cases in order: false while a login attempt is running; true without validation
        /// when the vault exists and is open; otherwise the current validity, recomputed from
        /// Error.
        /// </summary>
        public bool CanNavigateForwardExecute()
        {
            if (VaultWorker.IsBusy)
            {
                return false;
            }

            if (VaultExist && VaultOpen)
            {
                return true;
            }
            CheckRegistrationDataForError();
            return IsFormValid;
        }

        private void OnNavigateForwardExecuted()
        {
            // Choosing forward clears any earlier skip.
            ViewModelMain.VaultSkipped = false;
            if (VaultExist && VaultOpen)
            {
                DoNavigateForward();
            }
            else
            {
                // IsBusy is set before the worker starts and cleared in OnVaultWorkComplete. The
                // forward command reports that it cannot run while the worker is busy, and
                // RunWorkerAsync throws if it is called again before the worker finishes.
                ViewModelMain.IsBusy = true;
                VaultWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reached from both the direct path and the worker's success path.
        /// ViewModelMain.VaultPasswordInvalid decides whether to move on and clear the message, or
        /// stay and show the invalid-password text.
        /// </summary>
        private void DoNavigateForward()
        {
            if (!ViewModelMain.VaultPasswordInvalid)
            {
                RegistrationPageYouAreDoneVm vm = new RegistrationPageYouAreDoneVm(ViewModelMain);
                ViewModelMain.NavigateForward(vm, this);
                SignInResponse = "";
            }
            else
            {
                SignInResponse = RegistrationResources.INVALID_VAULT_PASSWORD;
            }
        }

        private bool CanSkipThisStepExecute()
        {
            return true;
        }

        private void OnSkipThisStepExecuted()
        {
            // Marks the step as skipped and moves to the final page without validating or
            // attempting a vault login.
            ViewModelMain.VaultSkipped = true;
            RegistrationPageYouAreDoneVm vm = new RegistrationPageYouAreDoneVm(ViewModelMain);
            ViewModelMain.NavigateForward(vm, this);
        }

        private bool CanCancelExecute()
        {
            return true;
        }

        private void OnCancelCommmandExecuted()
        {
            ViewModelMain.CancelWindow();
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Error")
            {
                CheckRegistrationDataForError();
            }
            NavigateForwardCommand.RaiseCanExecuteChanged();
        }

        private void CheckRegistrationDataForError()
        {
            IsFormValid = string.IsNullOrWhiteSpace(Error);
        }

        protected sealed override void InitializePropertyValidators()
        {
            PropertyValidators.Add(new PropertyValidator<RegistrationPageFourVm>(this, "VaultPassword", new List<Func<RegistrationPageFourVm, string>> { ValidatePassword },
                                                  "VaultPassword"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageFourVm>(this, "VaultConfirmedPassword", new List<Func<RegistrationPageFourVm, string>> { ValidateVaultPassword },
                                                  "VaultConfirmedPassword"));
        }

        /// <summary>
        /// A null password yields the minimum-length message. Otherwise a space check runs first,
        /// then a length check of 6 to 32 characters, and the two messages are joined by a newline
        /// when the space check reports one.
        /// </summary>
        private string ValidatePassword(RegistrationPageFourVm data)
        {
            if (data.VaultPassword == null)
            {
               return "Password must be 6 characters in length";
            }

            string strError = ValidationHelper.CheckSecureStringForSpaces(data.VaultPassword, "Password");
            strError = strError != string.Empty ? strError +
                    Environment.NewLine + ValidationHelper.CheckSecureStringLength(data.VaultPassword, "Password", 6, 32) : ValidationHelper.CheckSecureStringLength(data.VaultPassword, "Password", 6, 32);
            return strError;
        }

        private string ValidateVaultPassword(RegistrationPageFourVm data)
        {
            // The match rule applies only when ViewModelMain.VaultExists is false; with an
            // existing vault the confirmation is never required. A null confirmation and one that
            // SecureStringEqual finds different from VaultPassword give the same message.
            if (!ViewModelMain.VaultExists)
            {
                if (data.VaultConfirmedPassword == null)
                {
                    return "Passwords must match.";
                }
                else if (!ValidationHelper.SecureStringEqual(data.VaultPassword, data.VaultConfirmedPassword))
                {
                    return "Passwords must match.";
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return "";
            }
        }
    }
}
