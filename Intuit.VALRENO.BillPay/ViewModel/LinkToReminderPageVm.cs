using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.VALRENO.BillPay.Views;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
// ReSharper disable ExplicitCallerInfoArgument

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// This view model will control the flow of Reminder
    /// Selection Page.
    /// </summary>
    class LinkToReminderPageVm : BillPayPageNavigationVm
    {
        private readonly BillerDetails linkBiller;
        private bool billsAvailable;
        private Reminders selectedBill;

        /// <summary>
        /// Default Constructor. Initializes the display items in the View
        /// </summary>
        /// <param name="biller">Biller which requires update</param>
        public LinkToReminderPageVm(BillerDetails biller)
        {
            this.TrackEvent("LinkToReminderPage/Launched");
            this.linkBiller = biller;

            // Retrieve the latest presentment from the Reminder details
            // * Note that user was not presented with any Bill Presentment at welcome screen
            //   so we can't use it directly
            foreach (Reminders reminder in BillPayHelper.Instance.Reminders)
            {
                // Only the first reminder already tied to this biller supplies the presentment; if
                // none matches, the biller keeps its current one.
                if (reminder.BillerQid == linkBiller.BillerQid)
                {
                    this.linkBiller.BillPresentment = reminder.GetBillPresentment(linkBiller.UseAdditionalAmount);
                    break;
                }
            }

            // Create AvailableReminders list of reminders to display in the UX, excluding 
            // reminders already associated with another biller
            this.AvailableReminders = new ObservableCollection<Reminders>();
            foreach (Reminders item in BillPayHelper.Instance.Reminders)
            {
                // Condition to check if BillerQid is 0, meaning the reminder is not already 
                // associated with a biller, and is not an automatically generated reminder.
                // New reminders will have BillerQid = 0
                if (item.BillerQid == 0 && !item.IsImplicitBillerLinking)
                {
                    this.AvailableReminders.Add(item);
                }
            }

            this.BillsAvailable = this.AvailableReminders.Count != 0;
            this.LinkToNewReminderCommand = new DelegateCommand(this.OnLinkToNewReminderCommandExecuted);
        }

        /// <summary>
        /// Available reminders list accessor
        /// </summary>
        public ObservableCollection<Reminders> AvailableReminders { get; set; }

        /// <summary>
        /// Link to new reminder command
        /// </summary>
        public DelegateCommand LinkToNewReminderCommand { get; set; }

        /// <summary>
        /// Bills available accessor to bool
        /// </summary>
        public bool BillsAvailable
        {
            get { return this.billsAvailable; }
            set
            {
                this.billsAvailable = value;
                this.RaisePropertyChanged(() => this.BillsAvailable);
            }
        }

        /// <summary>
        /// Link Bill Caption accessor, used to poplate in the view
        /// </summary>
        public string LinkBillerToReminderHeader
        {
            get
            {
                return string.Format(BillPayResource.LinkReminderText, this.linkBiller.DisplayName);
            }
        }
        /// <summary>
        /// Selection accessor
        /// </summary>
        public Reminders SelectedBill
        {
            get { return this.selectedBill; }
            set
            {
                this.selectedBill = value;
                this.NavigateForwardCommand.RaiseCanExecuteChanged();
            }
        }

        public List<BillerDetails> UnconfiguredBillerList { get; set; }

        /// <summary>
        /// Enforces the enable/disable state of the Done button
        /// </summary>
        /// <returns>true: Enabled, false: Disabled</returns>
        protected override bool CanNavigateForwardExecute()
        {
            return this.selectedBill != null;
        }
        protected override bool CanNavigateBackExecute()
        {
            // Back is always enabled; without a biller list to return to, the back handler opens
            // the biller edit page instead.
            return true;
        }

        /// <summary>
        /// Completes biller configuration and returns to biller manager screen
        /// </summary>
        protected override void OnNavigateForwardExecuted()
        {
            this.selectedBill.CopyDataFromBiller(this.linkBiller);
            Intuit.VALRENO.BillPay.Utility.Utility.Store(this.selectedBill);
            // Without a list from the caller, the summary page is shown for just the biller linked
            // here.
            this.MainModalWindow.Content = new BillerAccountSummaryPage(this.MainModalWindow, UnconfiguredBillerList ?? new List<BillerDetails> { this.linkBiller });
        }

        protected override void OnNavigateBackExecuted()
        {
            this.TrackEvent("LinkToReminderPage/NavigateBack");
            if (UnconfiguredBillerList != null)
            {
                this.MainModalWindow.Content = new BillerAccountSummaryPage(this.MainModalWindow, UnconfiguredBillerList);
            }
            else
            {
                // With no summary list to return to, back leads to editing this biller by its qid.
                this.MainModalWindow.Content = new BillerEditPage(this.MainModalWindow, this.linkBiller.BillerQid);


            }
        }




        /// <summary>
        /// Navigates to the add reminder setup page for the link biller,
        /// where the user can adjust the reminder details
        /// </summary>
        private void OnLinkToNewReminderCommandExecuted()
        {
            this.TrackEvent("LinkToReminderPage/LinkingToNewReminder");
            // The unconfigured list is passed along, possibly null, so the reminder setup page can
            // resume the same summary flow.
            this.MainModalWindow.Content = new AddReminderSetup(this.MainModalWindow, this.linkBiller, UnconfiguredBillerList);
        }
    }
}
