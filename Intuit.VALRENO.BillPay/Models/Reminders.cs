/*
 * Holds one bill reminder read from the plugin's JSON and turns it into rows for display. The
 * JsonProperty names map the plugin's keys, and the JsonIgnore properties are computed for the UI.
 * CopyDataFromBiller fills amounts, due date and status from a biller's bill presentment, and
 * GetBillPresentment builds a presentment back from the first adjustment. GetReminderDisplays
 * builds one row per adjustment, one for a recorded payment, or a single "no online bill" row.
 * Each row comes from GetReminderDisplay, which reads the shared BillPayHelper.Instance biller and
 * account collections, so those must be loaded before any row is built.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Resource;

namespace Intuit.VALRENO.BillPay.Models
{
    internal class Reminders
    {
        public Reminders()
        {
            IsImplicitBillerLinking = false;
        }

        /// <summary>
        /// qid is the reminder's own id; billerQid below is the key GetReminderDisplay uses to look
        /// the biller up in BillPayHelper.Instance.Billers.
        /// </summary>
        [JsonProperty("qid")]
        public uint BillQid { get; set; }
        [JsonProperty("isImplicitBillerLinking")]
        public bool IsImplicitBillerLinking { get; set; }
        [JsonProperty("accountQid")]
        public uint AccountQid { get; set; }
        [JsonProperty("payeeName")]
        public string PayeeName { get; set; }
        [JsonProperty("amount")]
        public double Amount { get; set; }
        [JsonProperty("startDate")]
        public string StartDate { get; set; }
        [JsonProperty("frequency")]
        public BillFrequencyType BillFrequencyType { get; set; }
        [JsonProperty("nextDueDate")]
        public string NextDueDate { get; set; }
        [JsonProperty("billerQid")]
        public uint BillerQid { get; set; }
        [JsonProperty("billerStatus")]
        public BillerStatus BillerStatus { get; set; }
        [JsonProperty("additionalAmt")]
        public double AdditionalAmount { get; set; }
        [JsonProperty("schTxnType")]
        public ReminderType ReminderType { get; set; }
        /// <summary>
        /// May be null or empty. Each entry becomes its own display row, and only the first one
        /// feeds GetBillPresentment.
        /// </summary>
        [JsonProperty("adjustments")]
        public List<Adjustment> Adjustments { get; set; }
        [JsonProperty("paymentDate")]
        public string PaymentDate { get; set; }
        [JsonProperty("paymentAmount")]
        public double PaymentAmount { get; set; }
        [JsonProperty("paymentStatus")]
        public int PaymentStatus { get; set; }
        /// <summary>
        /// When blank or whitespace, GetReminderDisplay shows the biller's ModelAsString instead.
        /// </summary>
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonIgnore]
        public string AmountAsString
        {
            get
            {
                // C2 follows the current culture's currency format, so 12.5 shows as $12.50 under
                // en-US.
                return string.Format("{0:C2}", Amount);
            }
        }
        [JsonIgnore]
        public DateTime DueDateTime
        {
            get
            {
                DateTime nextDueDate;
                // A null or unparsable NextDueDate falls back to the current time, so this never
                // throws but can show today's date.
                return DateTime.TryParse(NextDueDate, out nextDueDate) ? nextDueDate : DateTime.Now;
            }
        }
        [JsonIgnore]
        public string DueDetails
        {
            get 
            {
                // The resource format receives the currency amount first and the short due date
                // second.
                return string.Format(BillPayResource.DueDetails, AmountAsString, DueDateTime.ToShortDateString());
            }
        }

        public override string ToString()
        {
            return PayeeName;
        }

        /// <summary>
        /// biller must not be null. A missing BillPresentment is replaced on the biller itself with
        /// a zeroed one, so the biller is changed as a side effect.
        /// </summary>
        public void CopyDataFromBiller(BillerDetails biller)
        {
            if (biller.BillPresentment == null)
                biller.BillPresentment = new BillPresentment { AmountDue = 0, MinimumPaymentDue = 0 };

            // Example: with AmountDue 100 and MinimumPaymentDue 25, UseAdditionalAmount gives
            // Amount 25 and AdditionalAmount 100; without it, Amount is 100 and AdditionalAmount
            // is 25.
            if (biller.UseAdditionalAmount)
            {
                //Scenario: userRemindersetting is AdditionalAmount,set AmountDue as AdditionalAmt
                Amount = biller.BillPresentment.MinimumPaymentDue;
                AdditionalAmount = biller.BillPresentment.AmountDue;
            }
            else
            {
                //Scenario: userRemindersetting is Amount,set AmountDue as Amount
                Amount = biller.BillPresentment.AmountDue;
                AdditionalAmount = biller.BillPresentment.MinimumPaymentDue;
            }

            BillerQid = biller.BillerQid;
            DateTime date;
            // The biller's due date is rewritten in the current culture's short date form. An
            // unparsable date clears NextDueDate, which DueDateTime later reads as now.
            NextDueDate = DateTime.TryParse(biller.BillPresentment.DueDate, out date) ? date.ToShortDateString() : string.Empty;
            // Any frequency already on the reminder is overwritten.
            BillFrequencyType = BillFrequencyType.Monthly;
            BillerStatus = biller.BillPresentment.PaidStatus;
        }
        /// <summary>
        /// Always returns at least one row. Adjustment rows come first, then the payment row.
        /// </summary>
        public List<ReminderDisplay> GetReminderDisplays()
        {
            var remindersList = new List<ReminderDisplay>();

            if (Adjustments != null && Adjustments.Count > 0)
            {
                ReminderDisplay display;
                DateTime adjustmentDate;
                foreach (Adjustment adjustment in Adjustments)
                {
                    // Each row starts as a full copy from GetReminderDisplay. Its amount, date and
                    // status are then replaced with the adjustment's values.
                    display = GetReminderDisplay();
                    display.Amount = adjustment.AdjustmentAmount;
                    display.DueDate = DateTime.TryParse(adjustment.AdjustmentDate, out adjustmentDate) ? adjustmentDate : DateTime.Now;
                    display.BillerStatus = adjustment.AdjustmentStatus;
                    remindersList.Add(display);
                }
            }

            if (!string.IsNullOrEmpty(PaymentDate))
            {
                ReminderDisplay paymentDisplay = GetReminderDisplay();
                paymentDisplay.Amount = PaymentAmount;
                DateTime paymentDate;
                paymentDisplay.DueDate = DateTime.TryParse(PaymentDate, out paymentDate) ? paymentDate : DateTime.Now;
                // A payment row is always marked Paid, whatever the reminder's own status.
                paymentDisplay.BillerStatus = BillerStatus.Paid;
                remindersList.Add(paymentDisplay);
            }

            if (remindersList.Count == 0)
            {
                ReminderDisplay display = GetReminderDisplay();
                // Only reached with no adjustments and no payment date.
                display.NoOnlineBill = true;
                remindersList.Add(display);
            }

            return remindersList;
        }

        /// <summary>
        /// With no adjustments, this returns an empty BillPresentment. Otherwise it maps the
        /// pairing of CopyDataFromBiller back, with the first adjustment's amount standing where
        /// Amount was. Example: AdditionalAmount 25 and first adjustment 100 give AmountDue 25 and
        /// MinimumPaymentDue 100 when useAdditionalAmount is true, and AmountDue 100 and
        /// MinimumPaymentDue 25 when it is false.
        /// </summary>
        public BillPresentment GetBillPresentment(bool useAdditionalAmount)
        {
            if (Adjustments != null && Adjustments.Count >= 1)
            {
                return new BillPresentment
                {
                    DueDate = DueDateTime.ToShortDateString(),
                    AmountDue = useAdditionalAmount ? AdditionalAmount : Adjustments[0].AdjustmentAmount,
                    MinimumPaymentDue = useAdditionalAmount ? Adjustments[0].AdjustmentAmount : AdditionalAmount
                };
            }

            return new BillPresentment();
        }

        private ReminderDisplay GetReminderDisplay()
        {
            // BillPayLists and its collections must be loaded. An unknown BillerQid yields a blank
            // ReminderDisplay with none of the reminder's fields copied.
            if (!BillPayHelper.Instance.Billers.Contains(BillerQid))
                return new ReminderDisplay();

            // Contains is checked first, so the keyed indexer does not throw for a missing key.
            BillerDetails biller = BillPayHelper.Instance.Billers[BillerQid];
            DateTime dueDate;

            ReminderDisplay display = new ReminderDisplay
            {
                BillQid = BillQid,
                BillerQid = BillerQid,
                AccountQid = AccountQid,
                IsImplicitBillerLinking = IsImplicitBillerLinking,
                PayeeName = PayeeName,
                Amount = Amount,
                DueDate = DateTime.TryParse(NextDueDate, out dueDate) ? dueDate : DateTime.Now,
                BillerStatus = BillerStatus,
                AdditionalAmount = AdditionalAmount,
                ReminderType = ReminderType,
                //Biller Properties
                IsCreditCard = (biller.Model == "CREDIT_CARD"),
                LastUpdatedDateTime = biller.LastUpdatedDateTime,
                BillerAccountId = biller.BillerAccountId,
                StaticBillerId = biller.StaticBillerId,
                DisplayName = biller.DisplayName,
                Model = biller.Model,
                Category = String.IsNullOrWhiteSpace(Category) ? biller.ModelAsString : Category,
                LinkUnlinkText = IsImplicitBillerLinking ? BillPayResource.LinkToReminderMenuText : String.Format(BillPayResource.UnlinkFromReminderMenuText, PayeeName)
            };
            display.UseAdditionalAmount = biller.UseAdditionalAmount;
            // The menu offers the opposite of the biller's current amount setting.
            display.CreditCardSwitchText = display.UseAdditionalAmount ? BillPayResource.DefaultToTotalAmountMenuText : BillPayResource.DefaultToMinimumAmountMenuText;

            // A known error for the biller's result status marks the row as an error and leaves
            // the MFA fields unset.
            ErrorsInfo errorInfo = ErrorHandlingHelper.GetErrorHandler(biller.ResultStatus);
            if (errorInfo != null)
            {
                display.ShowError = true;
                display.ResultStatus = errorInfo.ShortMessage;
            }
            else
            {
                display.MFARefreshNeeded = biller.RefreshNeeded();
                display.MFATooltip = biller.GetMFATooltip();
            }

            // Implicitly linked reminders return before the account lookup, so AccountName stays
            // unset.
            if (IsImplicitBillerLinking)
                return display;

            FundingAccountDetails account = BillPayHelper.Instance.Accounts.TryGetValue(AccountQid);
            // A null account lookup gives an empty name rather than failing.
            display.AccountName = account != null ? account.AccountName : "";

            return display;
        }
    }
}
