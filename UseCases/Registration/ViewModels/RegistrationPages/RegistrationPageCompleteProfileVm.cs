/*
 * Backs the wizard page where the user picks a security question, answers it and enters an email
 * address. Both editable values are read from and written straight into the RegistrationData
 * shared through the parent RegistrationViewModel, so they outlive this page. Validators are
 * registered for EmailAddress and SecurityQuestionAnswer, and IsFormValid is true exactly when the
 * base class's Error text is blank. Every property change makes the forward command re-query
 * whether it can run. Going forward opens RegistrationPageThreeVm, while backward, cancel and
 * register-later all report that they cannot run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using UseCases.Registration.Helper;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    internal class RegistrationPageCompleteProfileVm : RegistrationWizardBase
    {
        #region Fields

        /// <summary>
        /// Holds sixteen security-question strings built by SetLists; the first one becomes the
        /// default selection.
        /// </summary>
        private ObservableCollection<string> _securityQuestions;
        private bool m_isformValid;
        private bool _beginSignup;
        /// <summary>
        /// The parent's RegistrationInformation, captured once. Every property here reads and
        /// writes this object rather than keeping its own copy.
        /// </summary>
        private readonly RegistrationData _data;
        #endregion

        #region Constaint

        public RegistrationPageCompleteProfileVm(RegistrationViewModel vm) : base(vm)
        {
            // This must be set before the question default and answer checks below. Those go
            // through RegistrationInformation, which returns this field and would otherwise be
            // null.
            _data = vm.RegistrationInformation;
            // Any property change on this view model re-runs OnDataPropertyChanged, including
            // changes raised by the setters below.
            PropertyChanged += OnDataPropertyChanged;
            SetLists();
            // SetLists has to run first because this line indexes its result. The selection is
            // reset to the first question each time the page is constructed, which replaces any
            // earlier choice.
            RegistrationInformation.SelectedSecurityQuestion = _securityQuestions[0];
            // An empty answer becomes null because ValidateSecurityAnswer returns no message for
            // null, so the 1-character minimum is not applied to an answer that is still empty.
            // Any other value, including whitespace, is kept.
            if (RegistrationInformation.SecurityQuestionAnswer == string.Empty)
            {
                RegistrationInformation.SecurityQuestionAnswer = null;
            }
            vm.DialogTitle = RegistrationResources.CompleteYourProfileLabel;
        }
        #endregion

        public ObservableCollection<string> SecurityQuestions
       {
            get { return _securityQuestions; }
        }

        /// <summary>
        /// This is separate from the Error in the base class. CheckRegistrationDataForError reads
        /// base.Error, and nothing here sets this one.
        /// </summary>
        public string Error { get; protected set; }

        public RegistrationData RegistrationInformation
        {
            get { return _data; }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value flips. The chain from
        /// CanNavigateForwardExecute through this setter, OnDataPropertyChanged and
        /// RaiseCanExecuteChanged therefore stops once the value settles.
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

        public string SecurityQuestionAnswer
        {
            get
            {
                return RegistrationInformation.SecurityQuestionAnswer;
            }

            // Writes through to the shared RegistrationData and raises PropertyChanged on every
            // set, even when the value is unchanged, which also triggers OnDataPropertyChanged.
            set
            {
                RegistrationInformation.SecurityQuestionAnswer = value;
                RaisePropertyChanged(() => SecurityQuestionAnswer);
            }
        }

        /// <summary>
        /// Follows the same write-through pattern as SecurityQuestionAnswer. This is the value that
        /// ValidateEmailAddress checks.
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
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        /// <summary>
        /// Builds a new collection on each call, so the instance exposed by SecurityQuestions is
        /// replaced rather than updated. The constructor calls it once, and the list holds sixteen
        /// resource strings in the order written.
        /// </summary>
        private void SetLists()
        {
            _securityQuestions = new ObservableCollection<string> { RegistrationResources.SecurityQuestion_One, RegistrationResources.SecurityQuestion_Two,
                                                                     RegistrationResources.SecurityQuestion_Four, RegistrationResources.SecurityQuestion_Five,
                                                                     RegistrationResources.SecurityQuestion_Six , RegistrationResources.SecurityQuestion_Seven,
                                                                     RegistrationResources.SecurityQuestion_Eight , RegistrationResources.SecurityQuestion_Nine,
                                                                     RegistrationResources.SecurityQuestion_Ten , RegistrationResources.SecurityQuestion_Eleven,
                                                                     RegistrationResources.SecurityQuestion_Twelve, RegistrationResources.SecurityQuestion_Thirteen,
                                                                     RegistrationResources.SecurityQuestion_Fourteen, RegistrationResources.SecurityQuestion_Fifteen,
                                                                     RegistrationResources.SecurityQuestion_Sixteen, RegistrationResources.SecurityQuestion_Seventeen };
        }

        /// <summary>
        /// Override hook from RegistrationWizardBase; here it only creates the page's commands.
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        private void InitializeCommandsAndRequests()
        {
            // Each command pairs an action with a can-run check. Backward, cancel and
            // register-later have checks that return false, so forward is the only command on this
            // page that can report itself runnable.
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            NavigateBackwardCommand = new DelegateCommand(OnNavigateBackwardExecuted, CanNavigateBackwardExecute);
            CancelWindowCommand = new DelegateCommand(OnCancelCommmandExecuted, CanCancelExecute);
            RegisterLaterCommand = new DelegateCommand(OnRegisterLaterExecuted, CanRegisterLaterExecute);
        }

        /// <summary>
        /// The command to cancel the registration for the current page view model
        /// </summary>
        public DelegateCommand CancelWindowCommand { get; private set; }

        /// <summary>
        /// The command to navigate to the next page view model 
        /// </summary>
        public DelegateCommand NavigateForwardCommand { get; private set; }

        /// <summary>
        /// The command to navigate to the previous page view model 
        /// </summary>
        public DelegateCommand NavigateBackwardCommand { get; private set; }

        public DelegateCommand UseExistingLoginCommand { get; private set; }
        public DelegateCommand RegisterLaterCommand { get; private set; }

        /// <summary>
        /// Also refreshes IsFormValid: it recomputes validity from base.Error before returning it,
        /// so each re-query of the forward command sees the latest validation result.
        /// </summary>
        public bool CanNavigateForwardExecute()
        {
            CheckRegistrationDataForError();
            return IsFormValid;
        }

        private void OnNavigateForwardExecuted()
        {
            DoForwardNavigation();
        }

        private void DoForwardNavigation()
        {
            // A fresh page view model is created on each forward step, and this page is passed as
            // the second argument, as the other pages do.
            RegistrationWizardBase vm = new RegistrationPageThreeVm(ViewModelMain);
            ViewModelMain.NavigateForward(vm, this);
        }

        /// <summary>
        /// Always false, so the backward command reports that it cannot run.
        /// </summary>
        private bool CanNavigateBackwardExecute()
        {
            return false;
        }


        private void OnNavigateBackwardExecuted()
        {
            // Before going back to RegistrationPageSevenVm, the stored Password is replaced with a
            // new, empty SecureString so no previously entered password is carried back.
            ViewModelMain.RegistrationInformation.Password = new System.Security.SecureString();
            ViewModelMain.NavigatgeBackward(new RegistrationPageSevenVm(ViewModelMain));
        }

        private bool CanCancelExecute()
        {
            return false;
        }

        private void OnUseExistingLoginExecuted()
        {
            ViewModelMain.HasIntuitId = true;
            ViewModelMain.PreExistingAccount = false;
            ViewModelMain.PreviousPageViewModel = this;
            ViewModelMain.CurrentViewModel = new RegistrationPageSevenVm(ViewModelMain);
        }

        private bool CanUseExistingLoginExecute()
        {
            return true;
        }

        private void OnCancelCommmandExecuted()
        {
            ViewModelMain.CancelWindow();
        }

        private bool CanRegisterLaterExecute()
        {
            return false;
        }

        private void OnRegisterLaterExecuted()
        {
            ViewModelMain.FlagRegistrationForLater();
        }

        /// <summary>
        /// Only a change named "Error" recomputes IsFormValid, but the forward command is told to
        /// re-query its can-run state for every property change.
        /// </summary>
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
            // The form is valid exactly when base.Error is null, empty or whitespace. For example,
            // "" or "  " counts as valid, while any visible message makes the form invalid.
            IsFormValid = string.IsNullOrWhiteSpace(base.Error);
        }

        protected sealed override void InitializePropertyValidators()
        {
            // Each PropertyValidator ties this view model to one property name and a list of
            // checks. Each check returns a message, which is empty when the value passes.
            PropertyValidators.Add(new PropertyValidator<RegistrationPageCompleteProfileVm>(this, "EmailAddress", new List<Func<RegistrationPageCompleteProfileVm, string>> { ValidateEmailAddress},
                                                  "EmailAddress"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageCompleteProfileVm>(this, "SecurityQuestionAnswer", new List<Func<RegistrationPageCompleteProfileVm, string>> { ValidateSecurityAnswer},
                                                  "SecurityQuestionAnswer"));
        }

        private string ValidateSecurityAnswer(RegistrationPageCompleteProfileVm data)
        {
            // When ViewModelMain.IsHighSecLevel is set, the answer is not validated at all and
            // always passes.
            if (ViewModelMain.IsHighSecLevel)
            {
                return "";
            }
            // Null means nothing has been entered yet, since the constructor turns an empty answer
            // into null, so no message is produced.
            if (data.SecurityQuestionAnswer == null)
            {
                return "";
            }
            // Checks a length of 1 to 64 characters first, then invalid characters. If the length
            // check reports a problem, the character message follows it after a newline; if the
            // length passes, only the character check's result is returned.
            string strError = ValidationHelper.TextLengthValidation(data.SecurityQuestionAnswer, "Security Question's Answer", 1, 64);
            strError = strError != string.Empty ? strError + Environment.NewLine + ValidationHelper.CheckInvalidCharacters(data.SecurityQuestionAnswer, "Security Question's Answer") : ValidationHelper.CheckInvalidCharacters(data.SecurityQuestionAnswer, "Security Question's Answer");
            return strError;
        }

        private string ValidateEmailAddress(RegistrationPageCompleteProfileVm data)
        {
            if (data.EmailAddress == null)
            {
                return "";
            }
            bool aIsInvalidCharInEmailId;
            string strError;
            // IsValidEmail supplies the first message in strError, and each later check is
            // appended to it.
            ValidationHelper.IsValidEmail(data.EmailAddress, out strError, out aIsInvalidCharInEmailId);
            // The address cannot be null here, so this tests for an empty address. If it is empty
            // and IsValidEmail gave a message, that message alone is returned and the remaining
            // checks are skipped.
            if (String.IsNullOrEmpty(data.EmailAddress) && strError != string.Empty)
            {
                return strError;
            }
            // The next three blocks share one joining rule: a non-empty new message replaces an
            // empty strError, or is appended after a newline. For example, format message A plus
            // space message B gives A, a newline, then B, and B alone gives just B.
            string strErrorloc = ValidationHelper.CheckStringForSpaces(data.EmailAddress, "Email Address");
            if (strError == string.Empty)
            {
                if (strErrorloc != string.Empty)
                {
                    strError = strErrorloc;
                }
            }
            else
            {
                if (strErrorloc != string.Empty)
                {
                    strError = strError + Environment.NewLine + strErrorloc;
                }
            }
            // The length must be 6 to 256 characters.
            string errorStr = ValidationHelper.TextLengthValidation(data.EmailAddress, "Email Addresss", 6, 256);
            if (strError == string.Empty)
            {
                if (errorStr != string.Empty)
                {
                    strError = errorStr;
                }
            }
            else
            {
                if (errorStr != string.Empty)
                {
                    strError = strError + Environment.NewLine + errorStr;
                }
            }
            string s = ValidationHelper.CheckInvalidCharacters(data.EmailAddress, "Email Address");
            if (strError == string.Empty)
            {
                if (s != string.Empty)
                {
                    strError = s;
                }
            }
            else
            {
                if (s != string.Empty)
                {
                    strError = strError + Environment.NewLine + s;
                }
            }
            // This final check is joined with a whitespace test instead of an emptiness test, so a
            // newline is added only when the text so far has visible content.
            string errorStr1 = ValidationHelper.CheckForValidEmailLength(data.EmailAddress);
            if (!string.IsNullOrWhiteSpace(errorStr1))
            {
                strError += (!string.IsNullOrWhiteSpace(strError) ? Environment.NewLine : string.Empty) + errorStr1;
            }
            return strError;
        }
    }
}
