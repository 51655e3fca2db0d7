/*
 * Error page shown after a failed sign-up or profile update. Its flags tell the view which
 * SignUpError the main view model holds. Its only command returns to the page that was current
 * when this one was built.
 */
using System;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    internal class RegistrationSignInFailedPageViewModel : RegistrationWizardBase
    {
        public RegistrationSignInFailedPageViewModel(RegistrationViewModel vm) : base(vm)
        {
            InitializeCommandsandRequests();
            // Captured at construction, so it is the page that was showing before the navigation
            // that displays this one.
            this.PreviousPageVM = vm.CurrentViewModel; //specifies what page to navigate back to on starting over
        }

        public bool IsInvalidEmail { get { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.INVALID_IUS_EMAIL; } }
        public bool IsInvalidPassword { get { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.INVALID_IUS_PASSWORD; } }
        public bool IsNoInternet { get { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.IUS_NO_INTERNET; } }
        public bool IsIUSError { get { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.IUS_FAILED; } }

        /// <summary>
        /// No-internet and general service failure share one generic message; email and password
        /// errors have their own flags.
        /// </summary>
        public bool IsGenericError { get { return IsNoInternet || IsIUSError; } }

        public string GetGenericError
        {
            get
            {
                if (IsGenericError)
                {
                    // The returned text includes a trailing newline; other errors give an empty
                    // string.
                    return RegistrationResources.SignUp_Failed_SubTitle3 + Environment.NewLine;
                }
                return string.Empty;
            }
        }

        

        public RegistrationWizardBase PreviousPageVM { get; set; }

        protected override void InitializeWizardViewModel()//loaded on page load
        {
        }

        protected override void InitializePropertyValidators()
        {
        }

        private void InitializeCommandsandRequests()
        {
            StartOverCommand = new DelegateCommand(OnStartOverCommandExecuted, CanStartOverCommandExecute);
        }

        public DelegateCommand StartOverCommand { get; private set; }

        public bool CanStartOverCommandExecute()
        {
            return true;
        }
        private void OnStartOverCommandExecuted()//start over sets view to view specified in constructor
        {
            // Credentials and account flags are reset only when the user has not signed up and the
            // page being returned to is step one. In every other case the stored data is left
            // unchanged.
            if ((ViewModelMain.Vault.IsUserSignedup() == false) && (this.PreviousPageVM.GetType() == typeof(RegistrationStepOnePageViewModel)))
            {
                ViewModelMain.RegistrationInformation.Password = new System.Security.SecureString();
                ViewModelMain.RegistrationInformation.ConfirmedPassword = new System.Security.SecureString();
                ViewModelMain.PreExistingAccount = false;
                ViewModelMain.HasIntuitId = false;
            }
            // Sets the current page directly to the captured instance, so that page reappears with
            // whatever state it held.
            ViewModelMain.CurrentViewModel = this.PreviousPageVM;
        }
    }
}
