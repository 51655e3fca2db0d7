/*
 * Holds one JSON payload: the Accounts, Billers and Bills arrays and the BillPresentmentActive
 * flag. Bills is read into Reminders objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.Models
{
    class BillPayLists
    {
        [JsonProperty("Accounts")]
        public List<FundingAccountDetails> AccountList { get; set; }

        [JsonProperty("Billers")]
        public List<BillerDetails> BillerList { get; set; }

        [JsonProperty("Bills")]
        public List<Reminders> RemindersList { get; set; }

        [JsonProperty("BillPresentmentActive")]
        public bool BillPresentmentActive { get; set; }
    }

}
