namespace Intuit.VALRENO.BillPay.RestClient.RequestObjects
{
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using Newtonsoft.Json;

    /// <summary>
    /// Security Answers
    /// </summary>
    [JsonObject()]
    internal class SecurityAnswers
    {
        /// <summary>
        /// Gets or sets question
        /// </summary>
        [JsonProperty("question")]
        public string Question { get; set; }

        /// <summary>
        /// Gets or sets answer
        /// </summary>
        [JsonProperty("answer")]
        public string Answer { get; set; }

        /// <summary>
        /// Gets or sets list of question
        /// </summary>
        [JsonIgnore]
        public List<string> ListSecurityQueOptions { get; set; }
    }

    /// <summary>
    /// Biller Account Collection
    /// </summary>
    [JsonObject()]
    internal class BillerAccounts
    {
        /// <summary>
        /// Initializes a new instance of the BillerAccounts class.
        /// </summary>
        public BillerAccounts()
        {
            // Starts with an empty collection so callers can add to or read it without a null
            // check.
            this.BillerAccount = new BillerAccountsCollection(); 
        }

        /// <summary>
        /// Gets or sets billerAccount
        /// </summary>
        [JsonProperty("billAccount")]
        public BillerAccountsCollection BillerAccount { get; set; }
    }

    /// <summary>
    /// Biller Account which deserialize when collection has only one account
    /// </summary>
    [JsonObject()]
    internal class BillerAccountsLoner
    {
        /// <summary>
        /// Gets or sets billerAccount
        /// </summary>
        [JsonProperty("billAccount")]
        public BillerAccount BillerAccount { get; set; }
    }

    /// <summary>
    /// Accounts are keyed by AccountId, so adding two accounts with the same id throws, and an item
    /// with a null id cannot be looked up by key.
    /// </summary>
    internal class BillerAccountsCollection : KeyedCollection<string, BillerAccount>
    {
        protected override string GetKeyForItem(BillerAccount item)
        {
            return item.AccountId;
        }
    }
        


    /// <summary>
    /// Biller  Account Request Object (to create a biller a/c)
    /// </summary>
    [JsonObject()]
    internal class BillerAccountRequest
    {
        /// <summary>
        /// Gets or sets optionalLinkedStaticBillerID
        /// </summary>
        [JsonProperty("optionalLinkedStaticBillerID")]
        public string OptionalLinkedStaticBillerId { get; set; }

        /// <summary>
        /// Gets or sets accountCredentialFields
        /// </summary>
        [JsonProperty("accountCredentialFields")]
        public AccountCredentialFields AccountCredentialFields { get; set; }

        /// <summary>
        /// Gets or sets securityAnswers
        /// </summary>
        [JsonProperty("securityAnswers")]
        public List<SecurityAnswers> ListSecurityAnswers { get; set; }
        
        /// <summary>
        /// Gets or sets accountID
        /// </summary>
        [JsonProperty("accountID")]
        public string AccountId { get; set; }

        /// <summary>
        /// Gets or sets staticBillerID
        /// </summary>
        [JsonProperty("staticBillerID")]
        public string StaticBillerId { get; set; }
    }

    /// <summary>
    /// Account Credentials Field
    /// </summary>
    [JsonObject()]
    internal class AccountCredentialFields
    {
        /// <summary>
        /// Gets or sets userName
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets password
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets customField1
        /// </summary>
        [JsonProperty("customField1")]
        public string CustomField1 { get; set; }

        /// <summary>
        /// Gets or sets customField2
        /// </summary>
        [JsonProperty("customField2")]
        public string CustomField2 { get; set; }
    }

    /// <summary>
    /// Link Details
    /// </summary>
    [JsonObject()]
    internal class Link
    {
        /// <summary>
        /// Gets or sets href
        /// </summary>
        [JsonProperty("href")]
        public string Href { get; set; }

        /// <summary>
        /// Gets or sets rel
        /// </summary>
        [JsonProperty("rel")]
        public string Rel { get; set; }
    }

    /// <summary>
    /// Bill Pay Credentials
    /// </summary>
    [JsonObject()]
    internal class CredentialFields
    {
        /// <summary>
        /// Gets or sets userName
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets password
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets customField1
        /// </summary>
        [JsonProperty("customField1")]
        public string CustomField1 { get; set; }

        /// <summary>
        /// Gets or sets customField2
        /// </summary>
        [JsonProperty("customField2")]
        public string CustomField2 { get; set; }
    }
}
