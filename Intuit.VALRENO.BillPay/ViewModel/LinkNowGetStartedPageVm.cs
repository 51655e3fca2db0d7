using System;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.Views;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Windows;
using Intuit.VALRENO.BillPay.Utility;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// This class will contol the flow of link it now get started page
    /// </summary>
    class LinkNowGetStartedPageVm : BillPayPageNavigationVm
    {
        private readonly uint reminderQid;
        private readonly Reminders reminder;
        private int selectedBillerIndex;

        /// <summary>
        /// Default contructor
        /// </summary>
        /// <param name="showLinkItNowPage">bool add acct summary link now flag</param>
        /// <param name="remQid">remuinder qid</param>
        public LinkNowGetStartedPageVm(bool showLinkItNowPage, uint remQid)
        {
            TrackEvent("LinkNowGetStartedPage/Launched");
            IsInUserOptionMode = showLinkItNowPage;
            this.reminderQid = remQid;
            
            // Only billers not explicitly linked are offered, so an existing explicit link is
            // never overwritten from this page.
            AvailableBillers = new ObservableCollection<BillerDetails>();
            foreach (BillerDetails biller in BillPayHelper.Instance.Billers)
            {
                if (biller.NotExplicitlyLinked)
                {
                    AvailableBillers.Add(biller);
                }
            }

            // An empty list leaves the index at -1, which shows the no-biller message and disables
            // forward navigation until a biller exists.
            this.SelectedBillerIndex = this.AvailableBillers.Count == 0 ? -1 : 0;
            //set the payee name  and amount info
            this.reminder = BillPayHelper.Instance.Reminders.TryGetValue(remQid);
            //open modal window of available biller search
            this.AddBillerLinkCommand = new DelegateCommand(() =>
            {
                this.TrackEvent("LinkNowGetStartedPage/SearchBillerFlow");
                // The search page reads BillerToSearch while it is being constructed, so the payee
                // name is set just before and cleared right after, keeping it from prefilling
                // later searches.
                BillPayHelper.Instance.BillerToSearch = this.reminder != null ? this.reminder.PayeeName : string.Empty;
                MainModalWindow.Content = new BillersSearchPage(this.MainModalWindow, this.CurrentPage, remQid);
                BillPayHelper.Instance.BillerToSearch = string.Empty;
                Intuit.VALRENO.BillPay.Utility.Utility.RedrawBillTabAfterBpActivation();
            });

            // With no candidate billers there is nothing to pick, so this command falls through to
            // the same search flow as AddBillerLinkCommand.
            this.CheckAvailabilityCommand = new DelegateCommand(() =>
            {
                TrackEvent("LinkNowGetStartedPage/UserChooseLinkNow");
                if (AvailableBillers.Count > 0)
                {
                    TrackEvent("LinkNowGetStartedPage/SelectBiller");
                    // IsInUserOptionMode has a plain auto-property setter, so the change must be
                    // raised here for the view to switch to biller selection.
                    IsInUserOptionMode = false;
                    RaisePropertyChanged(() => IsInUserOptionMode);
                    RaisePropertyChanged(() => ShowBackButton);
                }
                else
                {
                    TrackEvent("LinkNowGetStartedPage/SearchBillerFlow");
                    BillPayHelper.Instance.BillerToSearch = this.reminder != null ? this.reminder.PayeeName : string.Empty;
                    MainModalWindow.Content = new BillersSearchPage(this.MainModalWindow, this.CurrentPage, remQid);
                    BillPayHelper.Instance.BillerToSearch = string.Empty;
                    Intuit.VALRENO.BillPay.Utility.Utility.RedrawBillTabAfterBpActivation();
                }
            });
        }

        /// <summary>
        /// Payee name attached to remainder
        /// </summary>
        public string PayeeName { get { return reminder.PayeeName; } }

        /// <summary>
        /// amount attached to the remainder
        /// </summary>
        public string AmountAsString { get { return reminder.AmountAsString; } }

        /// <summary>
        /// next due date attached to the remainder
        /// </summary>
        public string NextDueDate
        {
            // An unparsable or missing due date shows today's date rather than an empty field.
            get
            {
                DateTime dueDate;
                var success = DateTime.TryParse(reminder.NextDueDate, out dueDate);
                return success ? dueDate.ToShortDateString() : DateTime.Now.ToShortDateString();
            }
        }

        /// <summary>
        /// Account name attached to remainder
        /// </summary>
        public string AccountName
        {
            get
            {
                // A reminder whose funding account is not in the account cache shows an empty
                // account name.
                var fundingAccount = BillPayHelper.Instance.Accounts.TryGetValue(reminder.AccountQid);
                return (fundingAccount == null) ? String.Empty : fundingAccount.AccountName;
                
            }
        }

        /// <summary>
        /// Bool Is in user option mode
        /// </summary>
        public bool IsInUserOptionMode { get; set; }

        /// <summary>
        /// Add biller link delegate command
        /// </summary>
        public DelegateCommand AddBillerLinkCommand { get; set; }

        /// <summary>
        /// Check availability delegate command
        /// </summary>
        public DelegateCommand CheckAvailabilityCommand { get; set; }

        /// <summary>
        /// Available billers 
        /// </summary>
        public ObservableCollection<BillerDetails> AvailableBillers { get; set; }

        /// <summary>
        /// Selected biller index
        /// </summary>
        public int SelectedBillerIndex
        {
            get { return this.selectedBillerIndex; }
            set
            {
                this.selectedBillerIndex = value;
                this.ShowNoBillerMessage = this.selectedBillerIndex == -1;
                // Forward navigation depends on the index, so its enabled state is re-evaluated on
                // every change, including the one made in the constructor.
                this.NavigateForwardCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Bool show not biller message
        /// </summary>
        public bool ShowNoBillerMessage { get; set; }

        /// <summary>
        /// Link to biller name
        /// </summary>
        public string LinkToBillerText
        {
            get { return string.Format(BillPayResource.LinkToBillerText, this.reminder.PayeeName); }
        }

        /// <summary>
        /// Bool show back navigation command
        /// </summary>
        public bool ShowBackButton
        {
            get { return !this.IsInUserOptionMode && this.PreviousPage != null; }
        }

        /// <summary>
        /// Back navigation method
        /// </summary>
        protected override void OnNavigateBackExecuted()
        {
            TrackEvent("LinkNowGetStartedPage/NaviateBack");
            if (this.PreviousPage != null)
            {
                this.MainModalWindow.Content = this.PreviousPage;
            }
            else
            {
                this.MainModalWindow.Close();
            }
        }

        /// <summary>
        /// Raise an event if we can navigate forward
        /// </summary>
        /// <returns></returns>
        protected override bool CanNavigateForwardExecute()
        {
            return (this.SelectedBillerIndex >= 0);
        }

        /// <summary>
        /// Callback method on biller selection event.this method stores biller info and reminder link info to qdb.
        /// </summary>
        protected override void OnNavigateForwardExecuted()
        {
            TrackEvent("LinkNowGetStartedPage/NavigateForward");

            // The presentment is taken from the reminder the biller was previously tied to, if
            // any; otherwise an empty presentment is ensured so it is never null when serialized.
            BillerDetails biller = this.AvailableBillers[this.SelectedBillerIndex];
            Reminders rem = BillPayHelper.Instance.Reminders.TryGetValue(biller.ReminderQid);

            if (biller.BillPresentment == null)
            {
                biller.BillPresentment = new BillPresentment();
            }
            if (rem != null)
            {
                biller.BillPresentment = rem.GetBillPresentment(biller.UseAdditionalAmount);
            }

            // These must be set before serializing, since the JSON string is what gets stored, not
            // the object.
            biller.ReminderQid = this.reminderQid;
            biller.IsImplicitReminderLinking = false;
            string serializedBiller = JsonConvert.SerializeObject(biller);
            try
            {
                // A store failure is logged and tracked, and the flow stops there: the success page
                // is not shown.
                biller.BillerQid = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").StoreBillersInformation(serializedBiller);
            }
            catch (Exception ex)
            {
                TrackEvent("Failed/BillerStore");
                LogData("Exception in Storing billers to qdb" + ex.Message, logType.ERROR);
                return;
            }
            this.MainModalWindow.Content = new LinkSuccessMessage(this.MainModalWindow, biller, string.Empty);
        }
    }
}
