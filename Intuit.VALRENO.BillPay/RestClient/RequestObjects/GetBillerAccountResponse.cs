/*
 * Gives the shape of a biller-account response read with Newtonsoft.Json. The top-level
 * billAccount object maps to BillAccount, whose camelCase keys map to the properties below. A key
 * missing from the JSON leaves its property null or empty.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.RestClient.RequestObjects
{
    /// <summary>
    /// ExcludeFromCodeCoverage applies only to this wrapper class, not to BillAccount.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [JsonObject]
    class GetBillerAccountResponse
    {
        [JsonProperty("billAccount")]
        public BillAccount BillAccount { get; set; }
    }

    [JsonObject]
    class BillAccount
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

        /// <summary>
        /// The status fields stay plain strings, so callers compare them as text.
        /// </summary>
        [JsonProperty("resultStatus")]
        public string ResultStatus { get; set; }

        [JsonProperty("accountStatus")]
        public string AccountStatus { get; set; }

        [JsonProperty("runningStatus")]
        public string RunningStatus { get; set; }
    }
}
