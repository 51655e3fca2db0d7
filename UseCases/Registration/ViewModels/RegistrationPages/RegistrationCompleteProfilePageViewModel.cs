/*
 * Profile-completion page of the registration wizard that collects a security question and answer
 * and, when the account has no zip code, a zip code. The question and answer are read and written
 * through the RegistrationData taken from the main registration view model. The zip is held
 * locally until the server update succeeds. Going forward runs UpdateUserInfo on a
 * BackgroundWorker, and the completion handler picks the next page from the main view model's
 * flags. Validity is recomputed from the page's own PropertyChanged events and from the forward
 * command's CanExecute, which also blocks a second run while the worker is busy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;
using System.Security;
using System.Windows;
using Intuit.Dalvevik.Map.Validation;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using UseCases.Registration.Helper;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    internal class RegistrationCompleteProfilePageViewModel : RegistrationWizardBase
    {
        /// <summary>
        /// Filled by SetLists in the constructor; the constructor then reads index 0, so the list
        /// must not be empty.
        /// </summary>
        private ObservableCollection<string> _securityQuestions;
        /// <summary>
        /// Set by CheckRegistrationDataForError, which runs on property changes and on every
        /// forward CanExecute query.
        /// </summary>
        private bool m_isformValid; 
        /// <summary>
        /// Taken from the main view model's RegistrationInformation; the selected question, the
        /// answer and the stored zip are read and written through it.
        /// </summary>
        private readonly RegistrationData _data;
        /// <summary>
        /// The page's local zip, which is copied into _data.Zip only after UpdateUserInfo returns
        /// true.
        /// </summary>
        private string _zipCode;

        /// <summary>
        /// The only worker this page uses; its IsBusy flag is what keeps the forward command from
        /// starting a second update.
        /// </summary>
        private BackgroundWorker UpdateUserInfoWorker = new BackgroundWorker();

        public RegistrationCompleteProfilePageViewModel(RegistrationViewModel vm) : base(vm)
        {
            ViewModelMain.RestrictClosingQuicken(true);
            _data = vm.RegistrationInformation;
            // The page listens to its own notifications, so every property change refreshes the
            // forward command's availability.
            PropertyChanged += OnDataPropertyChanged;

            // Must run before the default-question step below, which indexes the list.
            SetLists();

            UpdateUserInfoWorker.DoWork += DoUpdateUserInfo;
            UpdateUserInfoWorker.RunWorkerCompleted += OnUpdateUserInfoComplete;

            // An empty or unset question (none is read back from the account) defaults to the
            // first entry in the list.
            if (string.IsNullOrEmpty(RegistrationInformation.SelectedSecurityQuestion))
            {
                RegistrationInformation.SelectedSecurityQuestion = _securityQuestions[0];
            }
            // An empty answer is turned into null so the form counts as unanswered, which keeps
            // forward disabled. ValidateSecurityAnswer skips null, so no length error is shown
            // before the user types.
            if (RegistrationInformation.SecurityQuestionAnswer == string.Empty)
            {
                RegistrationInformation.SecurityQuestionAnswer = null;
            }

            // The local zip starts from the stored value.
            _zipCode = _data.Zip;
            vm.DialogTitle = RegistrationResources.CompleteYourProfileLabel;
        }

        public ObservableCollection<string> SecurityQuestions
        {
            get { return _securityQuestions; }
        }

        public RegistrationData RegistrationInformation
        {
            get
            {
                return _data;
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
                // Notifying only on a real change keeps OnDataPropertyChanged from running for
                // no-op sets.
                if (m_isformValid != value)
                {
                    m_isformValid = value;
                    RaisePropertyChanged(() => IsFormValid);
                }
            }
        }

        public string SecurityQuestionAnswer
        {
            get { return RegistrationInformation.SecurityQuestionAnswer; }
            // Unlike Zip, this setter always raises the notification, even for an unchanged value,
            // and writes straight into the registration data.
            set
            {
                RegistrationInformation.SecurityQuestionAnswer = value;
                RaisePropertyChanged(() => SecurityQuestionAnswer);
            }
        }

        public string Zip
        {
            get { return _zipCode; }
            set
            {
                if (_zipCode != value)
                {
                    _zipCode = value;
                    RaisePropertyChanged(() => Zip);
                }
            }
        }

        private void SetLists()
        {
            // Sixteen resource strings; the first one becomes the default question.
            _securityQuestions = new ObservableCollection<string>
                                     {
                                         RegistrationResources.SecurityQuestion_One,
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
                                         RegistrationResources.SecurityQuestion_Seventeen,            
                                     };
        }

        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        private void InitializeCommandsAndRequests()
        {
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            NavigateBackwardCommand = new DelegateCommand(OnNavigateBackwardExecuted, CanNavigateBackwardExecute);
            RegisterLaterCommand = new DelegateCommand(OnRegisterLaterExecuted, CanRegisterLaterExecute);
        }

        public DelegateCommand NavigateForwardCommand { get; private set; }

        public DelegateCommand NavigateBackwardCommand { get; private set; }

        public DelegateCommand RegisterLaterCommand { get; private set; }

        public bool CanNavigateForwardExecute()
        {
            //work around for deluxe upgrade. Upon first account addition deluxe registration gets called multiple times. This stops the multiple call issue

            if (UpdateUserInfoWorker.IsBusy)
            {
                return false;
            }

            // Recomputes IsFormValid as a side effect, so the command's availability follows the
            // current answer, zip and base Error each time it is queried.
            CheckRegistrationDataForError();
            return IsFormValid;
        }

        private void OnNavigateForwardExecuted()
        {
            // IsBusy is set before the worker starts and cleared only in OnUpdateUserInfoComplete.
            ViewModelMain.IsBusy = true;
            // Runs DoUpdateUserInfo on a thread-pool thread. BackgroundWorker throws if it is
            // started while busy, and CanNavigateForwardExecute returning false prevents that.
            UpdateUserInfoWorker.RunWorkerAsync();            
        }

        private void DoUpdateUserInfo(object sender, DoWorkEventArgs e)
        {
            // Only the credentials and the fields this page collected are sent; every other
            // RegistrationData value stays at its default.
            RegistrationData data = new RegistrationData();
            data.UserName = _data.UserName;
            data.Password = _data.Password;

            // With a high security level and a zip already on file, nothing is sent and the worker
            // finishes at once. Example: with IsHighSecLevel true and NoZipCode true, the request
            // carries user name, password and Zip but no question or answer.
            if (ViewModelMain.IsHighSecLevel == false || ViewModelMain.NoZipCode == true)
            {
                if (ViewModelMain.IsHighSecLevel == false)
                {                
                    data.SelectedSecurityQuestion = _data.SelectedSecurityQuestion;
                    data.SecurityQuestionAnswer = _data.SecurityQuestionAnswer;
                }

	            if (ViewModelMain.NoZipCode == true)
	            {
		            data.Zip = this.Zip;
	            }

                // The stored zip is updated only when the call returns true. A failed call leaves
                // _data.Zip as it was, while the local Zip keeps the edit.
                if (ViewModelMain.UpdateUserInfo(data, false) && ViewModelMain.NoZipCode == true)
                {
                    _data.Zip = this.Zip;
                }
            }
        }

        /// <summary>
        /// Runs when the worker finishes, whether DoWork completed normally or threw.
        /// </summary>
        private void OnUpdateUserInfoComplete(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            ViewModelMain.IsBusy = false;

            RegistrationWizardBase nextVM = null;

            // A worker exception or SignUpFailed leads to the sign-in failed page. Otherwise an
            // unregistered product goes to step two, Canada or the deluxe gold master build goes
            // to the done page, and anything else goes to mobile opt-in.
            if (runWorkerCompletedEventArgs.Error == null && ViewModelMain.SignUpFailed == false)
            {
                if (ViewModelMain.IsProductRegistered == false)
                {
                    nextVM = new RegistrationStepTwoPageViewModel(ViewModelMain);
                }
                else
                {
                    if (ViewModelMain.CountryIsCanada || ViewModelMain.MenuInterface.DeluxeGoldMasterVersion())
                    {
                        nextVM = new RegistrationYouAreDonePageViewModel(ViewModelMain);
                    }
                    else
                    {
                        nextVM = new RegistrationMobileOptPageViewModel(ViewModelMain);
                    }
                }                
            }
            else
            {
                nextVM = new RegistrationSignInFailedPageViewModel(ViewModelMain);
            }

            ViewModelMain.NavigateForward(nextVM, this);
        }

        /// <summary>
        /// Always false, so backward navigation is reported as unavailable from this page.
        /// </summary>
        private bool CanNavigateBackwardExecute()
        {
            return false;
        }

        private void OnNavigateBackwardExecuted()
        {
            // The stored password is replaced with an empty SecureString before returning to
            // sign-in.
            ViewModelMain.RegistrationInformation.Password = new SecureString();
            ViewModelMain.NavigatgeBackward(new RegistrationSignInPageViewModel(ViewModelMain, false));
        }

        /// <summary>
        /// Always false, so cancel is reported as unavailable here.
        /// </summary>
        protected override bool CanCancelExecute()
        {
            return false;
        }

        protected override void OnCancelCommmandExecuted()
        {
            ViewModelMain.CancelWindow();
        }

        /// <summary>
        /// Always false, so register-later is reported as unavailable here.
        /// </summary>
        private bool CanRegisterLaterExecute()
        { 
            return false;
        }

        private void OnRegisterLaterExecuted()
        {
            ViewModelMain.FlagRegistrationForLater();
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Validity is rechecked only when the changed property is named Error.
            if (e.PropertyName == "Error")
            {
                CheckRegistrationDataForError();
            }

            // Runs for every property change, including the IsFormValid change raised by the check
            // above.
            NavigateForwardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Required fields are checked first: when NoZipCode is true a null Zip fails, and at
        /// normal security a null answer fails. Example: at normal security with a zip on file, the
        /// answer "Rex" and no validator error gives true, while the same case with a null answer
        /// gives false.
        /// </summary>
        private void CheckRegistrationDataForError()
        {
            // don't allow navigating forward if security question isn't answered
            if ((ViewModelMain.NoZipCode == true && this.Zip == null) ||
                ((ViewModelMain.IsHighSecLevel == false) && this.SecurityQuestionAnswer == null)
                )
            {
                IsFormValid = false;
                return;
            }

            // Reached once the required fields are present. At high security with a zip on file
            // the answer may be null, so a non-null Zip alone lets base.Error decide.
            if (SecurityQuestionAnswer != null || Zip != null)
            {
                IsFormValid = String.IsNullOrWhiteSpace(base.Error);
            }
            else
            {
                IsFormValid = false;
            }

        }

        /// <summary>
        /// Each validator ties one property name to a function that returns an error string; the
        /// functions here return an empty string for acceptable input.
        /// </summary>
        protected sealed override void InitializePropertyValidators()
        {
            // Note : If the Length and MinLength property of Textbox of Security question
            //        answer is changed we have to change the error message manually
            PropertyValidators.Add(new PropertyValidator<RegistrationCompleteProfilePageViewModel>
                                       (this, "SecurityQuestionAnswer", new List<Func<RegistrationCompleteProfilePageViewModel, string>>() 
                                                            { ValidateSecurityAnswer }, "SecurityQuestionAnswer"));

            PropertyValidators.Add(new PropertyValidator<RegistrationCompleteProfilePageViewModel>
                                       (this, "Zip", new List<Func<RegistrationCompleteProfilePageViewModel, string>>() 
                                                            { ValidateZip }, "Zip"));


        }

        private string ValidateSecurityAnswer(RegistrationCompleteProfilePageViewModel data)
        {
            // At high security the answer is not sent (see DoUpdateUserInfo), so it is not
            // validated.
            if(ViewModelMain.IsHighSecLevel == true)
            {
                return "";
            }

            // A null answer is treated as unanswered; CheckRegistrationDataForError handles it
            // rather than this validator.
            if (data.SecurityQuestionAnswer == null)
            {
                return "";
            }

            // Check for maximum and minimum length
            string result = ValidationHelper.TextLengthValidation(data.SecurityQuestionAnswer, "Security Question's Answer", 1, 64);

            // The length must be 1 to 64. If it passes, only the invalid-character result is
            // returned; otherwise both messages are joined by a newline. Example: a 70-character
            // answer yields the length message, a newline, then the character check's output.
            if (result == string.Empty)
            {
                result = ValidationHelper.CheckInvalidCharacters(data.SecurityQuestionAnswer, "Security Question's Answer");
            }
            else
            {
                result = result + System.Environment.NewLine + ValidationHelper.CheckInvalidCharacters(data.SecurityQuestionAnswer, "Security Question's Answer");
            }
            return result;
        }

        private string ValidateZip(RegistrationCompleteProfilePageViewModel data)
        {
            // Checks the page's own Zip rather than the data argument.
            return ValidationHelper.ZipValidator(this.Zip);
        }
    }
}
