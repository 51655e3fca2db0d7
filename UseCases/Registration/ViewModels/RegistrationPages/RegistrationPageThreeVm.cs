/*
 * Drives the personal-details page of the registration wizard: name, address, state or province,
 * ZIP, phone, and the purchase-location and money-tracking survey answers. Most bound properties
 * read and write straight through to the shared RegistrationData record. The phone is held in its
 * own field and reaches the record, digits only, when its validator runs. Any property change
 * re-queries the forward command, which is enabled only when no registration is running, a
 * purchase location is chosen, the record reports itself valid and the page has no validation
 * error. Executing it runs registration and the survey update on a BackgroundWorker, and the
 * completion handler moves to either the done page or the sign-in-failed page.
 */
using InsideQuicken;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Intuit.Dalvevik.Map.Commanding;
using Intuit.Dalvevik.Map.Validation;
using ObviLio.Helpers;
using UseCases.Registration.Helper;
using UseCases.Registration.Model;
using UseCases.Registration.ViewModels.RegistrationPages;
using UseCases.Registration;


namespace UseCases.Registration.ViewModels.RegistrationPages
{
    /// <summary>
    /// Each instance is built with the wizard's main view model and uses that model for navigation,
    /// busy status, the dialog title and the sign-up result.
    /// </summary>
    public class RegistrationPageThreeVm : RegistrationWizardBase
    {
        /// <summary>
        /// Taken from the main view model's RegistrationInformation in the constructor; every page
        /// property except PhoneNumber reads and writes through it.
        /// </summary>
        readonly RegistrationData _data;
        /// <summary>
        /// Cached result of the last CheckRegistrationDataForError call.
        /// </summary>
        bool m_isformValid;

        /// <summary>
        /// Runs the network registration off the UI thread; its IsBusy flag also disables the
        /// forward command while a run is in progress.
        /// </summary>
        private BackgroundWorker RegistrationWorker = new BackgroundWorker();

        ObservableCollection<string> _states;
        /// <summary>
        /// Holds the phone exactly as typed; the record's Phone only receives the normalized
        /// digits, or null, when ValidatePhoneNumber runs.
        /// </summary>
        public string _phone;

        public RegistrationPageThreeVm(RegistrationViewModel vm) : base(vm)
        {
            _data = vm.RegistrationInformation;
            // The page listens to its own property changes, so each edit, and any change to Error,
            // re-evaluates the forward command.
            PropertyChanged += OnDataPropertyChanged;

            // SetLists also seeds State and PhoneNumber from the record, which raises change
            // notifications through the handler just attached.
            SetLists();

            RegistrationWorker.DoWork += DoRegistrationWork;
            RegistrationWorker.RunWorkerCompleted += OnRegistrationComplete;
            // Sets the shared dialog caption to this page's label as soon as the page is built.
            vm.DialogTitle = Resources.Strings.RegistrationResources.RegisterQuickenPageLabel;
        }

        #region UI Properties

        public RegistrationData RegistrationInformation
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Raises a change notification only when the value actually flips, so repeated calls to
        /// CheckRegistrationDataForError with the same outcome stay silent.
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

        #region On this page
        public ObservableCollection<string> States
        {
            get
            {
                return _states;
            }
        }

        public string FirstName
        {
            get
            {
                return RegistrationInformation.FirstName;
            }
            set
            {
                if (RegistrationInformation.FirstName != value)
                {
                    RegistrationInformation.FirstName = value;
                    RaisePropertyChanged(() => FirstName);
                }
            }
        }

        public string LastName
        {
            get
            {
                return RegistrationInformation.LastName;
            }
            set
            {
                if (RegistrationInformation.LastName != value)
                {
                    RegistrationInformation.LastName = value;
                    RaisePropertyChanged(() => LastName);
                }
            }
        }

        public string Address
        {
            get
            {
                return RegistrationInformation.Address;
            }
            set
            {
                if (RegistrationInformation.Address != value)
                {
                    RegistrationInformation.Address = value;
                    RaisePropertyChanged(() => Address);
                }
            }
        }

        public string City
        {
            get
            {
                return RegistrationInformation.City;
            }
            set
            {
                if (RegistrationInformation.City != value)
                {
                    RegistrationInformation.City = value;
                    RaisePropertyChanged(() => City);
                }
            }
        }

        public string State
        {
            get
            {
                return RegistrationInformation.State;
            }
            set
            {
                if (RegistrationInformation.State != value)
                {
                    RegistrationInformation.State = value;
                    RaisePropertyChanged(() => State);
                }
            }
        }

        public string Zip
        {
            get
            {
                return RegistrationInformation.Zip;
            }
            set
            {
                if (RegistrationInformation.Zip != value)
                {
                    RegistrationInformation.Zip = value;
                    RaisePropertyChanged(() => Zip);
                }
            }
        }

        /// <summary>
        /// Unlike the other fields, this one is not backed by the record, so setting it alone
        /// leaves RegistrationData.Phone unchanged until validation copies it over.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return _phone; 
            }
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                    RaisePropertyChanged(() => PhoneNumber);
                }
            }
        }

        public RegistrationData.SurveyAnswer SelectedPurchaseLocation
        {
            get
            {
                return RegistrationInformation.SelectedPurchaseLocation;
            }
            set
            {
                if (RegistrationInformation.SelectedPurchaseLocation != value)
                {
                    RegistrationInformation.SelectedPurchaseLocation = value;
                    RaisePropertyChanged(() => SelectedPurchaseLocation);
                }
            }
        }

        /// <summary>
        /// Both survey lists are exposed straight from the record; the setters replace the record's
        /// collection without raising a change notification.
        /// </summary>
        public ObservableCollection<RegistrationData.SurveyAnswer> PFMList
        {
            get { return _data.PFMList; }
            set { _data.PFMList = value; }
        }

        public ObservableCollection<RegistrationData.SurveyAnswer> PurchaseLocations
        {
            get { return _data.PurchaseLocations; }
            set { _data.PurchaseLocations = value; }
        }
        #endregion

        /// <summary>
        /// Fills the survey lists and the state picker, then aligns State and PhoneNumber with the
        /// record. Survey answers come from the record's SurveyQuestion array when it is present;
        /// otherwise built-in fallback lists are used.
        /// </summary>
        private void SetLists()
        {
            if (_data.SurveyQuestion != null)
            {
                for (int i = 0; i < _data.SurveyQuestion.Length; i++)
                {
                    // Questions are matched only by QuestionType. If several share a type, the
                    // last one in the array wins, and a type that never appears leaves that list
                    // as it was.
                    if (_data.SurveyQuestion[i].QuestionType == 5)
                    {
                        _data.PurchaseLocations = _data.SurveyQuestion[i].AnswersList;
                    }

                    if (_data.SurveyQuestion[i].QuestionType == 4)
                    {
                        _data.PFMList = _data.SurveyQuestion[i].AnswersList;
                    } 
                }
            }
            else
            {
                // Used only when no survey questions were loaded; both fallback lists carry fixed
                // answer ids, and the money-tracking answers all start unchecked.
                this._data.PurchaseLocations = new ObservableCollection<RegistrationData.SurveyAnswer>()
                {
                    new RegistrationData.SurveyAnswer(){AnswerId = "101498", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Intuit}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101499", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Costco}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101500", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Walmart}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101501", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Staples}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101502", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_BestBuy}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101503", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Sams},
                    new RegistrationData.SurveyAnswer(){AnswerId = "101504", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_OffMax}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101505", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_OffDepot}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101506", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Target}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101507", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Amazon}, 
                    new RegistrationData.SurveyAnswer(){AnswerId = "101508", AnswerText = Resources.Strings.RegistrationResources.PurchaseLocation_Other} 
                };
                
                _data.PFMList = new System.Collections.ObjectModel.ObservableCollection<RegistrationData.SurveyAnswer>()
                {
                    new RegistrationData.SurveyAnswer(){IsChecked = false, AnswerId = "102416", AnswerText = "Quicken"}, 
                    new RegistrationData.SurveyAnswer(){IsChecked = false, AnswerId = "102417", AnswerText = "Online Banking"},
                    new RegistrationData.SurveyAnswer(){IsChecked = false, AnswerId = "102418", AnswerText = "Spreadsheet/Track by hand"},
                    new RegistrationData.SurveyAnswer(){IsChecked = false, AnswerId = "102419", AnswerText = "Microsoft Money"},
                    new RegistrationData.SurveyAnswer(){IsChecked = false, AnswerId = "102420", AnswerText = "Mint.com"},
                    new RegistrationData.SurveyAnswer(){IsChecked = false, AnswerId = "102421", AnswerText = "Other"},
                    new RegistrationData.SurveyAnswer(){IsChecked = false, AnswerId = "102422", AnswerText = "Not using any method"}
                };
            }

            _states = new ObservableCollection<string>();

            #region State
            //sets the state and display pickers 
            _states.Add("");
            // The first entry is always an empty string, which serves as the no-selection value.
            // The country check picks the US list or the Canadian list; for any other country only
            // that empty entry remains.
            var country = new InsideQuicken.QMenu();

            if (country.Country_US())
            {
                //Added US states
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_ALABAMA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_ALASKA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_ARKANSAS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_AMERICAN_SAMOA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_ARIZONA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_CALIFORNIA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_COLORADO);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_CONNECTICUT);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_COLUMBIA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_DELAWARE);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_FLORIDA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_FEDERATED_STATES_OF_MICRONESIA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_GEORGIA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_GUAM);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_HAWAII);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_IOWA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_IDAHO);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_ILLINOIS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_INDIANA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_KANSAS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_KENTUCKY);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_LOUISIANA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MASSACHUSETTS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MARYLAND);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MAINE);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MARSHALL_ISLANDS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MICHIGAN);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MINNESOTA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MISSOURI);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NORTHERN_MARIANA_ISLANDS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MISSISSIPPI);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_MONTANA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NORTH_CAROLINA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NORTH_DAKOTA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NEBRASKA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NEW_HAMPSHIRE);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NEW_JERSEY);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NEW_MEXICO);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NEVADA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_NEW_YORK);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_OHIO);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_OKLAHOMA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_OREGON);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_PENNSYLVANIA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_PUERTO_RICO);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_PALAU);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_RHODE_ISLAND);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_SOUTH_CAROLINA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_SOUTH_DAKOTA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_TENNESSEE);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_TEXAS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_UTAH);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_VIRGINIA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_VIRGIN_ISLANDS);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_VERMONT);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_WASHINGTON);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_WISCONSIN);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_WEST_VIRGINIA);
                _states.Add(Resources.Strings.RegistrationResources.US_STATE_WYOMING);
            }
            else if (country.Country_CA())
            {
                //List of Canada Provinces
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_ALBERTA);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_BRITISH_COLUMBIA);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_MANITOBA);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_NEW_BRUNSWICK);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_NEWFOUNDLAND_AND_LABRADOR);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_NOVA_SCOTIA);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_NORTHWEST_TERRITORIES);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_NUNAVUT);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_ONTARIO);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_PRINCE_EDWARD_ISLAND);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_QUEBEC);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_SASKATCHEWAN);
                _states.Add(Resources.Strings.RegistrationResources.CAN_STATE_YUKON);
            }
            
            // A missing or unlisted saved state falls back to the empty first entry. Because the
            // State setter writes through to the record, _data.State then becomes "", which the
            // next check finds in the list. Example: a province saved while the Canadian list was
            // shown is replaced by "" when the US list is built.
            if (_data.State == null || !_states.Contains(_data.State))
            {
                State = _states[0];
            }

            // Reassigning the same value raises no notification, because the setter compares
            // before writing.
            if (_states.Contains(_data.State))
            {
                State = _data.State;
            }

            // Copies the stored digits into the page's own phone field; until this runs,
            // PhoneNumber is null.
            PhoneNumber = _data.Phone;
           
            #endregion
        }

        /// <summary>
        /// The three commands are created only when this override runs; until then
        /// NavigateForwardCommand and the others are null.
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        private void InitializeCommandsAndRequests()
        {
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            CancelWindowCommand = new DelegateCommand(OnCancelCommmandExecuted, CanCancelExecute);
            PrivacyPolicyLinkCommand = new DelegateCommand(OnPrivacyPolicyLinkExecuted, CanPrivacyPolicyLinkExecute);
        }

        /// <summary>
        /// Runs on a worker thread. The survey is sent only when RegisterUser returns true; a
        /// failed registration skips it, and the outcome is read afterwards from SignUpFailed.
        /// </summary>
        private void DoRegistrationWork(object sender, DoWorkEventArgs e)
        {
            if (ViewModelMain.RegisterUser())
            {
                ViewModelMain.UpdateSurvey();
            }
        }

        /// <summary>
        /// BackgroundWorker raises this after DoRegistrationWork returns, on the thread that
        /// started the worker when that thread has a synchronization context, so it can switch
        /// pages. It clears the busy flag first, then picks the next page from SignUpFailed rather
        /// than from RegisterUser's return value.
        /// </summary>
        private void OnRegistrationComplete(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            ViewModelMain.IsBusy = false;
            RegistrationWizardBase page = null;

            // SignUpFailed is read from the main view model after the worker finishes, so whatever
            // RegisterUser left there decides the branch.
            if (!ViewModelMain.SignUpFailed)
            {
                // Only a successful sign-up is recorded in the vault.
                ViewModelMain.Vault.SetUserAsRegistered(true);
                page = new RegistrationPageYouAreDoneVm(ViewModelMain);
            }
            else
            {
                page = new RegistrationPageSignInFailed(ViewModelMain);

            }

            ViewModelMain.NavigateForward(page, this);
        }

        #endregion

        #region commands

        public DelegateCommand CancelWindowCommand { get; private set; }
        public DelegateCommand NavigateForwardCommand { get; private set; }
        public DelegateCommand PrivacyPolicyLinkCommand { get; private set; }

        /// <summary>
        /// Checked in order: a running registration or a missing purchase location disables the
        /// button without validating. Otherwise validation runs and its result is returned.
        /// Example: every field valid but no purchase location chosen gives false, and IsFormValid
        /// is not touched.
        /// </summary>
        public bool CanNavigateForwardExecute()
        {
            if (RegistrationWorker.IsBusy)
            {
                return false;
            }
            if (SelectedPurchaseLocation == null)
            {
                return false;
            }
            // This call may change IsFormValid. Its notification reaches OnDataPropertyChanged,
            // which raises CanExecuteChanged again; evaluating again with the same data leaves the
            // value unchanged and raises nothing.
            CheckRegistrationDataForError();
            return IsFormValid;
        }

        /// <summary>
        /// Sets IsBusy before starting the worker; OnRegistrationComplete is where it is cleared.
        /// </summary>
        private void OnNavigateForwardExecuted()
        {
            ViewModelMain.IsBusy = true;
            RegistrationWorker.RunWorkerAsync();
        }

        private bool CanCancelExecute()
        {
            return true;
        }

        /// <summary>
        /// Cancel is always available, even while the worker is running; it hands off entirely to
        /// the main view model.
        /// </summary>
        private void OnCancelCommmandExecuted()
        {
            ViewModelMain.CancelWindow();
        }

        
        /// <summary>
        /// Shows the privacy policy page through the native interface, parented to whichever window
        /// currently has the foreground.
        /// </summary>
        private void OnPrivacyPolicyLinkExecuted()
        {
            CAuthInterface CAuth = new InsideQuicken.CAuthInterface();
            IntPtr window = NativeMethodsHelper.GetForegroundWindow();

            CAuth.InvokeHTMLPopUp("IAM_PrivacyPolicy.htm", window);
        }

        public bool CanPrivacyPolicyLinkExecute()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Handles every property change on this page. Only an Error change forces a fresh validity
        /// check; all others just ask the view to re-query CanNavigateForwardExecute, which
        /// validates anyway.
        /// </summary>
        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Error")
            {
                CheckRegistrationDataForError();
            }
            
            NavigateForwardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The form is valid only when the record's own IsValid check passes and this page's Error
        /// text is empty or whitespace. If the record fails, Error is not consulted.
        /// </summary>
        private void CheckRegistrationDataForError()
        {
            if (_data.IsValid())
            {
                IsFormValid = String.IsNullOrWhiteSpace(Error);
            }
            else
            {
                IsFormValid = false;
            }
        }

        #region validations

        /// <summary>
        /// Registers one validator for each bound property, passing the property name as a string,
        /// so renaming a property means updating its entry here too. The local validators return an
        /// empty string when there is no error and message text otherwise.
        /// </summary>
        protected override sealed void InitializePropertyValidators()
        {
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "FirstName", new List<Func<RegistrationPageThreeVm, string>> { ValidateFName }, "FirstName"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "LastName", new List<Func<RegistrationPageThreeVm, string>> { ValidateLName }, "LastName"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "Address", new List<Func<RegistrationPageThreeVm, string>> { ValidateAddress }, "Address"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "City", new List<Func<RegistrationPageThreeVm, string>> { ValidateCity }, "City"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "State", new List<Func<RegistrationPageThreeVm, string>> { ValidateState }, "State"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "Zip", new List<Func<RegistrationPageThreeVm, string>> { ValidateZip }, "Zip"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "SelectedPurchaseLocation", new List<Func<RegistrationPageThreeVm, string>> { ValidateSelectedPurchaseLocation }, "SelectedPurchaseLocation"));
            PropertyValidators.Add(new PropertyValidator<RegistrationPageThreeVm>(this, "PhoneNumber", new List<Func<RegistrationPageThreeVm, string>> { ValidatePhoneNumber }, "PhoneNumber"));
            
        }

        private string ValidateFName(RegistrationPageThreeVm data)
        {
            return ValidationHelper.FNameValidator(data.FirstName);
        }

        private string ValidateLName(RegistrationPageThreeVm data)
        {
            return ValidationHelper.LNameValidator(_data.LastName);
        }

        private string ValidateAddress(RegistrationPageThreeVm data)
        {
            return ValidationHelper.AddressValidator(_data.Address);
        }

        private string ValidateCity(RegistrationPageThreeVm data)
        {
            return ValidationHelper.CityValidator(_data.City);
        }

        private string ValidateState(RegistrationPageThreeVm data)
        {            
            return ValidationHelper.StateValidator(data.State); 
        }

        private string ValidateZip(RegistrationPageThreeVm data)
        {
            return ValidationHelper.ZipValidator(_data.Zip);
        }

        /// <summary>
        /// No selection counts as valid here, because the forward command blocks that case
        /// separately. A chosen answer's id is passed to the length check with bounds 1 and 256.
        /// </summary>
        private string ValidateSelectedPurchaseLocation(RegistrationPageThreeVm data)
        {
            if (data.SelectedPurchaseLocation == null)
            {
                return "";
            }

            return ValidationHelper.TextLengthValidation(data.SelectedPurchaseLocation.AnswerId, "Selected Purchase Location", 1, 256);
        }

        /// <summary>
        /// Validation is also the point where the typed phone reaches the record. Empty input
        /// clears RegistrationData.Phone to null and is accepted, a match stores the digits, and a
        /// non-match leaves the record's previous Phone in place.
        /// </summary>
        private string ValidatePhoneNumber(RegistrationPageThreeVm data)
        {
            if (data.PhoneNumber == null || data.PhoneNumber == string.Empty)
            {
                _data.Phone = null;
                return "";
            }

            // Accepts an optional +1 or 1 prefix, an area code with optional parentheses, and
            // groups of 3, 3 and 4 digits, each separated by an optional dash, dot or space. The
            // three digit groups are captured for normalization.
            Regex isnumber = new Regex(@"^(?:\+?1[-. ]?)?\(?([0-9]{3})\)?[-. ]?([0-9]{3})[-. ]?([0-9]{4})$");

            if (isnumber.IsMatch(data.PhoneNumber))
            {
                // Keeps only the captured groups. Example: "+1 (555) 123-4567" matches with groups
                // 555, 123 and 4567 and is stored as "5551234567".
                _data.Phone = isnumber.Replace(data.PhoneNumber, "$1$2$3");
                return "";
            }
            else
            {
                return "enter valid phone number +1 xxx xxx xxxx or (xxx) xxx xxxx or xxxxxxxxxx";
            }
        }
        #endregion
    }
}
