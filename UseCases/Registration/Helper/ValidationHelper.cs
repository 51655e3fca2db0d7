using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security;
using System.Globalization;
using System.Text;
using Intuit.Dalvevik.Quicken.Interface.Helpers;
using UseCases.Registration.Resources.Strings;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;


namespace UseCases.Registration.Helper
{
    /// <summary>
    /// Field validators for the registration form. Each returns an empty string when the value
    /// passes, or one or more messages joined by Environment.NewLine, so callers test for
    /// string.Empty rather than null.
    /// </summary>
    public static class ValidationHelper
    {
        #region static fields
        static  List<String> tldList =
            new List<string>()
            {
                "aero", "asia", "biz","cat","com","coop","info",
                "int","jobs","mobi","museum","name","net","org",
                "post","pro","tel","travel","xxx"
            };
        #endregion

        #region constructor
        /// <summary>
        /// The length limits depend on the country the product runs under, and are fixed once when
        /// the type is first used. A country change afterwards does not change them.
        /// </summary>
        static ValidationHelper()
        {
            InsideQuicken.QMenu wQMenu = new InsideQuicken.QMenu();
            if (wQMenu.Country_CA())
            {
                // Canadian limits: 100 for user name and email, 50 for name, address and city
                // fields.
                EmailIDMaxLen = 100;
                FieldMaxLen = 50;
            }
            else
            {
                // Other countries, US included, allow 256 for both limits.
                EmailIDMaxLen = 256;
                FieldMaxLen = 256;
            }
        }
        #endregion

        #region private variables
        private static int EmailIDMaxLen { get; set; }

        private static int FieldMaxLen { get; set; }
        #endregion

        #region public functions
        /// <summary>
        /// Method to validate EmailAddress
        /// </summary>
        public static void IsValidEmail(string strIn, out string errorString, out bool isValid)
        {
            // Null and empty both return early here, so the regex below never runs on null.
            if(String.IsNullOrEmpty(strIn))
            {
                errorString = "Email Address cannot be empty.";
                isValid = false;
                return;
            }
            // Use IdnMapping class to convert Internationalized Domain Names (IDN)
            strIn = Regex.Replace(strIn,@"(@)(.+)$", DomainMapper,RegexOptions.None);

            // Return true if strIn is in valid e-mail format.
            isValid= Regex.IsMatch(strIn,
                   @"^[A-Z0-9!#$%&'*+\-/=?^_`{|}~.]+" +
                   @"@" +
                   @"(?:[A-Z0-9-]+\.)+[A-Z0-9]+$",
                   RegexOptions.IgnoreCase);
            // Rejects a label that ends in a hyphen just before a dot, for example "a@b-.com",
            // which the pattern alone would accept.
            if(strIn.Contains("-."))
            {
                isValid = false;
            }
            
            errorString = (isValid) ? "" : "Email does not appear to be in the correct format";
            return;
        }

        /// <summary>
        /// Validator for UserName
        /// </summary>
        /// <param name="username">UserName to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string UserNameValidator(string username)
        {
            // A null user name counts as "not entered yet" and gives no error. An empty string
            // still fails the length check below.
            if (username == null)
            {
                return "";
            }
            string error = string.Empty;

            // All three checks always run, and their messages are joined in this order: spaces,
            // length, characters. The user sees every problem at once.
            string invalidCharsActual = CheckStringForSpaces(username, "Username");
            if (invalidCharsActual != string.Empty)
            {
                error = invalidCharsActual;
            }

            // The user name's upper length limit reuses the country email limit, 100 or 256.
            string usernameLengthActual = TextLengthValidation(username, "Username", 4, EmailIDMaxLen);
            if (error == string.Empty)
            {
                if (usernameLengthActual != string.Empty)
                {
                    error = usernameLengthActual;
                }
            }
            else
            {
                if (usernameLengthActual != string.Empty)
                {
                    error = error + Environment.NewLine + usernameLengthActual;
                }
            }

            string invalidCharActual = CheckForInvalidCharactersEx(username, "Username");
            if (error == string.Empty)
            {
                if (invalidCharActual != string.Empty)
                {
                    error = invalidCharActual;
                }
            }
            else
            {
                if (invalidCharActual != string.Empty)
                {
                    error = error + Environment.NewLine + invalidCharActual;
                }
            }

            return error;
        }

        /// <summary>
        /// Validator for email address
        /// </summary>
        /// <param name="emailAddress">EmailAddress to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string EmailAddressValidator(string emailAddress)
        {
            if (emailAddress == null)
            {
                return "";
            }
            bool isValid;
            string emailError;
            IsValidEmail(emailAddress, out emailError, out isValid);
            // Only an empty address stops early, so the user sees just "cannot be empty" and not
            // the length message as well.
            if (String.IsNullOrEmpty(emailAddress) && emailError != string.Empty)           
            {
                return emailError;
            }
            string invalidCharsActual = CheckStringForSpaces(emailAddress, "Email Address");
            if (emailError == string.Empty)
            {
                if (invalidCharsActual != string.Empty)
                {
                    emailError = invalidCharsActual;
                }
            }
            else
            {
                if (invalidCharsActual != string.Empty)
                {
                    emailError = emailError + Environment.NewLine + invalidCharsActual;
                }
            }

            string emailAddressLengthActual = TextLengthValidation(emailAddress, "Email Address", 6, EmailIDMaxLen);
            if (emailError == string.Empty)
            {
                if (emailAddressLengthActual != string.Empty)
                {
                    emailError = emailAddressLengthActual;
                }
            }
            else
            {
                if (emailAddressLengthActual != string.Empty)
                {
                    emailError = emailError + Environment.NewLine + emailAddressLengthActual;
                }
            }


            // This uses the shorter character list, so quotes and apostrophes are allowed in email
            // addresses but not in user names.
            string invalidCharActual = CheckInvalidCharacters(emailAddress, "Email Address");
            if (emailError == string.Empty)
            {
                if (invalidCharActual != string.Empty)
                {
                    emailError = invalidCharActual;
                }
            }
            else
            {
                if (invalidCharActual != string.Empty)
                {
                    emailError = emailError + Environment.NewLine + invalidCharActual;
                }
            }

            return emailError;
        }
        /// <summary>
        /// Maps DomainNames to ASCII equivalent before processing by '.net' Mail
        /// Otherwise Exception occurs if domain names has special chars like '-' '_'
        /// as it belongs to IDN standard
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        private static string DomainMapper(Match match)
        {
            // Groups[1] is the '@' and Groups[2] is everything after it, so the '@' is put back in
            // front of the mapped domain.
            IdnMapping idn = new IdnMapping();
            // Get the domainName of the match object and convert the ACE name.
            string domain = match.Groups[2].Value;
            try
            {
                domain = idn.GetAscii(domain);
            }
            catch (ArgumentException )
            {
                // Returning "" replaces the whole match, '@' included, so the address can no
                // longer match the email pattern.
                return "";
            }
            return match.Groups[1].Value + domain;
        }

        /// <summary>
        /// Common function for text length validation
        /// </summary>
        /// <param name="strinIn">Text to be checked</param>
        /// <param name="fieldName">Field Name to be displayed for error</param>
        /// <param name="lenCheckIn">Minimum text length criteria</param>
        /// <param name="maxLength">Maximum text length criteria</param>
        /// <returns>Returns error string or empty string depending on the validation logic</returns> 
        public static string TextLengthValidation(string strinIn, string fieldName, int lenCheckIn, int maxLength = 256)
        {
            StringBuilder error = new StringBuilder();

            // Whitespace-only input counts as empty, but any other input is measured with its
            // surrounding spaces included.
            if (String.IsNullOrWhiteSpace(strinIn))
            {
                error.Append(fieldName);
                error.Append(" cannot be empty.");
            }
            else if (strinIn.Length < lenCheckIn)
            {
                error.Append(fieldName);
                error.Append(" length must be minimum ");
                error.Append(lenCheckIn.ToString(CultureInfo.InvariantCulture));
                error.Append(" characters");
                error.Append(" and maximum ");
                error.Append(maxLength.ToString(CultureInfo.InvariantCulture));
                error.Append(" characters.");
            }
            else if (strinIn.Length > maxLength)
            {
                error.Append(fieldName);
                error.Append(" length must be minimum ");
                error.Append(lenCheckIn.ToString(CultureInfo.InvariantCulture));
                error.Append(" characters ");
                error.Append(" and maximum ");
                error.Append(maxLength.ToString(CultureInfo.InvariantCulture));
                error.Append(" characters.");
            }
            else
            {
                return string.Empty;
            }

            return error.ToString();
        }

        /// <summary>
        /// Validator for zipcode
        /// </summary>
        /// <param name="strinIn">Zipcode to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string ZipCodeValidator(string strinIn)
        {
            int strinInLength = 0;
            if (strinIn == null)
            {
                return "Zip code cannot be empty.";
            }
            strinInLength = strinIn.Length;
            // Only lengths 5, 6, 7 and 10 can pass. 5 is a US ZIP, 6 or 7 is a Canadian code
            // without or with a space, and 10 is ZIP+4 such as "12345-6789".
            switch (strinInLength)
            {
                case 0:
                    {
                        return "Zip code cannot be empty.";
                    }
                case 5:
                case 6:
                case 7:
                    {
                        // The country check inside CheckZipCode decides the result. A 5-length
                        // code in Canada, or a 6- or 7-length code in the US, falls through to the
                        // default error.
                        return CheckZipCode(strinIn); //either 5 or it is CA zip
                    }
                case 10:
                    {
                        if (strinIn.Contains("-"))
                        {
                            return CheckZipCode(strinIn);
                        }
                        else
                        {
                            return "Zip code does not appear to be in the correct format";
                        }
                    }
                default:
                    {
                        return "Zip code is not in a valid format.";
                    }
            }
        }

        /// <summary>
        /// Helper function for Zip code verification
        /// </summary>
        /// <param name="zip">ZipCode to be check</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        private static string CheckZipCode(string zip)
        {
            int zipLength = zip.Length;
            string errorString = null;
            int zipInt;
            // The country is read again on every call, not taken from the static fields.
            InsideQuicken.QMenu m = new InsideQuicken.QMenu();
            if (m.Country_US())
            {
                if (zipLength == 5)
                {
                    bool isUsZipCode = Regex.IsMatch(zip, "^[0-9]{5}$");
                    errorString = (isUsZipCode) ? String.Empty : "Zip code is not in a valid format.";
                }
                if (zipLength == 10)
                {
                    errorString = Regex.IsMatch(zip, "^[0-9]{5}-[0-9]{4}$") ? string.Empty : "Zip code is not in a valid format.";
                }
            }
            else if (m.Country_CA())
            {
                int Index = zip.IndexOf(' ');
                // Only the layout is checked here, "A1A 1A1" or "A1A1A1", not which letters or
                // digits are used. && binds tighter than ||, so both grouped cases are complete as
                // written.
                errorString = (Index == 3 && zipLength == 7 || (Index == -1 && zipLength == 6)) ? string.Empty : "Zip code is not in a valid format.";
            }

            // A country other than US or CA, or a length the country branch did not handle, leaves
            // the error null. It becomes the generic message here so the caller never gets null.
            if (errorString == null)
            {
                errorString = "Zip code is not in a valid format.";
            }
            return errorString;
        }

        /// <summary>
        /// Validator for Vault password.
        /// </summary>
        /// <param name="secureString">Password</param>
        /// <returns>error string or empty string depending on the validation logic</returns>
        public static string ValidateVaultPassword(SecureString secureString)
        {
            // A null password gives a message instead of an exception, unlike the SecureString
            // helpers below, which throw.
            if (secureString == null)
            {
                return "Password must be 6 characters in length";
            }
            string error = CheckSecureStringForSpaces(secureString, "Password");

            // for vault we are using HBA which is not in the control of the client app to check password validation 
            // therefore for vault we should only check password lenght 
            // Vault will update their password validation 
            error = (error != string.Empty) ? error + Environment.NewLine + CheckSecureStringLength(secureString, "Password", 6, 32)
                        : CheckSecureStringLength(secureString, "Password", 6, 32);

            return error;

        }

        /// <summary>
        /// Function for checking the length of a secure string
        /// </summary>
        /// <param name="secureString">SecureString to be checked</param>
        /// <param name="fieldName">Field Name to be displayed for error</param>
        /// <param name="lenCheckIn">Minimum text length criteria</param>
        /// <param name="maxLength">Maximum text length criteria</param>
        /// <returns>Returns error string or empty string depending on the validation logic</returns>
        public static string CheckSecureStringLength(SecureString secureString, string fieldName, int lenCheckIn, int maxLength = 256)
        {
            if (secureString == null)
            {
                throw new ArgumentNullException("secureString");
            }

            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                // The value is copied to unmanaged BSTR memory only for this check. The finally
                // block zeroes it and frees it, even when the check throws.
                valuePtr = Marshal.SecureStringToBSTR(secureString);
                string valueString = Marshal.PtrToStringBSTR(valuePtr);
                return TextLengthValidation(valueString, fieldName, lenCheckIn, maxLength);
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(valuePtr);
                }
            }
        }

        /// <summary>
        /// Function for comparing two secure strings for value equality
        /// </summary>
        /// <returns>Returns true if strings are same otherwise returns false</returns>
        public static bool SecureStringEqual(SecureString secureString1, SecureString secureString2)
        {
            if (secureString1 == null)
            {
                throw new ArgumentNullException("secureString1");
            }

            if (secureString2 == null)
            {
                throw new ArgumentNullException("secureString2");
            }

            // Comparing lengths first avoids copying the plain text out when the lengths already
            // differ.
            if (secureString1.Length != secureString2.Length)
            {
                return false;
            }

            IntPtr valuePtr1 = IntPtr.Zero;
            IntPtr valuePtr2 = IntPtr.Zero;
            try
            {
                valuePtr1 = Marshal.SecureStringToBSTR(secureString1);
                valuePtr2 = Marshal.SecureStringToBSTR(secureString2);

                string valueString1 = Marshal.PtrToStringBSTR(valuePtr1);
                string valueString2 = Marshal.PtrToStringBSTR(valuePtr2);

                // Ordinal comparison, so case matters.
                return valueString1.Equals(valueString2);
            }
            finally
            {
                if (valuePtr1 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(valuePtr1);
                }
                if (valuePtr2 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(valuePtr2);
                }
            }
        }
        /// <summary>
        /// Check to verify that there aren't spaces in the string
        /// </summary>
        /// <param name="stringtoCheck">SecureString to be checked</param>
        /// <param name="fieldName">Field Name to be displayed for error</param>
        /// <returns>Returns error string or empty string depending on the validation logic</returns>
        public static string CheckSecureStringForSpaces(SecureString stringtoCheck, string fieldName)
        {
            if (stringtoCheck == null)
            {
                throw new ArgumentNullException("stringtoCheck");
            }

            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(stringtoCheck);
                string valueString = Marshal.PtrToStringBSTR(valuePtr);
                if (valueString.Contains(" "))
                {
                    // The message always says "Password", whatever fieldName is given.
                    return "Password cannot contain spaces.";
                }
                return "";
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(valuePtr);
                }
            }
        }
        /// <summary>
        /// Check to verify that there aren't spaces in the string
        /// </summary>
        /// <param name="stringtoCheck">String to be checked</param>
        /// <param name="fieldName">Field Name to be displayed for error</param>
        /// <returns>Returns error string or empty string depending on the validation logic</returns>
        public static string CheckStringForSpaces(string stringtoCheck, string fieldName)
        {
            if (stringtoCheck == null)
            {
                throw new ArgumentNullException("stringtoCheck");
            }
            if (stringtoCheck.Contains(" "))
            {
                return fieldName + " cannot contain spaces.";
            }
            return "";
        }

        /// <summary>
        /// Check to verify that there aren't invalid characters in the string
        /// </summary>
        /// <param name="stringtocheck">String to be checked</param>
        /// <param name="fieldName">Field Name to be displayed for error</param>
        /// <returns>Returns error string or empty string depending on the validation logic</returns>
        public static string CheckInvalidCharacters(string stringtocheck, string fieldName)
        {
            char[] chars = new char[] { '(', ')', '<', '>', ',', ';', ':', '[', ']', '{', '}' };
            if (chars.Any(c => stringtocheck.Contains(c.ToString(CultureInfo.InvariantCulture))))
            {
                return fieldName + " cannot contain ()<>,;:[]{}";
            }
            return "";
        }

        public static string CheckForInvalidCharactersEx(string stringtocheck, string fieldName)
        {
            // Same as CheckInvalidCharacters, with double quote and apostrophe added.
            char[] chars = new char[] { '(', ')', '<', '>', ',', ';', ':', '[', ']', '{', '}', '\"', '\'' };
            if (chars.Any(c => stringtocheck.Contains(c.ToString(CultureInfo.InvariantCulture))))
            {
                return fieldName + " cannot contain ()<>,;:\"[]{}'";
            }
            return string.Empty;
        }

        public static string CheckIsMontonicSequence(string stringToCheck, string fieldName)
        {
            int retVal = 0;
            // Only all-digit strings that fit in an int are checked, up to 10 digits, with no sign
            // or spaces. Anything else counts as "not a sequence" and gets no error.
            if (!int.TryParse(stringToCheck, out retVal))
            {
                return string.Empty;
            }

            if (stringToCheck.Any(x => x < '0' || x > '9'))
            {
                return string.Empty;
            }

            char[] ch = stringToCheck.ToArray();

            // A single digit is never reported.
            if (ch.Length == 1)
            {
                return string.Empty;
            }

            //First assume that the first two numbers give the step of the sequence
            int previousDigit = int.Parse(ch[1].ToString()); // the last digit checked: the loop starts at the third
            // The step can be negative or zero, so "1234", "9753" and "5555" are all reported.
            // Steps are not limited to ±1: "1357" is reported, "1235" is not.
            int step = int.Parse(ch[1].ToString()) - int.Parse(ch[0].ToString());

            //variable to keep track of which number we are processing
            int position = 0;


            //if it isn't then this is not a monotonic sequence.
            foreach (char x in ch)
            {

                //skip the first two entries as they are already processed
                if (position > 1)
                {
                    //Check if the current number is as expected
                    if ((previousDigit + step) == int.Parse(x.ToString()))
                    {
                        previousDigit = int.Parse(x.ToString());
                    }
                    else
                    {
                        return string.Empty;
                    }

                }
                position++;
            }

            //if we got to here then this is a monotonic sequence.
            //return error
            return (fieldName + " should not be a monotonic sequence of numbers.");
        }

        /// <summary>
        /// Password validator
        /// </summary>
        /// <param name="password">Password to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string PasswordValidator(SecureString password)
        {
            // A null password gives no error, so validation on an empty form stays quiet.
            if (password == null)
            {
                return "";
            }
            string passwordErrorsActual = CheckSecureStringForSpaces(password, "Password");

            // The password is turned into a plain managed string for the character and sequence
            // checks. That copy is not zeroed.
            passwordErrorsActual = (passwordErrorsActual != String.Empty) ? passwordErrorsActual + Environment.NewLine + CheckInvalidCharacters(PasswordHelper.MarshallPasswordString(password), "Password")
                                    : CheckInvalidCharacters(PasswordHelper.MarshallPasswordString(password), "Password");

            passwordErrorsActual = (passwordErrorsActual != String.Empty) ? passwordErrorsActual + Environment.NewLine + CheckSecureStringLength(password, "Password", 6, 32)
                        : CheckSecureStringLength(password, "Password", 6, 32);

            // This runs even when earlier checks failed, so a too-short "123" reports both length
            // and sequence errors.
            string passwordMonotonicErrorsActual = CheckIsMontonicSequence(PasswordHelper.MarshallPasswordString(password), "Password");
            if (passwordErrorsActual == string.Empty)
            {
                if (passwordMonotonicErrorsActual != string.Empty)
                {
                    passwordErrorsActual = passwordMonotonicErrorsActual;
                }
            }
            else
            {
                if (passwordMonotonicErrorsActual != string.Empty)
                {
                    passwordErrorsActual = passwordErrorsActual + Environment.NewLine + passwordMonotonicErrorsActual;
                }
            }

            return passwordErrorsActual;
        }

        /// <summary>
        /// First Name Validator
        /// </summary>
        /// <param name="FirstName">FirstName to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string FNameValidator(string FirstName)
        {
            if (FirstName == null)
            {
                return "";
            }
            return ValidationHelper.TextLengthValidation(FirstName, "First Name", 1, FieldMaxLen);
        }

        /// <summary>
        /// Last Name validator
        /// </summary>
        /// <param name="LastName">LastName to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string LNameValidator(string LastName)
        {
            if (LastName == null)
            {
                return "";
            }
            return ValidationHelper.TextLengthValidation(LastName, "Last Name", 1, FieldMaxLen);
        }
        /// <summary>
        /// Address validator.
        /// </summary>
        /// <param name="Address">Address to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string AddressValidator(string Address)
        {
            if (Address == null)
            {
                return "";
            }
            return ValidationHelper.TextLengthValidation(Address, "Address", 4, FieldMaxLen);

        }
        /// <summary>
        /// City Validator
        /// </summary>
        /// <param name="City">City</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string CityValidator(string City)
        {
            if (City == null)
            {
                return "";
            }
            return ValidationHelper.TextLengthValidation(City, "City", 2, FieldMaxLen);
        }
        /// <summary>
        /// State Validator
        /// </summary>
        /// <param name="State">State to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string StateValidator(string State)
        {
            if (State == null)
            {
                return "";
            }
            // State uses a fixed upper limit of 256, not the country FieldMaxLen.
            return ValidationHelper.TextLengthValidation(State, "State", 2, 256);
        }

        /// <summary>
        /// Zip Validation
        /// </summary>
        /// <param name="Zip">Zip to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string ZipValidator(string Zip)
        {
            // Null gives no error here, but ZipCodeValidator itself reports null as empty.
            if (Zip == null)
            {
                return "";
            }
            return ValidationHelper.ZipCodeValidator(Zip);
        }

        /// <summary>
        /// Accepts an input string whose length needs to be checked, as well as minimum and maximum length criteria.
        /// </summary>
        /// <param name="SecurityQuestionAnswer">SecurityQuestion Answer which is to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string SecurityAnswerValidator(string SecurityQuestionAnswer)
        {

            if (SecurityQuestionAnswer == null)
            {
                return "";
            }

            // The answer is limited to 1 to 64 characters in both countries.
            string SQAnswerErrors = ValidationHelper.TextLengthValidation(SecurityQuestionAnswer, "Security Question's Answer", 1, 64);
            // The two branches differ only in the joined message.
            SQAnswerErrors = (SQAnswerErrors == string.Empty) ? CheckInvalidCharacters(SecurityQuestionAnswer, "Security Question's Answer")
                : SQAnswerErrors + Environment.NewLine + CheckInvalidCharacters(SecurityQuestionAnswer, "Security Question's Answer");

            return SQAnswerErrors;
        }

        /// <summary>
        /// Phone Number Validator
        /// </summary>
        /// <param name="phoneNumber">Phone Number to be validated</param>
        /// <returns>Returns error string if any otherwise empty string</returns>
        public static string PhoneNumberValidator(ref string phoneNumber)
        {
            // An empty phone becomes null, so the request builder leaves phone details out.
            if (phoneNumber == null || phoneNumber == String.Empty)
            {
                phoneNumber = null;
                return "";
            }

            // Accepts an optional +1 or 1 prefix, optional parentheses around the area code, and
            // '-', '.' or a space as separators, for example "+1 (555) 123-4567".
            var rxPhone = new Regex(@"^(?:\+?1[-. ]?)?\(?([0-9]{3})\)?[-. ]?([0-9]{3})[-. ]?([0-9]{4})$");
            if (rxPhone.IsMatch(phoneNumber))
            {
                //Replace takes both input and replacement strings and outputs a reformatted result
                phoneNumber = rxPhone.Replace(phoneNumber, "$1$2$3");
                return "";
            }

            return "enter valid phone number +1 xxx xxx xxxx or (xxx) xxx xxxx or xxxxxxxxxx";
        }

        #endregion




    }
}
