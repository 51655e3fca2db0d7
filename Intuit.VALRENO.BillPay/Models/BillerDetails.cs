/*
 * Holds one biller account as read from and written to JSON, plus display-only properties marked
 * JsonIgnore that turn its bill data into text for the UI. Amounts and due dates come from the
 * nested BillPresentment when it is present. Otherwise they come from the reminder that
 * ReminderQid names in BillPayHelper.Instance.Reminders, so those two members together decide what
 * most display strings show. RefreshNeeded and GetMFATooltip both read IsMFAAccount,
 * LastUpdatedDateTime and ResultStatus. BillPresentment is also defined here, holding the bill
 * fields nested under "billPresentment".
 */
using Newtonsoft.Json;
using System;
using Intuit.VALRENO.BillPay.Helper;
using System.Diagnostics.CodeAnalysis;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.RestClient.RequestObjects;

namespace Intuit.VALRENO.BillPay.Models
{
    internal class BillerDetails
    {
        public BillerDetails()
        {
            // Set before deserialization runs, so a payload without isImplicitReminderLinking
            // leaves the flag false.
            IsImplicitReminderLinking = false;
        }

        /// <summary>
        /// Null when the payload has no bill data; AmountDueDisplay then falls back to the linked
        /// reminder, and Amount and DueDate to default or empty text.
        /// </summary>
        [JsonProperty("billPresentment")]
        public BillPresentment BillPresentment { get; set; }

        [JsonProperty(PropertyName = "billerQid")]
        public uint BillerQid { get; set; }

        [JsonProperty(PropertyName = "billerID")]
        public string BillerId { get; set; }

        [JsonProperty(PropertyName = "externalID1")]
        public string ExternalId1 { get; set; }

        [JsonProperty(PropertyName = "externalID2")]
        public string ExternalId2 { get; set; }

        [JsonProperty(PropertyName = "achEnabled")]
        public bool AchEnabled { get; set; }

        [JsonProperty(PropertyName = "creditCardEnabled")]
        public bool CreditCardEnabled { get; set; }

        /// <summary>
        /// When true, display properties show MinimumPaymentDue, or the reminder's
        /// AdditionalAmount, instead of the full amount due.
        /// </summary>
        [JsonProperty(PropertyName = "useAdditionalAmount")]
        public bool UseAdditionalAmount { get; set; }

        [JsonProperty("lastDigits")]
        public string LastDigits { get; set; }

        /// <summary>
        /// Kept as text and parsed with DateTime.TryParse in RefreshNeeded and GetMFATooltip; an
        /// unparsable value never counts as stale and gives no tooltip.
        /// </summary>
        [JsonProperty("lastUpdatedDateTime")]
        public string LastUpdatedDateTime {get;set;}

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// ModelAsString compares this against REGULAR_BILL, LOAN, INSURANCE and CREDIT_CARD; any
        /// other value gives an empty label.
        /// </summary>
        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonIgnore]
        public string ErrorMessage { get; set; }


        [JsonProperty("staticBillerID")]
        public string StaticBillerId { get; set; }

        /// <summary>
        /// Serialized as isAMFABiller; it gates both the 24-hour staleness check and the tooltip.
        /// </summary>
        [JsonProperty("isAMFABiller")]
        public bool IsMFAAccount { get; set; }

        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }

         /// <summary>
         /// Not serialized, so this and IsExistingBiller go back to false after a JSON round trip.
         /// </summary>
         [JsonIgnore]
        public bool IsSelected { get; set; }

        [JsonIgnore]
        public bool IsExistingBiller { get; set; }

        [JsonProperty("removeAccount")]
        public bool RemoveAccount { get; set; }

        /// <summary>
        /// Zero means no linked reminder, as NotExplicitlyLinked reads it; every reminder lookup in
        /// this class uses this value as the key.
        /// </summary>
        [JsonProperty("reminderQid")]
        public uint ReminderQid { get; set; }

        [JsonProperty("isImplicitReminderLinking")]
        public bool IsImplicitReminderLinking { get; set; }

        /// <summary>
        /// Prefers BillPresentment; without it, uses the linked reminder, and with neither it keeps
        /// amount 0 and an empty date, e.g. "Amount $0.00 due on " in a US culture.
        /// </summary>
        [JsonIgnore]
        public string AmountDueDisplay
        {
            get
            {
                double amountDue = 0;
                string dueDate = string.Empty;
                if (BillPresentment != null)
                {
                    amountDue = UseAdditionalAmount ? BillPresentment.MinimumPaymentDue : BillPresentment.AmountDue;
                    DateTime parsedTime;
                    // A missing or unparsable DueDate shows today's date rather than failing.
                    if (!DateTime.TryParse(BillPresentment.DueDate, out parsedTime))
                        parsedTime = DateTime.Now;
                    dueDate = parsedTime.ToShortDateString();
                }
                else
                {
                    Reminders reminder = BillPayHelper.Instance.Reminders.TryGetValue(ReminderQid);
                    if(reminder!= null)
                    {
                        amountDue = UseAdditionalAmount ? reminder.AdditionalAmount : reminder.Amount;
                        dueDate = reminder.DueDateTime.ToShortDateString();
                    }
                }
               return string.Format("Amount {0:C2} due on {1}", amountDue, dueDate); 
            }
        }

         /// <summary>
         /// Returns the AwaitingNextBill resource text when there is no BillPresentment or the
         /// chosen amount is zero; a negative amount still passes the Math.Abs check, so -12.5 is
         /// shown as a negative currency value.
         /// </summary>
         [JsonIgnore]
        public string Amount
        {
            get
            {
                string defaultString = Intuit.VALRENO.BillPay.Resource.BillPayResource.AwaitingNextBill;
                if (this.BillPresentment == null)
                {
                    return defaultString;
                }
                else
                {   
                    double amountDue = UseAdditionalAmount?this.BillPresentment.MinimumPaymentDue : this.BillPresentment.AmountDue;
                    if (Math.Abs(amountDue) > 0)
                    {
                        return String.Format("{0:C2}", amountDue);
                    }
                    else
                    {
                        return defaultString;
                    }
                } 
            }
        }

        /// <summary>
        /// Unlike AmountDueDisplay, this never substitutes today's date for a missing or bad due
        /// date.
        /// </summary>
        [JsonIgnore]
        public string DueDate
        {
            get
            {
                // An empty string is returned when no date was parsed.
                bool dateParsed = true;
                DateTime parsedTime;
                if (BillPresentment == null || !DateTime.TryParse(BillPresentment.DueDate, out parsedTime))
                {
                    parsedTime = DateTime.MinValue;
                    dateParsed = false;
                }

                if (!dateParsed)
                {
                    return "";
                }
                return parsedTime.ToShortDateString();
            }
        }

        [JsonIgnore]
        public string ModelAsString
        {
            get
            {
                string modelAsString = "";
                if (Model == "REGULAR_BILL")
                    modelAsString = "Bill";
                else if (Model == "LOAN")
                    modelAsString = "Loan";
                else if (Model == "INSURANCE")
                    modelAsString = "Insurance";
                else if (Model == "CREDIT_CARD")
                    modelAsString = "Credit Card";
                return modelAsString;
            }
        }

        /// <summary>
        /// E.g. Model LOAN with LastDigits 1234 gives "Loan .... 1234"; an unknown Model leaves
        /// only " .... 1234".
        /// </summary>
        [JsonIgnore]
        public string ModelDisplayInternal
        {
            get {  return ModelAsString + " .... " + LastDigits; }
        }

       

        /// <summary>
        /// Wraps that text in parentheses with a space on each side, e.g. " (Loan .... 1234) ".
        /// </summary>
        [JsonIgnore]
        public string ModelDisplay
        {
            get { return  " (" + ModelDisplayInternal + ") "; }
        }

        /// <summary>
        /// False only for a nonzero ReminderQid with IsImplicitReminderLinking false; e.g.
        /// ReminderQid 5 with the flag false gives false, and ReminderQid 0 gives true either way.
        /// </summary>
        [JsonIgnore]
        public bool NotExplicitlyLinked
        {
            get
            {
                return (IsImplicitReminderLinking  && ReminderQid != 0) || ReminderQid == 0;
            }
        }

        /// <summary>
        /// Fills the LinkNewBillerDisplayName resource with DisplayName as {0} and LastDigits as
        /// {1}.
        /// </summary>
        [JsonIgnore]
        public string BillerNameWithLastDigits
        {
            get
            {
                return string.Format(Intuit.VALRENO.BillPay.Resource.BillPayResource.LinkNewBillerDisplayName, DisplayName, LastDigits);
            }
        }

        /// <summary>
        /// Empty when no reminder is found for ReminderQid; unlike ReminderName, this ignores
        /// IsImplicitReminderLinking and quotes the payee name.
        /// </summary>
        [JsonIgnore]
        public string LinkStatusString
        {
            get
            {
                string linkString = "";
                Reminders reminders = BillPayHelper.Instance.Reminders.TryGetValue(ReminderQid);
                if (reminders != null)
                {
                    linkString = "Linked to \"" + reminders.PayeeName + "\"";
                }
                return linkString;
            }
        }

        [JsonProperty("accountID")]
        public string BillerAccountId { get; set; }

        [JsonProperty(PropertyName = "resultStatus")]
        public  string  ResultStatus   { get; set;}

        [JsonProperty(PropertyName = "runningStatus")]
        public  string  RunningStatus   { get; set;}

        [JsonProperty(PropertyName = "startDate")]
        public  string  StartDate   { get; set;}

        [JsonProperty(PropertyName = "skippedReminderDate")]
        public  string  SkippedReminderDate   { get; set;}

        /// <summary>
        /// An implicit link returns an empty string before any lookup, so only explicit links are
        /// named; an explicit link whose reminder is not found reads as not linked.
        /// </summary>
        [JsonIgnore]
        public string ReminderName
        {
            get
            {
                if (IsImplicitReminderLinking)
                {
                    return "";
                }
                Reminders reminders = BillPayHelper.Instance.Reminders.TryGetValue(ReminderQid);
                if (reminders == null)
                {
                    return "Not linked to any reminder";
                }
                return "Linked to " + reminders.PayeeName;
            }

        }

        /// <summary>
        /// Without MFA or a timestamp, only ResultStatus ADDITIONAL_DATA_REQUIRED triggers a
        /// refresh. For MFA billers, an update more than 24 hours old also triggers one, e.g. 25
        /// hours ago gives true. An unparsable timestamp returns false even when that status is
        /// set.
        /// </summary>
        public bool RefreshNeeded()
        {
            if (!IsMFAAccount || string.IsNullOrWhiteSpace(LastUpdatedDateTime))
            {
                return this.ResultStatus == "ADDITIONAL_DATA_REQUIRED";
            }
            else
            {
                DateTime lastUpdate;
                // Check if last update is greater than 24 hrs
                return DateTime.TryParse(LastUpdatedDateTime, out lastUpdate)
                        && ((DateTime.Now - lastUpdate) > TimeSpan.FromHours(24) || this.ResultStatus == "ADDITIONAL_DATA_REQUIRED");
            }
        }
        /// <summary>
        /// Fills MFATooltipText with the last update's short date as {0} and short time as {1}; no
        /// MFA, or a blank or unparsable timestamp, gives an empty string.
        /// </summary>
        public string GetMFATooltip()
        {
            if (!IsMFAAccount || string.IsNullOrWhiteSpace(LastUpdatedDateTime))
            {
                return "";
            } 
            string staticText = Intuit.VALRENO.BillPay.Resource.BillPayResource.MFATooltipText;
            DateTime lastUpdate;
            if (DateTime.TryParse(LastUpdatedDateTime, out lastUpdate))
            {
                    return string.Format(staticText, lastUpdate.ToShortDateString(), lastUpdate.ToShortTimeString());
            }
            return "";
        }
    }

    /// <summary>
    /// AmountDue and MinimumPaymentDue feed the display properties of BillerDetails, with
    /// UseAdditionalAmount choosing between them.
    /// </summary>
    public class BillPresentment
    {
        [JsonProperty(PropertyName = "amountDue")]
        public double AmountDue { get; set; }

        [JsonProperty(PropertyName = "autoPay")]
        public bool AutoPay { get; set; }

        [JsonProperty(PropertyName = "currencySymbol")]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Kept as text; readers parse it with DateTime.TryParse and handle failure themselves.
        /// </summary>
        [JsonProperty(PropertyName = "dueDate")]
        public string DueDate { get; set; }

        [JsonProperty(PropertyName = "minimumPaymentDue")]
        public double MinimumPaymentDue { get; set; }

        [JsonProperty(PropertyName = "paidStatus")]
        public BillerStatus PaidStatus { get; set; }

        [JsonProperty(PropertyName = "pastDueAmount")]
        public double PastDueAmount { get; set; }

        [JsonProperty(PropertyName = "pastDueStatus")]
        public string PastDueStatus { get; set; }
    }
}
