/*
 * Drives the registration wizard page that collects a mailing address, a phone number and a short
 * purchase survey, then signs the user up and registers the product. The constructor takes the
 * parent view model's shared RegistrationData, subscribes to its own PropertyChanged, and fills
 * the survey and state lists in SetLists. Per-field validators and the model's IsValid are folded
 * into IsFormValid, which, with a selected purchase location and an idle worker, enables
 * NavigateForwardCommand. Executing that command marks the wizard busy and runs DoRegistrationWork
 * on a BackgroundWorker. OnRegistrationComplete then clears the busy flag and navigates to a
 * failure, opt-in or finished page.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using Intuit.Dalvevik.Map.Validation;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using UseCases.Registration.Helper;
using UseCases.Registration.Model;
using UseCases.Registration.Resources.Strings;
using System.Collections.Generic;

namespace UseCases.Registration.ViewModels.RegistrationPages
{
    public class RegistrationStepTwoPageViewModel : RegistrationWizardBase
    {
        #region data declarations

        /// <summary>
        /// The same RegistrationData instance as the parent view model's RegistrationInformation,
        /// so every address and survey edit made here lands directly in the parent's object rather
        /// than in a copy.
        /// </summary>
        private readonly RegistrationData _data;
        /// <summary>
        /// The constructor attaches its handlers once and the worker is reused. Its IsBusy flag is
        /// also what disables the forward command while a registration is running.
        /// </summary>
        private BackgroundWorker RegistrationWorker = new BackgroundWorker();
        /// <summary>
        /// Cached result of the last CheckRegistrationDataForError call. It is read by
        /// CanNavigateForwardExecute and exposed through IsFormValid.
        /// </summary>
        private bool m_isformValid;
        /// <summary>
        /// Built once in SetLists. Entry 0 is always an empty string, which stands for "no state
        /// chosen".
        /// </summary>
        private ObservableCollection<string> _states;
        /// <summary>
        /// Holds the phone text exactly as typed. It reaches _data.Phone only after
        /// ValidatePhoneNumber accepts it, so a rejected number stays here and never reaches the
        /// model.
        /// </summary>
        public string _phone;

        #endregion data declarations

        #region Properties

        #region Properties: RegistrationInformation
        public RegistrationData RegistrationInformation
        {
            get { return _data; }
        }
        #endregion Properties: RegistrationInformation

        #region Properties: IsFormValid
        /// <summary>
        /// Raises PropertyChanged only when the value actually flips. This keeps repeated validity
        /// checks from producing a stream of identical notifications.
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
        #endregion

        #region Properties: States
        /// <summary>
        /// Has no setter and raises no change notification, so the list must be complete by the
        /// time the constructor returns.
        /// </summary>
        public ObservableCollection<string> States { get { return _states; } }
        #endregion Properties: States

        #region Properties: Mailing Address Info

        /// <summary>
        /// Each address property reads and writes straight through to RegistrationInformation and
        /// raises PropertyChanged only on a real change. That notification also reaches
        /// OnDataPropertyChanged, which re-queries the forward command.
        /// </summary>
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
        /// Unlike the address fields, this is backed by the local _phone field, not by
        /// RegistrationInformation. The model is updated only from ValidatePhoneNumber.
        /// </summary>
        public string PhoneNumber
        {
            get { return _phone; }
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                    RaisePropertyChanged(() => PhoneNumber);
                }
            }
        }

        bool shouldShowUserPhoneNumber;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged. The
        /// constructor sets it once from the same new-user test that DoRegistrationWork uses to
        /// decide whether to call SignUpUser.
        /// </summary>
        public bool ShouldShowUserPhoneNumber
        {
            get { return shouldShowUserPhoneNumber; }
            set
            {
                shouldShowUserPhoneNumber = value;
                RaisePropertyChanged(() => ShouldShowUserPhoneNumber);
            }
        }

        #endregion Properties: Mailing Address Info

        #region Survey Properties

		/// <summary>
		/// A null value means no answer has been chosen. CanNavigateForwardExecute blocks
		/// navigation in that case rather than relying on a validator message.
		/// </summary>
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
		/// Both list properties pass through to _data without raising PropertyChanged. Their
		/// contents are assigned by SetLists during construction.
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

		/// <summary>
		/// Fills the survey answer lists, then builds the state list for the current country, and
		/// finally seeds State and PhoneNumber from the saved registration data. Because the
		/// PropertyChanged handler is already attached, the State and PhoneNumber assignments here
		/// run OnDataPropertyChanged during construction.
		/// </summary>
		private void SetLists()
		{
			// Read server info first - Server info, if available, will replace the default register info
			if (_data.SurveyQuestion != null)
			{
				// Every question is inspected, and a later question of the same type overwrites an
				// earlier one. Types other than 4 and 5 are ignored. If no type-5 question exists,
				// PurchaseLocations keeps whatever value _data already held.
				for (int i = 0; i < _data.SurveyQuestion.Length; i++ )
				{
                    if (_data.SurveyQuestion[i].QuestionType == 5)
                    {
                        // Purchase Location Question
                        _data.PurchaseLocations = _data.SurveyQuestion[i].AnswersList;
                    }
                    if (_data.SurveyQuestion[i].QuestionType == 4)
                    {
                        // PFM Question
                        _data.PFMList = _data.SurveyQuestion[i].AnswersList;
                    }
				}
			}
			else	// If Server info is gone some how, fall back to mock data
			{
				// The fallback answer IDs are fixed in code, while the visible texts come from
				// localized resources.
				_data.PurchaseLocations = new ObservableCollection<RegistrationData.SurveyAnswer>
					{
						new RegistrationData.SurveyAnswer { AnswerId = "101498", AnswerText = RegistrationResources.PurchaseLocation_Intuit },
						new RegistrationData.SurveyAnswer { AnswerId = "101499", AnswerText = RegistrationResources.PurchaseLocation_Costco },
						new RegistrationData.SurveyAnswer { AnswerId = "101500", AnswerText = RegistrationResources.PurchaseLocation_Walmart },
						new RegistrationData.SurveyAnswer { AnswerId = "101501", AnswerText = RegistrationResources.PurchaseLocation_Staples },
						new RegistrationData.SurveyAnswer { AnswerId = "101502", AnswerText = RegistrationResources.PurchaseLocation_BestBuy },
						new RegistrationData.SurveyAnswer { AnswerId = "101503", AnswerText = RegistrationResources.PurchaseLocation_Sams },
						new RegistrationData.SurveyAnswer { AnswerId = "101504", AnswerText = RegistrationResources.PurchaseLocation_OffMax },
						new RegistrationData.SurveyAnswer { AnswerId = "101505", AnswerText = RegistrationResources.PurchaseLocation_OffDepot },
						new RegistrationData.SurveyAnswer { AnswerId = "101506", AnswerText = RegistrationResources.PurchaseLocation_Target },
						new RegistrationData.SurveyAnswer { AnswerId = "101507", AnswerText = RegistrationResources.PurchaseLocation_Amazon },
						new RegistrationData.SurveyAnswer { AnswerId = "101508", AnswerText = RegistrationResources.PurchaseLocation_Other },
					};

				// Fallback entries all start unchecked. Unlike the purchase locations, their texts
				// are literal strings and not resources.
				_data.PFMList = new ObservableCollection<RegistrationData.SurveyAnswer>
					{
                    //QW25 values:
                        new RegistrationData.SurveyAnswer {IsChecked = false, AnswerId = "102416", AnswerText = "Quicken"},
                        new RegistrationData.SurveyAnswer {IsChecked = false, AnswerId = "102417", AnswerText = "Online Banking"},
                        new RegistrationData.SurveyAnswer {IsChecked = false, AnswerId = "102418", AnswerText = "Spreadsheet/Track by hand"},
                        new RegistrationData.SurveyAnswer {IsChecked = false, AnswerId = "102419", AnswerText = "Microsoft Money"},
                        new RegistrationData.SurveyAnswer {IsChecked = false, AnswerId = "102420", AnswerText = "Mint.com"},
                        new RegistrationData.SurveyAnswer {IsChecked = false, AnswerId = "102421", AnswerText = "Other"},
                        new RegistrationData.SurveyAnswer {IsChecked = false, AnswerId = "102422", AnswerText = "Not using any method"}
					};
			}
#endregion Survey Properties
            // Fill States List
            _states = new ObservableCollection<string>();
            // The blank first entry is added regardless of country. It is what State falls back to
            // when the saved value does not match the list.
            _states.Add("");

            // The country decides which list follows. When neither the US nor the Canada check is
            // true, the list contains only the blank entry.
            InsideQuicken.QMenu qMenu = new InsideQuicken.QMenu();
            if (qMenu.Country_US())
            {
                _states.Add(RegistrationResources.US_STATE_ALABAMA);
                _states.Add(RegistrationResources.US_STATE_ALASKA);
                _states.Add(RegistrationResources.US_STATE_ARKANSAS);
                _states.Add(RegistrationResources.US_STATE_AMERICAN_SAMOA);
                _states.Add(RegistrationResources.US_STATE_ARIZONA);
                _states.Add(RegistrationResources.US_STATE_CALIFORNIA);
                _states.Add(RegistrationResources.US_STATE_COLORADO);
                _states.Add(RegistrationResources.US_STATE_CONNECTICUT);
                _states.Add(RegistrationResources.US_STATE_COLUMBIA);
                _states.Add(RegistrationResources.US_STATE_DELAWARE);
                _states.Add(RegistrationResources.US_STATE_FLORIDA);
                _states.Add(RegistrationResources.US_STATE_FEDERATED_STATES_OF_MICRONESIA);
                _states.Add(RegistrationResources.US_STATE_GEORGIA);
                _states.Add(RegistrationResources.US_STATE_GUAM);
                _states.Add(RegistrationResources.US_STATE_HAWAII);
                _states.Add(RegistrationResources.US_STATE_IOWA);
                _states.Add(RegistrationResources.US_STATE_IDAHO);
                _states.Add(RegistrationResources.US_STATE_ILLINOIS);
                _states.Add(RegistrationResources.US_STATE_INDIANA);
                _states.Add(RegistrationResources.US_STATE_KANSAS);
                _states.Add(RegistrationResources.US_STATE_KENTUCKY);
                _states.Add(RegistrationResources.US_STATE_LOUISIANA);
                _states.Add(RegistrationResources.US_STATE_MASSACHUSETTS);
                _states.Add(RegistrationResources.US_STATE_MARYLAND);
                _states.Add(RegistrationResources.US_STATE_MAINE);
                _states.Add(RegistrationResources.US_STATE_MARSHALL_ISLANDS);
                _states.Add(RegistrationResources.US_STATE_MICHIGAN);
                _states.Add(RegistrationResources.US_STATE_MINNESOTA);
                _states.Add(RegistrationResources.US_STATE_MISSOURI);
                _states.Add(RegistrationResources.US_STATE_NORTHERN_MARIANA_ISLANDS);
                _states.Add(RegistrationResources.US_STATE_MISSISSIPPI);
                _states.Add(RegistrationResources.US_STATE_MONTANA);
                _states.Add(RegistrationResources.US_STATE_NORTH_CAROLINA);
                _states.Add(RegistrationResources.US_STATE_NORTH_DAKOTA);
                _states.Add(RegistrationResources.US_STATE_NEBRASKA);
                _states.Add(RegistrationResources.US_STATE_NEW_HAMPSHIRE);
                _states.Add(RegistrationResources.US_STATE_NEW_JERSEY);
                _states.Add(RegistrationResources.US_STATE_NEW_MEXICO);
                _states.Add(RegistrationResources.US_STATE_NEVADA);
                _states.Add(RegistrationResources.US_STATE_NEW_YORK);
                _states.Add(RegistrationResources.US_STATE_OHIO);
                _states.Add(RegistrationResources.US_STATE_OKLAHOMA);
                _states.Add(RegistrationResources.US_STATE_OREGON);
                _states.Add(RegistrationResources.US_STATE_PENNSYLVANIA);
                _states.Add(RegistrationResources.US_STATE_PUERTO_RICO);
                _states.Add(RegistrationResources.US_STATE_PALAU);
                _states.Add(RegistrationResources.US_STATE_RHODE_ISLAND);
                _states.Add(RegistrationResources.US_STATE_SOUTH_CAROLINA);
                _states.Add(RegistrationResources.US_STATE_SOUTH_DAKOTA);
                _states.Add(RegistrationResources.US_STATE_TENNESSEE);
                _states.Add(RegistrationResources.US_STATE_TEXAS);
                _states.Add(RegistrationResources.US_STATE_UTAH);
                _states.Add(RegistrationResources.US_STATE_VIRGINIA);
                _states.Add(RegistrationResources.US_STATE_VIRGIN_ISLANDS);
                _states.Add(RegistrationResources.US_STATE_VERMONT);
                _states.Add(RegistrationResources.US_STATE_WASHINGTON);
                _states.Add(RegistrationResources.US_STATE_WISCONSIN);
                _states.Add(RegistrationResources.US_STATE_WEST_VIRGINIA);
                _states.Add(RegistrationResources.US_STATE_WYOMING);
            }
            else if (qMenu.Country_CA())
            {
                _states.Add(RegistrationResources.CAN_STATE_ALBERTA);
                _states.Add(RegistrationResources.CAN_STATE_BRITISH_COLUMBIA);
                _states.Add(RegistrationResources.CAN_STATE_MANITOBA);
                _states.Add(RegistrationResources.CAN_STATE_NEW_BRUNSWICK);
                _states.Add(RegistrationResources.CAN_STATE_NEWFOUNDLAND_AND_LABRADOR);
                _states.Add(RegistrationResources.CAN_STATE_NOVA_SCOTIA);
                _states.Add(RegistrationResources.CAN_STATE_NORTHWEST_TERRITORIES);
                _states.Add(RegistrationResources.CAN_STATE_NUNAVUT);
                _states.Add(RegistrationResources.CAN_STATE_ONTARIO);
                _states.Add(RegistrationResources.CAN_STATE_PRINCE_EDWARD_ISLAND);
                _states.Add(RegistrationResources.CAN_STATE_QUEBEC);
                _states.Add(RegistrationResources.CAN_STATE_SASKATCHEWAN);
                _states.Add(RegistrationResources.CAN_STATE_YUKON);
            }

            // Resets an unknown or missing saved state to the blank entry. For example, a saved
            // Canadian province under a US list fails Contains, so State becomes the empty string,
            // and _data.State becomes the empty string through the pass-through setter.
            if (_data.State == null || !_states.Contains(_data.State))
            {
                State = _states[0];
            }

            // Restores a saved state that is in the list. After the reset above, _data.State is
            // the empty string, which is in the list, so this reassigns the same value and the
            // setter raises nothing.
            if (_states.Contains(_data.State))
                State = _data.State;

            // Seeds the local phone field from the model. The value stays unvalidated until the
            // PhoneNumber validator runs.
            PhoneNumber = _data.Phone;
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vm">View model for the entire registration wizard, most business logic for registration process is inside here</param>
        public RegistrationStepTwoPageViewModel(RegistrationViewModel vm)
            : base(vm)
        {
            ViewModelMain.RestrictClosingQuicken(true);
            // Must be assigned before SetLists, which dereferences _data throughout.
            _data = vm.RegistrationInformation;
            // Subscribed before SetLists so that the initial State and PhoneNumber assignments go
            // through OnDataPropertyChanged. That handler dereferences NavigateForwardCommand, so
            // the command must already exist by the time these assignments run.
            PropertyChanged += OnDataPropertyChanged;
            SetLists();

            // The handlers are attached only here, so each RunWorkerAsync call runs
            // DoRegistrationWork and then OnRegistrationComplete exactly once.
            RegistrationWorker.DoWork += DoRegistrationWork;
            RegistrationWorker.RunWorkerCompleted += OnRegistrationComplete;

            vm.DialogTitle = RegistrationResources.RegisterQuickenPageLabel;
            // The phone field is shown only to new users, meaning the user has neither a
            // pre-existing account nor an existing sign-in.
            ShouldShowUserPhoneNumber = !ViewModelMain.PreExistingAccount && !ViewModelMain.ExistingUserSignIn;
        }

        #endregion Constructors 

        /// <summary>
        /// Runs on the BackgroundWorker thread. A new user is signed up before the product is
        /// registered; existing or signed-in users only register the product. A failed sign-up or
        /// registration stops here, so the survey calls cannot clear its SignUpFailed.
        /// </summary>
        private void DoRegistrationWork(object sender, DoWorkEventArgs e)
        {
            if (ViewModelMain.PreExistingAccount || ViewModelMain.ExistingUserSignIn)
            {
                if (!ViewModelMain.RegisterProduct())
                    return;
            }
            else
            {
                // Because || short-circuits, RegisterProduct is never attempted when SignUpUser
                // returns false.
                if (!ViewModelMain.SignUpUser() || !ViewModelMain.RegisterProduct())
                    return;
            }

            // Read survey info

            if (_data.SurveyQuestion == null)
                ViewModelMain.ReadSurveyInfo();

            // Survey questions are fetched only if none were loaded earlier; then the answers are
            // sent. An exception thrown anywhere in this method is caught by BackgroundWorker and
            // surfaces as Error in OnRegistrationComplete instead of crashing the worker thread.
            ViewModelMain.UpdateSurvey(); // Send the survey
        }

        /// <summary>
        /// Raised by BackgroundWorker through the synchronization context that was current when
        /// RunWorkerAsync was called. That context is normally the UI thread that executed the
        /// forward command.
        /// </summary>
        private void OnRegistrationComplete(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // Cleared before choosing the next page, so the busy state ends on both the success
            // path and the failure path.
            ViewModelMain.IsBusy = false;

            RegistrationWizardBase nextPage = null;
            // The user is marked as registered only when the background work and sign-up did not
            // fail. Canada and the DeluxeGoldMasterVersion build skip the mobile opt-in page.
            if (runWorkerCompletedEventArgs.Error != null || ViewModelMain.SignUpFailed)
            {
                nextPage = new RegistrationSignInFailedPageViewModel(ViewModelMain);
            }
            else
            {
                // Recorded only on the success path, so a failed sign-up or a thrown exception
                // never marks the user as registered.
                ViewModelMain.Vault.SetUserAsRegistered(true);
                nextPage = ViewModelMain.CountryIsCanada || ViewModelMain.MenuInterface.DeluxeGoldMasterVersion() ? 
                    (RegistrationWizardBase)new RegistrationYouAreDonePageViewModel(ViewModelMain) :
                    new RegistrationMobileOptPageViewModel(ViewModelMain);
            }

            // Passes this page as the page being left. The worker completes only once, so
            // navigation happens once per forward execution.
            ViewModelMain.NavigateForward(nextPage, this);
        }

        #region Commands

        public DelegateCommand NavigateForwardCommand { get; private set; }
        public DelegateCommand PrivacyPolicyLinkCommand { get; private set; }
        #endregion Commands
        #region Command Execution

        /// <summary>
        /// The checks run in order. A running worker or a missing purchase location returns false
        /// before any validation work is done. Otherwise validity is recomputed on each query, and
        /// a changed IsFormValid raises PropertyChanged, which reaches OnDataPropertyChanged.
        /// </summary>
        public bool CanNavigateForwardExecute()
        {
            if (RegistrationWorker.IsBusy)
                return false;
            if (SelectedPurchaseLocation == null)
                return false;
            CheckRegistrationDataForError();
            return IsFormValid;
        }

        /// <summary>
        /// Sets the busy flag before starting the worker. RunWorkerAsync throws
        /// InvalidOperationException if the worker is already running, and the IsBusy check in
        /// CanNavigateForwardExecute is what keeps the command from reaching that point.
        /// </summary>
        private void OnNavigateForwardExecuted()
        {
            ViewModelMain.IsBusy = true;
            RegistrationWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Always false, so this page never offers a cancel.
        /// </summary>
        protected override bool CanCancelExecute()
        {
            return false;
        }

        /// <summary>
        /// Opens a local HTML page in a popup parented to whichever window is currently in the
        /// foreground.
        /// </summary>
        private void OnPrivacyPolicyLinkExecuted()
        {
            InsideQuicken.CAuthInterface authI = new InsideQuicken.CAuthInterface();
            IntPtr parentHandle = ObviLio.Helpers.NativeMethodsHelper.GetForegroundWindow();
            authI.InvokeHTMLPopUp("IAM_PrivacyPolicy.htm", parentHandle);
        }

        public bool CanPrivacyPolicyLinkExecute()
        {
            return true;
        }

        #endregion Command Execution
        #region Commands Initialization

        /// <summary>
        /// Override hook that builds the commands. NavigateForwardCommand must be created before
        /// any property change on this view model is raised, because OnDataPropertyChanged uses it
        /// unconditionally.
        /// </summary>
        protected override void InitializeWizardViewModel()
        {
            InitializeCommandsAndRequests();
        }

        private void InitializeCommandsAndRequests()
        {
            NavigateForwardCommand = new DelegateCommand(OnNavigateForwardExecuted, CanNavigateForwardExecute);
            PrivacyPolicyLinkCommand = new DelegateCommand(OnPrivacyPolicyLinkExecuted, CanPrivacyPolicyLinkExecute);
        }
        #endregion Commands Initialization

        #region Property Changed Handlers

        /// <summary>
        /// Runs for every property change raised by this view model. Only the "Error" notification
        /// triggers a full recheck of the data.
        /// </summary>
        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Error")
                CheckRegistrationDataForError();

            //This is intentionally here instead of within above if block. Because data base validation also 
            // used for navigation validation.
            NavigateForwardCommand.RaiseCanExecuteChanged();
        }
        #endregion Property Changed Handlers
        /// <summary>
        /// Both layers must pass: the model's own IsValid and an empty or whitespace aggregate
        /// Error from the registered property validators. If the model is invalid, Error is not
        /// consulted and IsFormValid is false.
        /// </summary>
        private void CheckRegistrationDataForError()
        {
            if (_data.IsValid() )
            {
                IsFormValid = String.IsNullOrWhiteSpace(Error);
            }
            else
                IsFormValid = false;
        }
        /// <summary>
        /// Registers one validator per bound property, each keyed by the same property name it
        /// reports under. The method is sealed, so subclasses cannot change this set.
        /// </summary>
        protected sealed override void InitializePropertyValidators()
        {
            PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "FirstName",
                new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
                    ValidateFName
                }, "FirstName"));

            PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "LastName",
                new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
                    ValidateLName
                }, "LastName"));

            PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "Address",
                new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
                    ValidateAddress
                }, "Address"));

            PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "City",
                new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
                    ValidateCity
                }, "City"));

            PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "State",
                new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
                    ValidateState
                }, "State"));

            PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "Zip",
                new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
                    ValidateZip
                }, "Zip"));

			PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "SelectedPurchaseLocation",
				new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
					ValidateSelectedPurchaseLocation
				}, "SelectedPurchaseLocation"));

			PropertyValidators.Add(new PropertyValidator<RegistrationStepTwoPageViewModel>(this, "PhoneNumber",
				new List<Func<RegistrationStepTwoPageViewModel, string>>
                {
					ValidatePhoneNumber
				}, "PhoneNumber"));
		}

		/// <summary>
		/// Some of these wrappers read through the passed view model and others read _data
		/// directly. Both give the same values, because the address properties are pass-throughs to
		/// _data.
		/// </summary>
		private string ValidateFName(RegistrationStepTwoPageViewModel data)
		{
			return ValidationHelper.FNameValidator(data.FirstName);
		}

		private string ValidateLName(RegistrationStepTwoPageViewModel data)
		{
			return ValidationHelper.LNameValidator(_data.LastName);
		}

		private string ValidateAddress(RegistrationStepTwoPageViewModel data)
		{
			return ValidationHelper.AddressValidator(_data.Address);
		}

		private string ValidateCity(RegistrationStepTwoPageViewModel data)
		{
			return ValidationHelper.CityValidator(_data.City);
		}

		private string ValidateState(RegistrationStepTwoPageViewModel data)
		{
			return ValidationHelper.StateValidator(data.State);
		}

        private string ValidateZip(RegistrationStepTwoPageViewModel data)
        {
            return ValidationHelper.ZipValidator(_data.Zip);
        }

		/// <summary>
		/// A null selection returns no message here, since the missing choice is enforced by
		/// CanNavigateForwardExecute. A chosen answer must have an AnswerId between 1 and 256
		/// characters.
		/// </summary>
		private string ValidateSelectedPurchaseLocation(RegistrationStepTwoPageViewModel data)
		{
			if (data.SelectedPurchaseLocation == null)
				return "";
			return ValidationHelper.TextLengthValidation(data.SelectedPurchaseLocation.AnswerId, "Selected Purchase Location", 1, 256);
		}

		/// <summary>
		/// The helper takes the number by ref and may hand back a rewritten value in strData. Only
		/// when it returns no message is that value stored in _data.Phone, so the model never holds
		/// a rejected number.
		/// </summary>
		private string ValidatePhoneNumber(RegistrationStepTwoPageViewModel data)
		{
			string strData = data.PhoneNumber;
			string validationResult = ValidationHelper.PhoneNumberValidator(ref strData);

            if (String.IsNullOrEmpty(validationResult))
            {
                _data.Phone = strData;
            }

			return validationResult;
		}

    }
}
