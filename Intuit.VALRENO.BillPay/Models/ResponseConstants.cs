/*
 * Groups string values for response statuses into one internal static class, so code in this
 * assembly compares against shared constants instead of repeating literals. Being const, each
 * value is copied into calling code at compile time.
 */
namespace Intuit.VALRENO.BillPay.Models
{
    internal static class ResponseConstants
    {
        public const string StatusOk = "STATUS_OK";
        public const string Timeout = "TIMEOUT";
        public const string ProviderSiteDown = "PROVIDER_SITE_DOWN";
        public const string ProviderSiteChanged = "PROVIDER_SITE_CHANGED";
        public const string InternalError = "INTERNAL_ERROR";
        public const string ProtocolError = "PROTOCOL_ERROR";
        public const string AccountServiceDisabled = "ACCOUNT_SERVICE_DISABLED";
        public const string ServiceNotSupported = "SERVICE_NOT_SUPPORTED";
        public const string ProviderConfigurationRequired = "PROVIDER_CONFIGURATION_REQUIRED";
        public const string ProviderSupportNeeded = "PROVIDER_SUPPORT_NEEDED";
        public const string ProviderSiteError = "PROVIDER_SITE_ERROR";
        public const string UserCommunicationNeeded = "USER_COMMUNICATION_NEEDED";
        public const string NoData = "NO_DATA";
        public const string BadCredentials = "BAD_CREDENTIALS";
        public const string AdditionalDataRequired = "ADDITIONAL_DATA_REQUIRED";
        /// <summary>
        /// The value ends in ERROR while the name ends in Issue, so anything matching on the text
        /// must use the value, not the name.
        /// </summary>
        public const string InternetConnectivityIssue = "INTERNET_CONNECTIVITY_ERROR";
        public const string Bps0057Issue = "BPS0057_ERROR_CODE_ERROR";
        /// <summary>
        /// Unlike the others, this value is in Pascal case rather than upper snake case.
        /// </summary>
        public const string IntuitIdTokenNotAvailable = "IntuitIdTokenNotAvailable";
    }
}
