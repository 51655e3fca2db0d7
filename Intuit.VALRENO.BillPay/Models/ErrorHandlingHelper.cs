/*
 * Maps service error code strings to the text shown to the user. A static constructor fills one
 * shared dictionary with an ErrorsInfo for each known code, and GetErrorHandler looks a code up in
 * it. The table is built once, before the class is first used, and is only read afterwards. Title,
 * name and message are read from BillPayResource when the table is built, while ShortMessage is a
 * fixed literal. Callers such as the error page view model must treat a null result as an unknown
 * code and supply their own text.
 */
using System;
using System.Collections.Generic;
using Intuit.VALRENO.BillPay.Resource;

namespace Intuit.VALRENO.BillPay.Models
{
    /// <summary>
    /// Holds one error's display text. Any property left out when an entry is built stays null, so
    /// callers reading it must allow for null.
    /// </summary>
    class ErrorsInfo
    {
        public string ErrorTitle { get; set; }
        public string ErrorName { get; set; }
        public string ErrorMessage { get; set; }
        public string ShortMessage { get; set; }
        /// <summary>
        /// True for every entry in the table except BAD_CREDENTIALS and ADDITIONAL_DATA_REQUIRED.
        /// </summary>
        public bool ShouldBlock { get; set; }
    }

    class ErrorHandlingHelper
    {
        /// <summary>
        /// Key value pair - Key is the error code and value is ErrorsInfo class which contains details of error.
        /// </summary>

        private static readonly Dictionary<String, ErrorsInfo> _errorManager;
        /// <summary>
        /// Constructor for the ErrorHandlingHelper class which filled the error manager class with
        /// valid error code
        /// </summary>
        static ErrorHandlingHelper()
        {
            // Keys use the dictionary's default ordinal, case-sensitive comparer. Add throws on a
            // repeated key, so listing a code twice makes the static constructor fail, and every
            // use of the class then throws TypeInitializationException.
            _errorManager = new Dictionary<string, ErrorsInfo>();
            // TIMEOUT, PROVIDER_SITE_DOWN and PROVIDER_SITE_CHANGED all carry this same
            // ShortMessage text; only their resource-based title, name and message differ.
            var timeoutInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeTimeoutTitle,
                ErrorName = BillPayResource.ErrorcodeTimeoutName,
                ErrorMessage = BillPayResource.ErrorcodeTimeoutMessage,
                ShortMessage = "Update timed out, please try after some time.",
                ShouldBlock = true
            };
            _errorManager.Add("TIMEOUT", timeoutInfo);

            var providerSiteDownInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeProviderSiteDownTitle,
                ErrorName = BillPayResource.ErrorcodeProviderSiteDownName,
                ErrorMessage = BillPayResource.ErrorcodeProviderSiteDownMessage,
                ShortMessage = "Update timed out, please try after some time.",
                ShouldBlock = true,
            };
            _errorManager.Add("PROVIDER_SITE_DOWN", providerSiteDownInfo);

            var providerSiteChangedInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeProviderSiteChangedTitle,
                ErrorName = BillPayResource.ErrorcodeProviderSiteChangedName,
                ErrorMessage = BillPayResource.ErrorcodeProviderSiteChangedMessage,
                ShortMessage = "Update timed out, please try after some time.",
                ShouldBlock = true,
            };
            _errorManager.Add("PROVIDER_SITE_CHANGED", providerSiteChangedInfo);

            // No ShortMessage is set here, so it stays null for both codes that use this entry.
            var internalErrorInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeInternalErrorTitle,
                ErrorName = BillPayResource.ErrorcodeInternalErrorName,
                ErrorMessage = BillPayResource.ErrorcodeInternalErrorMessage,
                ShouldBlock = true
            };
            _errorManager.Add("INTERNAL_ERROR", internalErrorInfo);
            // PROTOCOL_ERROR maps to the same ErrorsInfo object as INTERNAL_ERROR, so both lookups
            // return one shared instance, and a change made to it through either code shows up
            // under the other.
            _errorManager.Add("PROTOCOL_ERROR", internalErrorInfo);

            var accountServiceDisabledInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeAccountServiceDisabledTitle,
                ErrorName = BillPayResource.ErrorcodeAccountServiceDisabledName,
                ErrorMessage = BillPayResource.ErrorcodeAccountServiceDisabledMessage,
                ShortMessage = "Update failed, Please log on to your account online to resolve.",
                ShouldBlock = true
            };
            _errorManager.Add("ACCOUNT_SERVICE_DISABLED", accountServiceDisabledInfo);

            // From here on, most entries set ShortMessage to the code string itself; for example,
            // SERVICE_NOT_SUPPORTED gives "SERVICE_NOT_SUPPORTED".
            var serviceNotSupportedInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeServiceNotSupportedTitle,
                ErrorName = BillPayResource.ErrorcodeServiceNotSupportedName,
                ErrorMessage = BillPayResource.ErrorcodeServiceNotSupportedMessage,
                ShortMessage = "SERVICE_NOT_SUPPORTED",
                ShouldBlock = true,
            };
            _errorManager.Add("SERVICE_NOT_SUPPORTED", serviceNotSupportedInfo);

            var providerConfigurationRequiredInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeProviderConfigurationRequiredTitle,
                ErrorName = BillPayResource.ErrorcodeProviderConfigurationRequiredName,
                ErrorMessage = BillPayResource.ErrorcodeProviderConfigurationRequiredMessage,
                ShortMessage = "PROVIDER_CONFIGURATION_REQUIRED",
                ShouldBlock = true,
            };
            _errorManager.Add("PROVIDER_CONFIGURATION_REQUIRED", providerConfigurationRequiredInfo);

            var providerSupportNeededInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeProviderSupportNeededTitle,
                ErrorName = BillPayResource.ErrorcodeProviderSupportNeededName,
                ErrorMessage = BillPayResource.ErrorcodeProviderSupportNeededMessage,
                ShortMessage = "PROVIDER_SUPPORT_NEEDED",
                ShouldBlock = true,
            };
            _errorManager.Add("PROVIDER_SUPPORT_NEEDED", providerSupportNeededInfo);

            var providerSiteErrorInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeProviderSiteErrorTitle,
                ErrorName = BillPayResource.ErrorcodeProviderSiteErrorName,
                ErrorMessage = BillPayResource.ErrorcodeProviderSiteErrorMessage,
                ShortMessage = "PROVIDER_SITE_ERROR",
                ShouldBlock = true,
            };
            _errorManager.Add("PROVIDER_SITE_ERROR", providerSiteErrorInfo);

            var userCommunicationNeededInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeUserCommunicationNeededTitle,
                ErrorName = BillPayResource.ErrorcodeUserCommunicationNeededName,
                ErrorMessage = BillPayResource.ErrorcodeUserCommunicationNeededMessage,
                ShortMessage = "USER_COMMUNICATION_NEEDED",
                ShouldBlock = true
            };
            _errorManager.Add("USER_COMMUNICATION_NEEDED", userCommunicationNeededInfo);

            var noDataInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeNoDataTitle,
                ErrorName = BillPayResource.ErrorcodeNoDataName,
                ErrorMessage = BillPayResource.ErrorcodeNoDataMessage,
                ShortMessage = "NO_DATA",
                ShouldBlock = true,
            };
            _errorManager.Add("NO_DATA", noDataInfo);

            // This entry and the next are the only ones with ShouldBlock false, and they set only
            // ShortMessage, so their title, name and message are null.
            var badCredentialsInfo = new ErrorsInfo()
            {
                ShortMessage = "Sign in problem.",
                ShouldBlock = false
            };
            _errorManager.Add("BAD_CREDENTIALS", badCredentialsInfo);

            var additionalDataRequiredInfo = new ErrorsInfo()
            {
                ShortMessage = "Additional user input required",
                ShouldBlock = false
            };
            _errorManager.Add("ADDITIONAL_DATA_REQUIRED", additionalDataRequiredInfo);
            
            var noInternetInfo = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeNoInternetTitle,
                ErrorName = BillPayResource.ErrorcodeNoInternetName,
                ErrorMessage = BillPayResource.ErrorcodeNoInternetMessage,
                ShortMessage = "INTERNET_CONNECTIVITY_ERROR",
                ShouldBlock = true
            };
            _errorManager.Add("INTERNET_CONNECTIVITY_ERROR", noInternetInfo);

            var bps0057Info = new ErrorsInfo()
            {
                ErrorTitle = BillPayResource.ErrorcodeBps0057Title,
                ErrorName = BillPayResource.ErrorcodeBps0057Name,
                ErrorMessage = BillPayResource.ErrorcodeBps0057Message,
                ShortMessage = "BPS0057_ERROR_CODE_ERROR",
                ShouldBlock = true
            };
            _errorManager.Add("BPS0057_ERROR_CODE_ERROR", bps0057Info);
        }

        /// <summary>
        /// method to recive the error message based on the error code
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static ErrorsInfo GetErrorHandler(string errorCode)
        {
            // Left unassigned on the early return; TryGetValue assigns it on the path below and
            // sets it to null on a miss.
            ErrorsInfo errorInfo;
            // Unknown, null or empty codes give null, so callers must handle a null result.
            if (string.IsNullOrEmpty(errorCode))
            {
                // Returning here also keeps a null key away from TryGetValue, which throws
                // ArgumentNullException for null; an empty string would simply miss.
                return null;
            }
            // The match is exact and case-sensitive: "TIMEOUT" finds the timeout entry, while
            // "timeout" or " TIMEOUT" misses and leaves errorInfo null.
            _errorManager.TryGetValue(errorCode, out errorInfo);
            // The stored object itself is returned, and its properties have public setters, so a
            // caller that changes it changes what every later lookup of that code returns.
            return errorInfo;
        }
    }
}
