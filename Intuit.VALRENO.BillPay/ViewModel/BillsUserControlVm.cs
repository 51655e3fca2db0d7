/*
 * Feeds the bills tab with one grid row per reminder display of every reminder linked to a biller,
 * plus a count of payments ready to send and the last update time. The constructor sizes the
 * control and subscribes to the helper's data-refresh and resize events, so the rows are rebuilt
 * and the height is reset when those fire. It then loads the bills once and wires the commands.
 * Most commands track an event and hand a reminder id or a dialog type to the app manager or the
 * dialog utility, logging any exception. The fix-it command fetches the biller account on a
 * background worker and opens the biller edit dialog when the worker completes.
 */
using Intuit.Dalvevik.Quicken.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.VALRENO.BillPay.Models;
using System.Windows;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.VALRENO.BillPay.Resource;
using System.Windows.Input;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.RestClient;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    ///   Bills Tab viewmodel Class
    /// </summary>
    internal class BillsUserControlVm : BillPayPagesBaseVm
    {
        /// <summary>
        /// Private variables
        /// </summary>
        private BillPayRestClientService restClientService;
        /// <summary>
        /// Holds the row whose fix-it flow is running, so the completion handler can copy its
        /// biller fields; a second click before completion replaces it.
        /// </summary>
        private ReminderDisplay fixItReminder;

        /// <summary>
        /// Static, so one saved sort order is shared by every instance and outlives any single grid
        /// or view model; it is passed by ref so the utility can replace the stored description.
        /// </summary>
        private static DataGridSortDescription sortDescription = new DataGridSortDescription();
        public static void SaveSorting(DataGrid grid)
        {
            Utility.DataGridUtility.SaveSorting(grid, ref sortDescription);
        }
        public static void RestoreSorting(DataGrid grid)
        {
            Utility.DataGridUtility.RestoreSorting(grid, ref sortDescription);
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public BillsUserControlVm()
        {
            // Called with null arguments to set ControlHeight once before any resize event has
            // fired.
            this.OnBillPayWindowResized(null, null);
            BillPayHelper.Instance.BillPayDataRefresh += this.OnBillPayDataUpdated;
            BillPayHelper.Instance.BillPayWindowResized += this.OnBillPayWindowResized;
            AddBillerLinkCommand = new DelegateCommand(OnAddBillerLink);
            RefreshBillersCommand = new DelegateCommand(OnRefreshBillers);
            ManageBillsCommand = new DelegateCommand(OnManageBills);
            FetchDueBillsDetails();
            PayBillCommand = new DelegateCommand<object>(OnPayBillCommand);
            SkipBillCommand = new DelegateCommand<object>(OnSkipBillCommand);
            FixItCommand = new DelegateCommand<object>(OnFixItCommand);
            SendNowCommand = new DelegateCommand(OnSendNowCommand);
        }

        #region Properties
        /// <summary>
        /// COmmand for pay bill url
        /// </summary>
        public DelegateCommand<object> PayBillLinkCommand{ get; set; }

        /// <summary>
        /// Add biller link command for us controller section
        /// </summary>
        public DelegateCommand AddBillerLinkCommand { get; set; }

        /// <summary>
        /// Refresh billers link command
        /// </summary>
        public DelegateCommand RefreshBillersCommand { get; set; }

        /// <summary>
        /// Manage bills link
        /// </summary>
        public DelegateCommand ManageBillsCommand { get; set; }

        /// <summary>
        /// Payment command
        /// </summary>
        public DelegateCommand<object> PayBillCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Skip bill command type
        /// </summary>
        public DelegateCommand<object> SkipBillCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Fix it command
        /// </summary>
        public DelegateCommand<object> FixItCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Send now command
        /// </summary>
        public DelegateCommand SendNowCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Upcoming and error billers details
        /// </summary>
        public ICollectionView BillsDue { get; private set; }
        /// <summary>
        /// True if payment is ready to client
        /// </summary>
        public bool PaymentsReadyToSend { get; set; }
        /// <summary>
        /// Total number of payment ready
        /// </summary>
        public string TotalPaymentsReady { get; set; }

        /// <summary>
        /// Bound height, kept 100 below the helper's ControlHeight by OnBillPayWindowResized.
        /// </summary>
        public double ControlHeight { get; set; }

        public string LastUpdateTime { get; set; }
        #endregion Properties
        #region Implemenation

        /// <summary>
        /// Manage bills
        /// </summary>
        private void OnManageBills()
        {
            TrackEvent("BillsTab/ManageBills");
            Utility.Utility.LaunchBillPayDialog(QuickActionsType.ManageBills);
        }

        /// <summary>
        /// Refresh billers logic
        /// </summary>
        /// 
        private void OnRefreshBillers()
        {
            TrackEvent("BillsTab/RefreshBills");
            try
            {
                IQWAppManager qwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                qwAppManager.SetPresentmentRefreshTime();

                Utility.Utility.LaunchBillPayDialog(QuickActionsType.DashboardRefresh);
            }
            catch (Exception ex)
            {
                LogData("Exception in refresh billers" + ex.Message, Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.NoLogWindow);
            }
        }

        /// <summary>
        /// Add biller logic
        /// </summary>
        private void OnAddBillerLink()
        {
            // Modifier keys are read when the link runs, so holding Shift and Ctrl together while
            // clicking opens the manage-biller-account dialog instead of add-biller; either key
            // alone is not enough.
            bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool isControlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (isShiftDown && isControlDown)
            {
                TrackEvent("BillsTab/ManagerBillerAccount");
                Utility.Utility.LaunchBillPayDialog(QuickActionsType.ManageBillerAccount);
            }
            else
            {
                TrackEvent("BillsTab/AddNewBiller");
                Utility.Utility.LaunchBillPayDialog(QuickActionsType.AddBiller);
            }
        }

        /// <summary>
        /// Populate Biller data
        /// </summary>
        private void FetchDueBillsDetails()
        {
            int totalPaymentsReady = 0;
            LastUpdateTime = BillPayHelper.Instance.GetLastUpdateDateTime();
            List<ReminderDisplay> allBillerList = new List<ReminderDisplay>();
            if (null != BillPayHelper.Instance.Reminders)
            {

                foreach (var reminder in BillPayHelper.Instance.Reminders)
                {
                    // Reminders without a positive BillerQid add no rows and are not counted.
                    if (reminder.BillerQid > 0)
                    {
                        // One reminder may add several rows, since all of its displays are
                        // appended.
                        allBillerList.AddRange(reminder.GetReminderDisplays());
                        //check payment ready to send
                        if (!string.IsNullOrWhiteSpace(reminder.PaymentDate) && reminder.PaymentStatus == (uint)BillerPaymentStatusType.ReadyToSend)
                        {
                            // The count is per reminder, not per row. Three linked reminders, two
                            // of which have a payment date and ReadyToSend status, give "2
                            // Payment(s)" and PaymentsReadyToSend true. With none, the text reads
                            // "0 Payment(s)" and the flag is false.
                            totalPaymentsReady++;
                        }
                    }
                }
            }

            // Each fetch builds a fresh view over a fresh list, and the four notifications below
            // are raised only after all the values are set.
            BillsDue = new ListCollectionView(allBillerList);
            PaymentsReadyToSend = totalPaymentsReady > 0;
            TotalPaymentsReady = string.Format("{0} Payment(s)", totalPaymentsReady);
            RaisePropertyChanged(() => BillsDue);
            RaisePropertyChanged(() => LastUpdateTime);
            RaisePropertyChanged(() => PaymentsReadyToSend);
            RaisePropertyChanged(() => TotalPaymentsReady);
        }

        /// <summary>
        /// Event handler to receieve data change update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBillPayDataUpdated(object sender, EventArgs e)
        {
            this.FetchDueBillsDetails();
        }

        private void OnBillPayWindowResized(object sender, EventArgs e)
        {
            // With a helper height of 600, the bound height becomes 500; the notification is
            // needed because the property is a plain auto-property.
            ControlHeight = BillPayHelper.Instance.ControlHeight - 100;
            RaisePropertyChanged(() => ControlHeight);
        }
        /// <summary>
        /// Skip bill
        /// </summary>
        /// <param name="obj"></param>
        private void OnSkipBillCommand(object obj)
        {
            TrackEvent("BillsTab/SkipBill");
            var selectedBill = obj as ReminderDisplay;
            // The event is tracked before this check, so a click with a null or
            // non-ReminderDisplay parameter is still counted but does nothing.
            if (null == selectedBill)
            {
                return;
            }
            try
            {
                // Call Quicken API to skip it
                IQWAppManager qwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                // Only the row's BillQid is passed; BillsDue is not rebuilt here, only in
                // FetchDueBillsDetails.
                qwAppManager.SkipTransaction(selectedBill.BillQid);
            }
            catch(Exception ex)
            {
                TrackEvent("Failed/SkipTransaction");
                LogData("Exception in skip bill" + ex.Message, Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.NoLogWindow);
            }
        }
        /// <summary>
        /// Pay bill
        /// </summary>
        /// <param name="obj"></param>
        private void OnPayBillCommand(object obj)
        {
            TrackEvent("BillsTab/EnterBill");
            var selectedBill = obj as ReminderDisplay;
            if (null == selectedBill)
            {
                return;
            }
            try
            {
                // Call Quicken API to enter payment
                IQWAppManager qwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                // As with skipping, failures are tracked and logged without any message to the
                // user.
                qwAppManager.EnterTransaction(selectedBill.BillQid);
            }
            catch (Exception ex)
            {
                TrackEvent("Failed/EnterTransction");
                LogData("Exception in enter transaction" + ex.Message, Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.NoLogWindow);
            }
        }
        /// <summary>
        /// Send now command execution
        /// </summary>
        private void OnSendNowCommand()
        {
            TrackEvent("BillsTab/SendPaymentsOSU");
            try
            {
                // Call Quicken API to open SU
                IQWAppManager qwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                // The command number and the zero window handle are passed unchanged; unlike the
                // skip and pay handlers, a failure here is logged but not tracked.
                qwAppManager.DoQuickenMenu(IntPtr.Zero, 1537);
            }
            catch (Exception ex)
            {
                LogData("Exception in Send payment instructions" + ex.Message, Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.NoLogWindow);
            }
        }
        /// <summary>
        /// Fix it command
        /// </summary>
        /// <param name="obj"></param>
        private void OnFixItCommand(object obj)
        {
            TrackEvent("BillsTab/FixItFlow");
            // The service is created before the null check and kept in a field because
            // OnGetBillerAccount uses it on the worker thread.
            restClientService = new BillPayRestClientService();
            fixItReminder = obj as ReminderDisplay;
            if (null == fixItReminder)
            {
                return;
            }

            // The worker receives the row's BillerAccountId as its argument; DoWork runs off the
            // UI thread, and RunWorkerCompleted comes back to the thread that started it.
            var worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += OnGetBillerAccount;
            worker.RunWorkerCompleted += OnGetBillerAccountCompleted;

            // Start work
            worker.RunWorkerAsync(fixItReminder.BillerAccountId);
            // The wait dialog is shown after the worker starts, and every branch of
            // OnGetBillerAccountCompleted hides it.
            Utility.Utility.ShowWaitDialog("Please Wait...");
        }

        private void OnGetBillerAccountCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result, whether from a failed lookup or a non-string argument, takes the else
            // branch, which only hides the wait dialog; the busy and entry flags are reset only
            // when a response arrived.
            var billerAccountResponse = e.Result as BillerAccountResponse;
            if (null != billerAccountResponse)
            {
                IsBusy = false;
                EntryMode = true;
                // When the status is ADDITIONAL_DATA_REQUIRED and at least one security answer is
                // listed, the whole response goes to the edit dialog and the row-based details are
                // skipped.
                if (billerAccountResponse.BillerAccount.ResultStatus == "ADDITIONAL_DATA_REQUIRED" && null != billerAccountResponse.ListSecurityAnswers && billerAccountResponse.ListSecurityAnswers.Count > 0)
                {
                    Utility.Utility.HideWaitDialog();
                    Utility.Utility.LaunchBillerEditDialog(billerAccountResponse);
                    return;
                }
                // Otherwise the dialog gets the clicked row's biller identity combined with the
                // server's credential fields and account id; the row's StaticBillerId fills both
                // id fields.
                var updatedStaticBillerDetails = new StaticBillerDetail()
                {
                    OptionalLinkedStaticBillerId = fixItReminder.StaticBillerId,
                    StaticBillerId = fixItReminder.StaticBillerId,
                    DisplayName = fixItReminder.DisplayName,
                    Model = fixItReminder.Model,
                    CredentialFields = billerAccountResponse.BillerAccount.CredentialFields,
                    BillerAccountId = billerAccountResponse.BillerAccount.AccountId
                };
                Utility.Utility.HideWaitDialog();
                Utility.Utility.LaunchBillerEditDialog(updatedStaticBillerDetails);
            }
            else
            {
                Utility.Utility.HideWaitDialog();
            }
        }

        private void OnGetBillerAccount(object sender, DoWorkEventArgs e)
        {
            var error = string.Empty;
            // The error text from the call stays local, so the completion handler learns of
            // failure only from a null Result; if e.Argument is not a string, the call receives
            // null.
            e.Result = restClientService.GetBillerAccount(out error, e.Argument as string);
        }
        #endregion Implementation
    }
}
