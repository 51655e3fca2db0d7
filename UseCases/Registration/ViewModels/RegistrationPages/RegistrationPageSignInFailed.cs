/*
 * Shows the result of a failed sign-up: four flags report which RegistrationViewModel.SignUpError
 * value is current so the view can pick a message, and two commands either close the dialog or
 * send the user back into the wizard. The flags are read from the shared view model each time, so
 * they reflect the error value at the moment of reading.
 */
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using UseCases.Registration.Model;
using System.Windows;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    class RegistrationPageSignInFailed : RegistrationWizardBase
    {
        #region constructor

        public RegistrationPageSignInFailed(RegistrationViewModel vm)
            : base(vm)
        {
            this.InitializeCommandsandRequests();
        }
 
        #endregion

        public bool IsInvalidEmail
        {
            get   { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.INVALID_IUS_EMAIL; }
        }

        public bool IsInvalidPassword
        {
            get { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.INVALID_IUS_PASSWORD; }

        }

        public bool IsNoInternet
        {
            get { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.IUS_NO_INTERNET; }
        }

        public bool IsIUSError
        {
            get { return ViewModelMain.SignUpError == RegistrationViewModel.IUSERROR.IUS_FAILED; }
        }

        /// <summary>
        /// True for the two errors that are not about the entered credentials: no connection or a
        /// failed sign-up service call. An invalid email or password leaves it false.
        /// </summary>
        public bool IsGenericError
        {
            get { return this.IsNoInternet || this.IsIUSError; }
        }

        #region commands

        public DelegateCommand FinishRegistrationCommand { get; private set; }
        public DelegateCommand StartOverCommand { get; private set; }

        public bool CanFinishRegistrationCommandExecute()
        {
            return true;
        }

        #endregion


        #region public methods
        protected override void InitializeWizardViewModel()
        {
           
        }

        private void InitializeCommandsandRequests()
        {
            this.FinishRegistrationCommand = new DelegateCommand(this.OnFinishRegistrationCommandExecuted, this.CanFinishRegistrationCommandExecute);
            this.StartOverCommand = new DelegateCommand(this.OnStartOverCommandExecuted, this.CanStartOverCommandExecute);
            
        }
        #endregion


        #region validations

        protected override void InitializePropertyValidators()
        {

        }

        #endregion
    
        private void OnFinishRegistrationCommandExecuted()
        {
            this.ViewModelMain.CloseDialog();
        }


        public bool CanStartOverCommandExecute()
        {
            return true;
        }

        /// <summary>
        /// Picks the restart point from the vault's record of whether the user has already signed
        /// up. A user who has not goes back to page two with credentials cleared; one who has goes
        /// straight to page three.
        /// </summary>
        private void OnStartOverCommandExecuted()
        {
            if (!ViewModelMain.Vault.IsUserSignedup())
            {
                // Replacing both secure strings with empty ones discards the typed passwords, so
                // they must be entered again.
                ViewModelMain.RegistrationInformation.Password = new System.Security.SecureString();
                ViewModelMain.RegistrationInformation.ConfirmedPassword = new System.Security.SecureString();
                ViewModelMain.PreExistingAccount = false;
                ViewModelMain.HasIntuitId = false;
                ViewModelMain.CurrentViewModel = new RegistrationPageTwoVm(ViewModelMain);
            }
            else
            {
                // Signed-up users skip the account step and redo only the details page.
                ViewModelMain.CurrentViewModel = new RegistrationPageThreeVm(ViewModelMain);
            }
        }
    }
}
