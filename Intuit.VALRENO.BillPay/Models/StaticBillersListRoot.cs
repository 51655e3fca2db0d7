/*
 * Shapes the static biller catalog for JSON, with a root holding a StaticBillers object. In
 * StaticBillersListRoot the StaticBiller field under it is a list, while in StaticBillersRoot it
 * is a single object. StaticBillerDetail carries one catalog entry and derives a labelled display
 * name from its model.
 */
using Intuit.VALRENO.BillPay.RestClient.RequestObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Intuit.VALRENO.BillPay.Models
{
    internal class StaticBillersListRoot
    {
        [JsonProperty("StaticBillers")]
        public StaticBillersList StaticBillersList { get; set; } 
    }

    /// <summary>
    /// Same JSON names as StaticBillersListRoot but holding a single biller, for payloads with one
    /// object under StaticBiller.
    /// </summary>
    internal class StaticBillersRoot
    {
        [JsonProperty("StaticBillers")]
        public StaticBillers StaticBillers { get; set; }
    }

    internal class StaticBillers
    {
        [JsonProperty("StaticBiller")]
        public StaticBillerDetail StaticBillerDetail { get; set; }
    }

    internal class StaticBillersList
    {
       [JsonProperty("StaticBiller")]
        public List<StaticBillerDetail> StaticBillerDetail { get; set; }
    }

    [JsonObject]
    internal class StaticBillerDetail
    {
        [JsonProperty("createdTime")]
        public String CreatedTime { get; set; }

        [JsonProperty("credentialFields")]
        public CredentialFields CredentialFields { get; set; }

        [JsonProperty("displayName")]
        public String DisplayName { get; set; }

        [JsonProperty("model")]
        public String Model { get; set; }

        [JsonProperty("optionalLinkedStaticBillerID")]
        public String OptionalLinkedStaticBillerId { get; set; }

        [JsonProperty("staticBillerID")]
        public String StaticBillerId { get; set; }

        [JsonProperty("updateTime")]
        public String UpdateTime { get; set; }

        /// <summary>
        /// Appends the model label in parentheses, e.g. DisplayName "City Water" with Model LOAN
        /// gives "City Water (Loan)"; an unknown Model gives an empty string, not the bare name.
        /// </summary>
        [JsonIgnore]
        public String DisplayNameWithModal {
            get
            {
                String modelAsString="";
                if (Model == "REGULAR_BILL")
                    modelAsString = DisplayName + " " + "(Bill)";
                else if (Model == "LOAN")
                    modelAsString = DisplayName + " " + "(Loan)";
                else if (Model == "INSURANCE")
                    modelAsString = DisplayName + " " + "(Insurance)";
                else if (Model == "CREDIT_CARD")
                    modelAsString = DisplayName + " " + "(Credit Card)";

                return modelAsString;
            }
        }

        /// <summary>
        /// Not part of the JSON, so it only holds what is set in memory.
        /// </summary>
        [JsonIgnore]
        public string BillerAccountId { get; set; }
    }
}
