/*
 * Backs the last wizard page: it sets the dialog title and exposes one always-runnable command
 * that hands completion to ViewModelMain.FinishRegistration.
 */
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationPageYouAreDoneVm : RegistrationWizardBase
    {
        #region Fields
        private readonly RegistrationData _data;
        #endregion

        #region Constaint

        public RegistrationPageYouAreDoneVm(RegistrationViewModel vm) : base(vm)
        {
            _data = vm.RegistrationInformation;
            vm.DialogTitle = RegistrationResources.YouAreDonePageLabel;
        }
        #endregion
        public RegistrationData RegistrationInformation
        {
            get { return _data; }
        }

        /// <summary>
        /// Registers no validators, so nothing on this page can block the finish command.
        /// </summary>
        protected sealed override void InitializePropertyValidators()
        {

        }

        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }
        private void InitializeCommandsAndRequests()
        {
            FinishRegistrationCommand = new DelegateCommand(OnFinishRegistrationCommandExecuted, CanFinishRegistrationCommandExecute);
        }
        public DelegateCommand FinishRegistrationCommand { get; private set; }

        /// <summary>
        /// Always true, so the finish command can run as soon as the page is shown.
        /// </summary>
        public bool CanFinishRegistrationCommandExecute()
        {
            return true;
        }

        private void OnFinishRegistrationCommandExecuted()
        {
            // All completion work happens in the parent view model; this page keeps no state of
            // its own besides the shared RegistrationInformation.
            ViewModelMain.FinishRegistration();
        }

    }
}
