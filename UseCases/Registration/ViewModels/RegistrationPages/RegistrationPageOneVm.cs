/*
 * Backs the first wizard page, which offers only navigation and help actions and has no editable
 * state or validation. Forward opens RegistrationPageTwoVm, cancel and register-later hand off to
 * the parent RegistrationViewModel, and the learn-more command shows a help page. Each command's
 * can-run check returns true.
 */
using System;
using InsideQuicken;
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationPageOneVm : RegistrationWizardBase
    {
        #region Fields
        private readonly RegistrationData _data;
        #endregion

        #region Constaint

        /// <summary>
        /// Sets the dialog title for this page. The shared RegistrationData is kept only to expose
        /// it through RegistrationInformation.
        /// </summary>
        public RegistrationPageOneVm(RegistrationViewModel vm) : base(vm)
        {
            _data = vm.RegistrationInformation;
            vm.DialogTitle = RegistrationResources.GetStartedPageLabel;
        }
        public RegistrationData RegistrationInformation
        {
            get { return _data; }
        }

        #endregion

        private void InitializeCommandsAndRequests()
        {
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            CancelWindowCommand = new DelegateCommand(OnCancelCommmandExecuted, CanCancelExecute);
            RegisterLaterCommand = new DelegateCommand(OnRegisterLaterExecuted, CanRegisterLaterExecute);
            LearnAbtIntuitIdAndCloudCommand = new DelegateCommand(OnLearnAbtIntuitIdAndCloudExecuted, CanLearnAbtIntuitIdAndCloudExecute);
        }

        /// <summary>
        /// This override hook creates the four commands, and the validator hook below registers
        /// nothing, so this page has no validation.
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        protected sealed override void InitializePropertyValidators()
        {

        }

        /// <summary>
        /// Gets the command EXECUTE for next page form. 
        /// </summary>
        public DelegateCommand NavigateForwardCommand { get; private set; }

        /// <summary>
        /// Gets the command cancel to cancel the form. 
        /// </summary>
        public DelegateCommand CancelWindowCommand { get; private set; }

        public DelegateCommand RegisterLaterCommand { get; private set; }

        public DelegateCommand LearnAbtIntuitIdAndCloudCommand { get; private set; }

        private bool CanNavigateForwardExecute()
        {
            return true;
        }

        private void OnNavigateForwardExecuted()
        {
            // A new page-two view model is created on each forward step, and this page is passed
            // as the second argument.
            ViewModelMain.NavigateForward(new RegistrationPageTwoVm(ViewModelMain), this);
        }

        private bool CanCancelExecute()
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
            // Delegates entirely to ViewModelMain.FlagRegistrationForLater; the page does nothing
            // more itself.
            ViewModelMain.FlagRegistrationForLater();
        }

        private void OnLearnAbtIntuitIdAndCloudExecuted()
        {
            // Opens the help page IAM_IntuitIDAndCloud.htm in a pop-up through CAuthInterface. The
            // window handle passed along is the current foreground window, read at the moment the
            // command runs.
            CAuthInterface m_CAuthInterface = new CAuthInterface();
            IntPtr Hwnd = ObviLio.Helpers.NativeMethodsHelper.GetForegroundWindow();
            m_CAuthInterface.InvokeHTMLPopUp("IAM_IntuitIDAndCloud.htm", Hwnd);

        }

        public bool CanLearnAbtIntuitIdAndCloudExecute()
        {
            return true;
        }
    }
}
