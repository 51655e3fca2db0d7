/*
 * Backs a dialog page that turns one biller's bill into a stored payment reminder. The constructor
 * copies the biller's name, takes the helper's funding accounts, selects the first one, and fills
 * a fixed frequency list with monthly preselected. Forward navigation is allowed only while the
 * payee name is not blank and an account is selected. Going forward builds a reminder from the
 * biller, the chosen frequency and the chosen account, and serializes it to JSON for the app
 * manager. The window's content then switches to the account summary page, whether or not storing
 * succeeded.
 */
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.VALRENO.BillPay.Views;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    internal class AddReminderVm : BillPayPageNavigationVm
    {
        /// <summary>
        /// Active biller details
        /// </summary>
        readonly BillerDetails biller;

        /// <summary>
        /// Private fields
        /// </summary>
        private string payeeName;
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AddReminderVm(Window parent, BillerDetails billerDetails)
        {
            TrackEvent("CreateReminder/Launched");
            biller = billerDetails;
            PayeeName = biller.DisplayName;
            this.MainModalWindow = parent;
            AvailableFundingAccounts = BillPayHelper.Instance.Accounts.ToList();
            // With no accounts the index is -1, which keeps CanNavigateForwardExecute false, so
            // CreateNewReminder never indexes an empty list.
            SelectedAccntIndex = AvailableFundingAccounts.Count > 0 ? 0 : -1;

            PopulateBillFrequencyList();
        }

        #endregion Constructor

        #region Implementation
        /// <summary>
        /// Populate BillFrequency list
        /// </summary>
        private void PopulateBillFrequencyList()
        {
            FrequencyList = new List<FrequencyData>()
            {
                new FrequencyData(){ DisplayName=BillPayResource.BillFrequencyWeekly,BillFrequencyType = BillFrequencyType.Weekly},
                new FrequencyData(){ DisplayName=BillPayResource.BillFrequencyBiWeekly,BillFrequencyType = BillFrequencyType.EveryTwoWeeks},
                new FrequencyData(){ DisplayName=BillPayResource.BillFrequencyMonthly,BillFrequencyType = BillFrequencyType.Monthly},
                new FrequencyData(){ DisplayName=BillPayResource.BillFrequencyQuarterly,BillFrequencyType = BillFrequencyType.Quarterly},
                new FrequencyData(){ DisplayName=BillPayResource.BillFrequencyYearly,BillFrequencyType = BillFrequencyType.Yearly}
            };
            // Index 2 is the third entry above, so monthly is the default choice.
            SelectedFrequency = FrequencyList[2];
        }
        #endregion Implementation

        #region Public Properties
        /// <summary>
        /// List of funding accounts
        /// </summary>
        public List<FundingAccountDetails> AvailableFundingAccounts
        {
            get;
            set;
        }

        /// <summary>
        /// List of unconfigured biller
        /// </summary>
        public List<BillerDetails> UnconfiguredBillerList
        {
            get;
            set;
        }

        /// <summary>
        /// Selected frequency data
        /// </summary>
        public FrequencyData SelectedFrequency
        {
            get;
            set;
        }

        /// <summary>
        /// List of frequency dat
        /// </summary>
        public List<FrequencyData> FrequencyList
        {
            get;
            set;
        }

        /// <summary>
        /// Add reminder window header
        /// </summary>
        public string AddReminderHeader
        {
            // The header is formatted from the biller's display name, not from PayeeName, so
            // editing the name box leaves the header unchanged.
            get { return string.Format(BillPayResource.AddReminderHeaderText, biller.DisplayName); }
        }

        /// <summary>
        /// Unique name for reminder
        /// </summary>
        public string PayeeName
        {
            get
            {
                return payeeName;
            }
            set
            {
                payeeName = value;
                // Raising CanExecuteChanged after each edit makes the forward button re-run
                // CanNavigateForwardExecute, so it is disabled as soon as the name becomes blank
                // or whitespace.
                RaisePropertyChanged(() => PayeeName);
                NavigateForwardCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Amount due for the biller
        /// </summary>
        public string AmountDue
        {
            get { return biller.Amount; }
        }

        /// <summary>
        /// Due datefor the biller
        /// </summary>
        public string DueDate
        {
            get { return biller.DueDate; }
        }
        /// <summary>
        /// Selected funding account index
        /// </summary>
        public int SelectedAccntIndex
        {
            get;
            set;
        }
        #endregion Public Properties

        #region Navigation implementation

        /// <summary>
        /// Navigation back handler
        /// </summary>
        protected override void OnNavigateBackExecuted()
        {
            TrackEvent("CreateReminder/NavigateBack");
            OpenAccountSummaryPage();
        }

        /// <summary>
        /// Forward navigation handler
        /// </summary>
        protected override void OnNavigateForwardExecuted()
        {
            TrackEvent("CreateReminder/NavigateForward");
            // Any exception while storing is caught inside CreateNewReminder, so the summary page
            // below still opens after a failed save.
            CreateNewReminder();

            // Open account summary page
            OpenAccountSummaryPage();
        }

        /// <summary>
        /// Forwatrd navigation check
        /// </summary>
        /// <returns></returns>
        protected override bool CanNavigateForwardExecute()
        {
            // Both conditions must hold: a name made only of spaces, or an index of -1 from an
            // empty account list, disables the forward command.
            return !string.IsNullOrWhiteSpace(PayeeName) && SelectedAccntIndex != -1;
        }

        /// <summary>
        /// Check if backward navigation is enabled
        /// </summary>
        /// <returns></returns>
        protected override bool CanNavigateBackExecute()
        {
            // Back navigation is offered only when a biller list was supplied from outside, since
            // OpenAccountSummaryPage would otherwise have only this one biller to show.
            if (null != UnconfiguredBillerList)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Open billpayment page
        /// </summary>
        private void OpenAccountSummaryPage()
        {
            // When no list was supplied, the summary page gets a one-item list holding just this
            // biller.
            MainModalWindow.Content = new BillerAccountSummaryPage(MainModalWindow, UnconfiguredBillerList ?? new List<BillerDetails> { biller });
        }

        /// <summary>
        /// Create new bill payment reminder
        /// </summary>
        private void CreateNewReminder()
        {
            // The stored amount comes from the bill presentment's amount due, while the AmountDue
            // property shown on the page reads biller.Amount.
            Reminders newReminder = new Reminders()
            {
                PayeeName = PayeeName,
                IsImplicitBillerLinking = false,
                Amount = biller.BillPresentment.AmountDue,
                StartDate = DateTime.Now.ToShortDateString(),
                BillFrequencyType = SelectedFrequency.BillFrequencyType,
                AccountQid = AvailableFundingAccounts[SelectedAccntIndex].Qid,
                BillerQid = biller.BillerQid
            };
            DateTime nextDueDate;
            // The next due date falls back in two steps. An empty DueDate reuses the start date,
            // which is today's short date. A non-empty value that DateTime.TryParse rejects also
            // becomes today. Only a parsable value keeps its own date, reformatted in the current
            // culture's short format.
            newReminder.NextDueDate = string.IsNullOrEmpty(DueDate) ? newReminder.StartDate : DateTime.TryParse(DueDate, out nextDueDate) ? nextDueDate.ToShortDateString() : DateTime.Now.ToShortDateString();

            string strSerial;
            try
            {
                strSerial = JsonConvert.SerializeObject(newReminder);
                // The app manager is resolved from the container by its string key on each save
                // rather than held in a field.
                IQWAppManager qwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                qwAppManager.StoreReminderInformation(strSerial);
            }
            catch(Exception ex)
            {
                // Failures are only tracked and logged; the user gets no message, and the caller
                // carries on to the summary page.
                TrackEvent("Failed/ReminderStore");
                LogData("Exception in Storing reminders to qdb"+ ex.Message,Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.NoLogWindow);
            }
        }
        #endregion Private methods

        #region Intenrnal class
        /// <summary>
        /// Pairs a localized label with its frequency value, so the list can display one and store
        /// the other.
        /// </summary>
        internal class FrequencyData
        {
            public string DisplayName
            {
                get;
                set;
            }

            public BillFrequencyType BillFrequencyType
            {
                get;
                set;
            }
        }
        #endregion
    }
}
