/*
 * Keeps the registration form's state in private fields behind properties, and most setters report
 * changes through the inherited RaisePropertyChanged with a lambda naming the property.
 * FillSignupRequestInternal copies the account, email, phone, name and address values into a new
 * SignUpRequest. GetSignUpRequest adds the security level and challenge question on top of it,
 * while GetRegistrationRequest returns it as is. GetSignUpRequestWithBasicInformation builds a
 * smaller request of its own from the user name, password, email and challenge question only.
 * IsValid and AreAddressFieldsValid read the same fields but apply different rules to empty
 * strings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Security;

using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Helpers;
using UseCases.Registration.Resources.Strings;
using Intuit.Dalvevik.Services.Authentication;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace UseCases.Registration.Model
{
    /// <summary>
    /// Holds the registration form values and the survey answers, and builds the SignUpRequest sent
    /// to the account service. Survey list properties and the survey info do not raise change
    /// notifications.
    /// </summary>
    public class RegistrationData : ViewModelBase
    {
        private string _selectedSecurityQuestion;

        /// <summary>
        /// The four SecureString fields hold the instance passed to the setter. Nothing in this
        /// class disposes or clears them.
        /// </summary>
        private SecureString _password;
        private SecureString _confpassword;
        private SecureString _vaultpassword;
        private SecureString _vaultconfpassword;

        private string _email;
        private string _userName;
        private string _userId;
        private string _sqanswer;     

        private string _firstName;
        private string _lastName;
        private string _address;
        private string _phone;
        private string _city;
        private string _state;
        private string _zip;

        /// <summary>
        /// Survey flags set from check boxes. None of the builder methods below copies them into a
        /// request.
        /// </summary>
        private bool _quicken;
        private bool _mint;
        private bool _onlineBanking;
        private bool _spreadsheet;
        private bool _paper;
        private bool _msMoney;
        private bool _other;
        private bool _none;
        private bool _issynch;
        
        /// <summary>
        /// Survey selections and lists are kept only for the form. None of them is sent in a
        /// SignUpRequest built here.
        /// </summary>
        private SurveyAnswer _selectedLocation;
        private SurveyGetInfo _surveyGetInfo;
        private ObservableCollection<SurveyAnswer> _pfmList;
        private ObservableCollection<SurveyAnswer> _whereBuyQuickenAnswerList;

        /// <summary>
        /// New registrations mark email, phone and address as primary by default.
        /// </summary>
        public RegistrationData()
        {
            // The three primary flags are copied into the email, phone and address entries of
            // every request that has those entries.
            this.EmailIsPrimary = true;
            this.PhoneIsPrimary = true;
            this.AddressIsPrimary = true;
        }

        public ObservableCollection<SurveyAnswer> PFMList
        {
            get
            {
                return this._pfmList;
            }
            set
            {
                this._pfmList = value;
            }
        }

        public SurveyGetInfo SurveyInfo
        {
            get
            {
                return this._surveyGetInfo;
            }
            set
            {
                this._surveyGetInfo = value;
            }
        }

        /// <summary>
        /// The change notification fires only when a different SecureString is assigned. Characters
        /// appended to the same instance raise nothing.
        /// </summary>
        public SecureString Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
                this.RaisePropertyChanged(() => this.Password);
            }
        }

        /// <summary>
        /// Nothing in this class compares this with Password, and no request built here sends it.
        /// </summary>
        public SecureString ConfirmedPassword 
        {
            get
            {
                return this._confpassword;
            }
            set
            {
                this._confpassword = value;
                this.RaisePropertyChanged(() => this.ConfirmedPassword);
            }
        }

        /// <summary>
        /// Neither vault password is sent by any request built in this class.
        /// </summary>
        public SecureString VaultPassword
        {
            get
            {
                return this._vaultpassword;
            }
            set
            {
                this._vaultpassword = value;
                this.RaisePropertyChanged(() => this.VaultPassword);
            }
        }

        public SecureString VaultConfirmedPassword
        {
            get
            {
                return this._vaultconfpassword;
            }
            set
            {
                this._vaultconfpassword = value;
                this.RaisePropertyChanged(() => this.VaultConfirmedPassword);
            }
        }

        /// <summary>
        /// Used as the ChallengeQuestion by both GetSignUpRequest and
        /// GetSignUpRequestWithBasicInformation.
        /// </summary>
        public string SelectedSecurityQuestion
        {
            get
            {
                return this._selectedSecurityQuestion;
            }
            set
            {
                this._selectedSecurityQuestion = value;
                this.RaisePropertyChanged(() => this.SelectedSecurityQuestion);
            }
        }

        /// <summary>
        /// Public name and backing field name differ. Assigning a new collection raises no
        /// notification, so a binding keeps the old list until it rereads the property.
        /// </summary>
        public ObservableCollection<SurveyAnswer> PurchaseLocations
        {
            get
            {
                return this._whereBuyQuickenAnswerList;
            }
            set
            {
                this._whereBuyQuickenAnswerList = value;
            }
        }

        public SurveyAnswer SelectedPurchaseLocation
        {
            get
            {
                return this._selectedLocation;
            }
            set
            {
                this._selectedLocation = value;
                this.RaisePropertyChanged(() => this.SelectedPurchaseLocation);
            }
        }

        /// <summary>
        /// Auto-property with no backing field or notification. Nothing else in this class reads
        /// it.
        /// </summary>
        public Question[] SurveyQuestion { get; set; }
        
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                // A null value makes Trim throw. The exception is logged and the previous user
                // name is kept without a change notification.
                try
                {
                    // After trimming, "  bob " is stored as "bob", so the user name validator's
                    // space check only catches inner spaces.
                    this._userName = value.Trim();
                    this.RaisePropertyChanged(() => this.UserName);
                }
                catch (Exception e)
                {
                    // The error report service is looked up by its full type name each time a null
                    // value is assigned.
                    Intuit.Dalvevik.Quicken.Interface.IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Getting null in username while doing trim."+e.Message);
                }
            }
        }

        /// <summary>
        /// No notification is raised, so a bound view does not refresh when this changes.
        /// </summary>
        public string UserId
        {
            get
            {
                return this._userId;
            }

            set
            {
                this._userId = value;
            }
        }

        /// <summary>
        /// Stored exactly as entered. Unlike UserName it is not trimmed, so surrounding spaces
        /// reach the request and the email validator.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return this._email;
            }
            set
            {
                this._email = value;
                this.RaisePropertyChanged(() => this.EmailAddress);
            }
        }

        /// <summary>
        /// Copied to EmailIDStatus only by FillSignupRequestInternal. The basic-information request
        /// leaves that status unset.
        /// </summary>
        public string EmailAddressStatus { get; set; }
        public bool EmailIsPrimary { get; set; }
        
        /// <summary>
        /// Whether this is null or empty decides the security level that GetSignUpRequest sends.
        /// </summary>
        public string SecurityQuestionAnswer
        {
            get
            {
                return this._sqanswer;
            }
            set
            {
                this._sqanswer = value;
                this.RaisePropertyChanged(() => this.SecurityQuestionAnswer);
            }
        }

        /// <summary>
        /// FirstName and LastName go into FullNameDetails[0] as GivenName and SurName.
        /// </summary>
        public string FirstName
        {
            get
            {
                return this._firstName;
            }
            set
            {
                this._firstName = value;
                this.RaisePropertyChanged(() => this.FirstName);
            }
        }

        public string LastName
        {
            get
            {
                return this._lastName;
            }
            set
            {
                this._lastName = value;
                this.RaisePropertyChanged(() => this.LastName);
            }
        }

        public string Address
        {
            get
            {
                return this._address;
            }
            set
            {
                this._address = value;
                this.RaisePropertyChanged(() => this.Address);
            }
        }

        public string City
        {
            get
            {
                return this._city;
            }
            set
            {
                this._city = value;
                this.RaisePropertyChanged(() => this.City);
            }
        }

        public string State
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
                this.RaisePropertyChanged(() => this.State);
            }
        }

        /// <summary>
        /// These address strings are copied unchanged into AddressDetails[0] and raise no change
        /// notifications.
        /// </summary>
        public string AddressId { get; set; }
        public string AddressActive { get; set; }
        public string AddressRecipientName { get; set; }
        public string AddressPhone { get; set; }
        public string AddressShared { get; set; }
        public string AddressDefaultBilling { get; set; }
        public string AddressDefaultShipping { get; set; }
        public bool AddressIsPrimary { get; set; }

        /// <summary>
        /// Sent unchanged when not null or empty. Either of those leaves phone details out of the
        /// request entirely.
        /// </summary>
        public string Phone 
        {
            get
            {
                return this._phone;
            }
            set
            {
                this._phone = value;
                this.RaisePropertyChanged(() => this.Phone);
            }
        }

        /// <summary>
        /// PhoneId and PhoneStatus are read only when Phone holds text. Otherwise they are dropped
        /// with the rest of the phone entry.
        /// </summary>
        public string PhoneId { get; set; }
        public string PhoneStatus { get; set; }
        public bool PhoneIsPrimary { get; set; }

        public string Zip
        {
            get
            {
                return this._zip;
            }
            set
            {
                this._zip = value;
                this.RaisePropertyChanged(() => this.Zip);
            }
        }

        /// <summary>
        /// This and the following survey flags are independent booleans. Setting one does not clear
        /// another.
        /// </summary>
        public bool QuickenUsed 
        {
            get
            {
                return this._quicken;
            }
            set
            {
                this._quicken = value;
                this.RaisePropertyChanged(() => this.QuickenUsed);
            }
        }
        public bool Mint 
        { 
            get
            {
                return this._mint;
            }
            set
            {
                this._mint = value;
                this.RaisePropertyChanged(() => this.Mint);
            }
        }

        public bool OnlineBanking 
        {
            get
            {
                return this._onlineBanking;
            }
            set
            {
                this._onlineBanking = value;
                this.RaisePropertyChanged(() => this.OnlineBanking);
            }
        }
        public bool Spreadsheet 
        {
            get
            {
                return this._spreadsheet;
            }
            set
            {
                this._spreadsheet = value;
                this.RaisePropertyChanged(() => this.Spreadsheet);
            }
        }
        public bool Paper 
        {
            get
            {
                return this._paper;
            }
            set
            {
                this._paper = value;
                this.RaisePropertyChanged(() => this.Paper);
            }
        }
        public bool MSMoney 
        {
            get
            {
                return this._msMoney;
            }
            set
            {
                this._msMoney = value;
                this.RaisePropertyChanged(() => this.MSMoney);
            }
        }
        public bool Other 
        {
            get
            {
                return this._other;
            }
            set
            {
                this._other = value;
                this.RaisePropertyChanged(() => this.Other);
            }
        }

        /// <summary>
        /// Setting None to true leaves every other survey flag as it was.
        /// </summary>
        public bool None
        {
            get
            {
                return this._none;
            }
            set
            {
                this._none = value;
                this.RaisePropertyChanged(() => this.None);
            }
        }

        /// <summary>
        /// No builder method in this class reads this flag.
        /// </summary>
        public bool IsSynchUser 
        {
            get
            {
                return this._issynch;
            }
            set
            {
                this._issynch = value;
                this.RaisePropertyChanged(() => this.IsSynchUser);
            }
        }

        /// <summary>
        /// Complete Registration request is generated from the survey results, basic and
        /// address, emal information.
        /// </summary>
        /// <returns>Complete Registration Request</returns>
        public SignUpRequest GetSignUpRequest(bool forUSRegion)
        {
            //1. Get basic registration information
            var s = this.FillSignupRequestInternal(forUSRegion);

            // A security answer sends level Two with one question-and-answer pair. With no answer,
            // level Zero is sent and the challenge array is removed.
            if (this.SecurityQuestionAnswer != null && this.SecurityQuestionAnswer != string.Empty)
            {
                // Enum ToString gives the member name, so the request carries the text "Two" and
                // not a number.
                s.SecurityLevel = SignUpRequest.eSecurityLevel.Two.ToString();
                // If the request already has an array, its first element is overwritten. Otherwise
                // a one-element array is created, which leaves room for exactly one question.
                if (s.ChallengeQuestionAnswer == null)
                {
                    s.ChallengeQuestionAnswer = new SignUpRequest.ChallengeQuestionAnswerStruct[1];
                }
                // Array elements are written in place, which only changes the stored entry if
                // ChallengeQuestionAnswerStruct is a value type.
                s.ChallengeQuestionAnswer[0].ChallengeQuestion = this.SelectedSecurityQuestion;
                s.ChallengeQuestionAnswer[0].ChallengeAnswer = this.SecurityQuestionAnswer;
            }
            else
            {
                // With no answer, the level text is "Zero". Clearing the array means a stale
                // question is never sent with level Zero.
                s.SecurityLevel = SignUpRequest.eSecurityLevel.Zero.ToString();
                s.ChallengeQuestionAnswer = null;
            }
            //4. Return the completed SignUpReq
                return s;
        }

        /// <summary>
        /// Get Complete Registration Request
        /// </summary>
        /// <returns>Complete Registration Request</returns>
        public SignUpRequest GetRegistrationRequest(bool forUSRegion)
        {
            // Unlike GetSignUpRequest, this never sets the security level or the challenge
            // question.
            return this.FillSignupRequestInternal(forUSRegion);
        }

        /// <summary>
        /// Get SignUpReq filled in with basic completed SignUpInformation
        /// </summary>
        /// <returns>SignUpReq filled with basic registartion information.</returns>
        public SignUpRequest GetSignUpRequestWithBasicInformation()
        {
            //1. Get basic registration information
            SignUpRequest s = new SignUpRequest();
            // UserName has already been trimmed by its setter, so this value has no surrounding
            // spaces.
            s.Username = this.UserName;
            s.Password = PasswordHelper.MarshallPasswordString(this.Password);
            // EmailDetails is written without a null check. If it were null, this line would throw
            // a NullReferenceException.
            s.EmailDetails.EmailID = this.EmailAddress;
            // This request sets no email status, phone, name or address, unlike
            // FillSignupRequestInternal.
            s.EmailDetails.IsPrimary = this.EmailIsPrimary;
            // Always sends level Two with the question and answer, even when they are null or
            // empty.
            s.SecurityLevel = SignUpRequest.eSecurityLevel.Two.ToString();
            // A new array is always made here, so any existing challenge entry is replaced, not
            // reused.
            s.ChallengeQuestionAnswer = new SignUpRequest.ChallengeQuestionAnswerStruct[1];
            s.ChallengeQuestionAnswer[0].ChallengeQuestion = this.SelectedSecurityQuestion;
            s.ChallengeQuestionAnswer[0].ChallengeAnswer = this.SecurityQuestionAnswer;

            //4. Return the completed SignUpReq
            return s;
        }

        /// <summary>
        /// Only checks that the name and address fields are not null. Empty strings pass, unlike
        /// AreAddressFieldsValid.
        /// </summary>
        public bool IsValid()
        {
            // Checks the six fields in order and returns false at the first null one. Reaching the
            // end means all six are non-null, so for example FirstName "" with the others set
            // still returns true.
            bool retVal = this.FirstName != null;

            if (!retVal)
            {
                return retVal;
            }

            retVal = this.LastName != null;

            if (!retVal)
            {
                return retVal;
            }

            retVal = this.Address != null;

            if (!retVal)
            {
                return retVal;
            }

            retVal = this.City != null;

            if (!retVal)
            {
                return retVal;
            }

            retVal = this.State != null;

            if (!retVal)
            {
                return retVal;
            }

            retVal = this.Zip != null;

            if (!retVal)
            {
                return retVal;
            }


            return retVal;

        }

        #region SignUp
        /// <summary>
        /// Shared by GetSignUpRequest and GetRegistrationRequest. Each call builds a fresh request,
        /// so repeated calls do not share arrays.
        /// </summary>
        private SignUpRequest FillSignupRequestInternal(bool forUSRegion)
        {
            var s = new SignUpRequest();
            s.Username = this.UserName;
            // The account's id, read before a registration; the Canadian form sends it.
            s.UserID = this.UserId;
            // The password is converted to a plain string here and stays in the request object.
            s.Password = PasswordHelper.MarshallPasswordString(this.Password);
            s.EmailDetails.EmailID = this.EmailAddress;
            s.EmailDetails.IsPrimary = this.EmailIsPrimary;
            s.EmailDetails.EmailIDStatus = this.EmailAddressStatus;
            
            // Phone details are sent only when a phone number was entered. Otherwise the array is
            // set to null.
            if (this.Phone != null && this.Phone != string.Empty)
            {
                // Same pattern as the challenge array. Reuse the first element if an array exists,
                // otherwise create a one-element array.
                if (s.PhoneDetails == null)
                {
                    s.PhoneDetails = new SignUpRequest.PhoneStruct[1];
                }
                s.PhoneDetails[0].IsPrimary = this.PhoneIsPrimary;
                s.PhoneDetails[0].PhoneNumber = this.Phone;
                s.PhoneDetails[0].ID = this.PhoneId;
                // Every phone number is sent as the MOB type.
                s.PhoneDetails[0].Type = SignUpRequest.ePhoneType.MOB.ToString();
                s.PhoneDetails[0].PhoneStatus = this.PhoneStatus;
            }
            else
            {
                s.PhoneDetails = null;
            }

            // The name and address arrays are always present in the result, even when every field
            // is null.
            if (s.FullNameDetails == null)
            {
                s.FullNameDetails = new SignUpRequest.FullNameStruct[1];
            }
            s.FullNameDetails[0].GivenName = this.FirstName;
            s.FullNameDetails[0].SurName = this.LastName;

            if (s.AddressDetails == null)
            {
                s.AddressDetails = new SignUpRequest.AddressStruct[1];
            }
            s.AddressDetails[0].ID = this.AddressId;
            // Every address is sent with the fixed type "MAIN", whatever the user entered.
            s.AddressDetails[0].Type = "MAIN";
            s.AddressDetails[0].Address1 = this.Address;
            s.AddressDetails[0].CityOrLocality = this.City;
            s.AddressDetails[0].StateOrProvince = this.State;
            s.AddressDetails[0].PostalCode = this.Zip;
            // The country comes from the caller's region flag, not from the entered address.
            s.AddressDetails[0].Country = (forUSRegion) ? RegistrationResources.Country_US: RegistrationResources.Country_CAN; // Hardcoded in case Address field is loaded blank
            s.AddressDetails[0].IsPrimary = this.AddressIsPrimary;
            // These optional address values are copied as is, so null values stay null in the
            // request.
            s.AddressDetails[0].Active = this.AddressActive;
            s.AddressDetails[0].RecipientName = this.AddressRecipientName;
            s.AddressDetails[0].Phone = this.AddressPhone;
            s.AddressDetails[0].Shared = this.AddressShared;
            s.AddressDetails[0].DefaultBilling = this.AddressDefaultBilling;
            s.AddressDetails[0].DefaultShipping = this.AddressDefaultShipping;
            
            return s;


        }
        #endregion SignUp

        public bool AreAddressFieldsValid()
        {
            // Any null or empty field among Address, City, State and Zip fails the check.
            // Whitespace passes, because IsNullOrEmpty does not trim, so City " " counts as
            // filled. Names are not checked here.
            if ((string.IsNullOrEmpty(this.Address)) || (string.IsNullOrEmpty(this.City)) || (string.IsNullOrEmpty(this.State)) || (string.IsNullOrEmpty(this.Zip)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// One survey choice. IsChecked records whether the user ticked it, and AnswerId identifies
        /// the choice apart from its display text.
        /// </summary>
        public class SurveyAnswer
        {
            public string AnswerId { get; set; }
            public string AnswerText { get; set; }
            public bool IsChecked { get; set; }

            /// <summary>
            /// Returns the answer text, which is what a list or combo box shows for each item.
            /// </summary>
            public override string ToString()
            {
                // Returns null when AnswerText is unset, and a list then shows an empty entry.
                return AnswerText;
            }
        }

        public class Question
        {
            public string QuestionId { get; set; }
            public string QuestionText { get; set; }
            public int QuestionType { get; set; }
            /// <summary>
            /// AnswersList is a public field, not a property like the other members, and it starts
            /// out null.
            /// </summary>
            public ObservableCollection<SurveyAnswer> AnswersList;
        }

        /// <summary>
        /// Same data as SurveyAnswer but without a ToString override, so a list showing it directly
        /// displays the type's full name.
        /// </summary>
        public class PFMethod
        {
            public bool IsChecked { get; set; }

            public string AnswerText { get; set; }
            public string AnswerId { get; set; }

        }
    }
}
