/*
 * Wraps the stored bill pay state under a BillPayData key: funding accounts, billers, reminders
 * under the JSON name Bills, a bill presentment flag and the last refresh time as text.
 */
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.Models
{
    internal class BillPayData
    {
        [JsonProperty("BillPayData")]
        public BillPayDataCollections BillPayDataCollections { get; set; }
    }


    internal class BillPayDataCollections
    {
        [JsonProperty("Accounts")]
        public FundingAccountCollection Accounts { get; set; }

        [JsonProperty("Billers")]
        public BillerDetailsCollection Billers { get; set; }

        [JsonProperty("Bills")]
        public RemindersCollection Reminders { get; set; }

        [JsonProperty("BillPresentmentActive")]
        public bool BillPresentmentActive { get; set; }

        [JsonProperty("lastRefreshDateTime")]
        public string LastRefreshDateTime {get; set;}

    }
}
