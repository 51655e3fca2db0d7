/*
 * Newtonsoft maps a biller-account JSON object onto these properties using the camelCase names in
 * the attributes. GetBillerDetails then copies a subset of those properties into a new
 * Models.BillerDetails.
 */
using System.Diagnostics.CodeAnalysis;
using Intuit.VALRENO.BillPay.RestClient.RequestObjects;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.RestClient.RequestObjects
{
    [JsonObject]
    class BillerAccount
    {
        [JsonProperty("link")]
        public Link[] Link { get; set; }

        [JsonProperty("staticID")]
        public string StaticId { get; set; }

        [JsonProperty("accountID")]
        public string AccountId { get; set; }

        [JsonProperty("credentialFields")]
        public CredentialFields CredentialFields { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("lastUpdateTime")]
        public string LastUpdateTime { get; set; }

        [JsonProperty("resultStatus")]
        public string ResultStatus { get; set; }

        [JsonProperty("accountStatus")]
        public string AccountStatus { get; set; }

        [JsonProperty("runningStatus")]
        public string RunningStatus { get; set; }

        /// <summary>
        /// To Return BillerDetails
        /// </summary>
        /// <returns>BillerDetails</returns>
        public Models.BillerDetails GetBillerDetails()
        {
            // Only DisplayName, AccountId (as BillerAccountId), RunningStatus and ResultStatus are
            // carried over. Links, static id, credential fields, account status and last update
            // time are not copied.
            Models.BillerDetails billerDetails = new Models.BillerDetails()
            {
                DisplayName = DisplayName,
                BillerAccountId = AccountId,
                RunningStatus = RunningStatus,
                ResultStatus = ResultStatus
            };
            return billerDetails;
        }
    }
}
