/*
 * Shows one biller's details together with its linked reminder: the amount due, the due date, the
 * last payment and whether the two are linked. InitializeData looks up the biller by qid in
 * BillPayHelper.Instance and takes the first reminder with the same BillerQid. The display getters
 * read that reminder each time they are called. The link command either opens LinkToReminderPage
 * or unlinks the reminder and reloads. The edit-password command fetches the biller account on a
 * BackgroundWorker, and its completion handler opens BillerSetupPage using MainModalWindow and
 * CurrentPage, which the view sets after construction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.RestClient;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.VALRENO.BillPay.Views;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Capabilities.App;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    
    internal class BillerEditPageVm : BillPayPageNavigationVm
    {
        #region Properties

        public DelegateCommand EditPasswordCommand { get; set; }
        public DelegateCommand LinkUnlinkCommand { get; set; }
        #endregion
        BillerDetails billerDetails;
        /// <summary>
        /// The first reminder whose BillerQid matches the biller; every display getter and the link
        /// command read it.
        /// </summary>
        Reminders reminder;
        private readonly BillPayRestClientService restClientService;
        /// <summary>
        /// Written by OnGetBillerAccount on the worker thread and read in
        /// OnGetBillerAccountCompleted, which runs only after DoWork has returned.
        /// </summary>
        BillerAccountResponse billerAccountResponse;

        public BillerEditPageVm(uint billerQid)
        {
            TrackEvent("BillerEditPage/Launched");
            IsBusy = false;
            restClientService = new BillPayRestClientService();
            // InitializeData runs again after an unlink, so it must be safe to call repeatedly.
            InitializeData(billerQid);
        }

        private void InitializeData(uint billerQid)
        {
            billerDetails = BillPayHelper.Instance.Billers[billerQid];

            // A linear scan; the break keeps the first match when several reminders share the qid.
            foreach (Reminders rem in BillPayHelper.Instance.Reminders)
            {
                if (rem.BillerQid == billerDetails.BillerQid)
                {
                    reminder = rem;
                    break;
                }
            }
            // Recomputes BillPresentment from the reminder, passing the biller's
            // UseAdditionalAmount flag, and stores it on billerDetails.
            billerDetails.BillPresentment = reminder.GetBillPresentment(billerDetails.UseAdditionalAmount);

            // New command objects are created on every call, including the reload after unlinking.
            EditPasswordCommand = new DelegateCommand(OnEditPasswordCommand);
            LinkUnlinkCommand = new DelegateCommand(OnLinkUnlinkCommand);

            // When IsImplicitBillerLinking is true, the biller counts as not linked and the button
            // offers linking; otherwise the text names the reminder's PayeeName.
            ReminderLinkStatus = reminder.IsImplicitBillerLinking ? BillPayResource.NotLinkedToAnyReminder : string.Format(BillPayResource.LinkedReminder, reminder.PayeeName);
            LinkUnlinkText = reminder.IsImplicitBillerLinking ? BillPayResource.LinkNowText : BillPayResource.UnlinkNowTest;

            // Both properties are plain auto-properties, so the view updates only through these
            // explicit notifications.
            RaisePropertyChanged(() => ReminderLinkStatus);
            RaisePropertyChanged(() => LinkUnlinkText);
        }

        #region Getter - Setter

        public string BillerName { get { return billerDetails.DisplayName; } }
        public string BillerInfo { get { return billerDetails.ModelDisplayInternal; } }

        public string AmountDue
        {
            get
            {                
                string amountDue = BillPayResource.AwaitingNextBill;
                // Only the first adjustment is shown; for example, an AdjustmentAmount of 42.5
                // formats as two-decimal currency, such as $42.50 under a US culture.
                if (reminder.Adjustments != null && reminder.Adjustments.Count > 0)
                {
                    amountDue = string.Format("{0:C2}", reminder.Adjustments[0].AdjustmentAmount);
                }

                return amountDue;
            }
        }

        public string DueDate
        {
            get
            {
                string date = "NA";

                if (reminder.Adjustments != null && reminder.Adjustments.Count > 0)
                {
                    DateTime dt;
                    // An AdjustmentDate that cannot be parsed falls back to today's date; "NA"
                    // appears only when there are no adjustments.
                    date = (DateTime.TryParse(reminder.Adjustments[0].AdjustmentDate, out dt)) ? dt.ToLongDateString() : DateTime.Now.ToLongDateString();
                }

                return date;
            }
        }

        public string PastPaymentAmount
        {
            get
            {
                string pastPaymentAmount = "NA";

                // The amount is shown only when a payment date exists; the date itself is not
                // displayed.
                if (!String.IsNullOrEmpty(reminder.PaymentDate))
                {
                    pastPaymentAmount = string.Format("{0:C2}", reminder.PaymentAmount);
                }
                return pastPaymentAmount;
            }
        }

        public string ReminderLinkStatus { get; set; }
        public string LinkUnlinkText { get; set; }
        #endregion

        #region Command Methods
        private void OnLinkUnlinkCommand()
        {
            if (reminder.IsImplicitBillerLinking)   //Link it
            {
                TrackEvent("BillerEditPage/LinkingToReminder");
                // Swaps the window content for the reminder picker; this page is not reloaded on
                // this path.
                MainModalWindow.Content = new LinkToReminderPage(MainModalWindow, billerDetails);
            }
            else  //Unlink it
            {
                TrackEvent("BillerEditPage/UnlinkingReminder");
                try
                {
                    // The app manager is resolved by name from IoC on each unlink.
                    IQWAppManager appService = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                    appService.UnlinkBillerFromReminder(reminder.BillQid);

                }
                catch (Exception ex)
                {
                    // The failure is tracked and logged without being rethrown, so the reload
                    // below still runs.
                    TrackEvent("Failed/UnlinkBiller");
                    LogData("Exception in unlinking billers from reminders" + ex.Message, logType.Critical);
                }
                // Runs whether or not the unlink succeeded and rereads the reminder, so the status
                // and button text reflect the current state.
                InitializeData(billerDetails.BillerQid);
            }
        }
        public string MessageToShow { get; set; }

        private void OnEditPasswordCommand()
        {
            TrackEvent("BillerEditPage/EditPassword");
            // The page stays busy with entry disabled while the account is fetched; the completion
            // handler restores both on success.
            EntryMode = false;
            IsBusy = true;

            // A new worker is created for each click, which keeps the network call off the UI
            // thread.
            BackgroundWorker billerAccountWorker = new BackgroundWorker();
            billerAccountWorker.DoWork += OnGetBillerAccount;
            billerAccountWorker.RunWorkerCompleted += OnGetBillerAccountCompleted;
            billerAccountWorker.RunWorkerAsync();
        }


        protected override void OnNavigateForwardExecuted()
        {
            TrackEvent("BillerEditPage/Closing");
            // Moving forward closes the whole modal window rather than navigating to another page.
            MainModalWindow.Close();
            
        }
        #endregion

        private void OnGetBillerAccountCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The utility decides from ErrorMessage whether to show an error in MainModalWindow;
            // when it returns true, the handler stops here.
            bool showErrorMessageAndReturn = Utility.Utility.ShowErrorMessageOrIWillContinue(ErrorMessage, MainModalWindow, "0");
            if (showErrorMessageAndReturn)
            {
                return;
            }
            // A null response with no reported error leaves the page as it is.
            if (billerAccountResponse != null)
            {
                IsBusy = false;
                EntryMode = true;
                // OptionalLinkedStaticBillerId and StaticBillerId both take the biller's
                // StaticBillerId, while the credential fields and account id come from the fetched
                // account.
                StaticBillerDetail selectedStaticBiller = new StaticBillerDetail
                                                                {
                                                                    OptionalLinkedStaticBillerId = billerDetails.StaticBillerId,
                                                                    StaticBillerId = billerDetails.StaticBillerId,
                                                                    DisplayName = billerDetails.DisplayName,
                                                                    Model = billerDetails.Model,
                                                                    CredentialFields =billerAccountResponse.BillerAccount.CredentialFields,
                                                                    BillerAccountId  = billerAccountResponse.BillerAccount.AccountId                                                                    
                                                                };
                // CurrentPage is passed as the page to return to.
                MainModalWindow.Content = new BillerSetupPage(MainModalWindow, CurrentPage, selectedStaticBiller, 0);
            }

        }

        private void OnGetBillerAccount(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the error text from the out parameter is copied into
            // ErrorMessage so the completion handler can check it.
            billerAccountResponse = restClientService.GetBillerAccount(out errorMessage, billerDetails.BillerAccountId);
            ErrorMessage = errorMessage;
        }

    }
}
