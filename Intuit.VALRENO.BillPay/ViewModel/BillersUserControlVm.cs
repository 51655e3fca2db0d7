using Intuit.Dalvevik.Quicken.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Views;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using System.Windows.Interop;
using System.Windows.Controls;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.RestClient;
using System.Windows;
using Intuit.VALRENO.BillPay.Helper;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    ///   Biller Tab viewmodel Class
    /// </summary>
    internal class BillersUserControlVm : BillPayPageNavigationVm
    {
        /// <summary>
        /// Pvt Varaibles
        /// </summary>
        private readonly IQWAppManager qwAppManager;
        /// <summary>
        /// These three fields are written by the edit-password flow and read on the worker and
        /// completion callbacks. Starting a second edit before the first completes overwrites them.
        /// </summary>
        private BillerAccountResponse billerAccountResponse;
        private BillerDetails billerDetails;
        private BillPayRestClientService restClientService;

        /// <summary>
        /// Public Constructor
        /// </summary>
        public BillersUserControlVm()
        {
            // EntryMode is false only while a biller account fetch is running.
            EntryMode = true;
            qwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
            PopulateBillers();
            RemoveBillerCommand = new DelegateCommand<object>(OnRemoveBillerExecuted);
            EditPasswordCommand = new DelegateCommand<object>(OnEditPasswordCommand);
        }

        /// <summary>
        /// Static, so the sort order outlives this view model and is shared by every grid that
        /// saves or restores through this class.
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

        #region properties
        /// <summary>
        /// COmmand for the Edit Password/Security Answers.
        /// </summary>
        public DelegateCommand<object> EditPasswordCommand { get; set; }

        /// <summary>
        /// This collection provides the list of billers for Bill Payment datagrids
        /// </summary>
        public ICollectionView BillersDetail
        {
            get; set;
        }

        /// <summary>
        /// Command to Remove Biller
        /// </summary>
        public DelegateCommand<object> RemoveBillerCommand { get; set; }

        #endregion Properties

        #region Implementation
        /// <summary>
        /// Populate Biller data
        /// </summary>
        private void PopulateBillers()
        {
            // No billers means the view has nothing to show, so the modal window is closed
            // instead, once it is set. This also runs after a removal empties the list.
            if ((null == BillPayHelper.Instance.Billers) || (0 == BillPayHelper.Instance.Billers.Count))
            {
                if (MainModalWindow != null)
                {
                    MainModalWindow.Close();
                }
                return;
            }

            var allBillerList = new List<BillerDetails>();
            // Copied into a new list so the view does not hold the helper's collection directly.
            allBillerList.AddRange(BillPayHelper.Instance.Billers);
            BillersDetail = new ListCollectionView(allBillerList);
            RaisePropertyChanged(() => BillersDetail);
        }
        #endregion
        #region Events Handlers


        /// <summary>
        /// Remove Biller logic
        /// </summary>
        /// <param name="obj"></param>
        private void OnRemoveBillerExecuted(object obj)
        {
            TrackEvent("BillersTab/RemoveBiller");
            var window = new RemoveBillerWindow(obj as BillerDetails) { Owner = System.Windows.Application.Current.MainWindow };

            // Pass window window handle to Quicken so that it can handle wait dialog correctly
            qwAppManager.SetManagedChildWindow(new WindowInteropHelper(window).EnsureHandle());
            // Dimming is switched off while the dialog is up and restored afterwards. The child
            // window handle is cleared so the host no longer treats the closed dialog as active.
            qwAppManager.DimWindow(false);
            window.ShowDialog();
            qwAppManager.DimWindow(true);
            qwAppManager.SetManagedChildWindow(IntPtr.Zero);
            try
            {
                // A refresh failure is only logged. PopulateBillers still runs on whatever the
                // helper currently holds.
                qwAppManager.RefreshBillers();
            }
            catch (Exception ex)
            {
                TrackEvent("Failed/RefreshBiller");
                LogData("Exception in refreshing billers" + ex.Message, Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.NoLogWindow);
            }
            PopulateBillers();
        }
        /// <summary>
        /// Edit biller information
        /// </summary>
        /// <param name="obj"></param>
        void OnEditPasswordCommand(object obj)
        {
            TrackEvent("BillerEditPage/EditPassword");
            billerDetails = obj as BillerDetails;
            restClientService = new BillPayRestClientService();
            EntryMode = false;

            // Set busy state to true i.e display wait cursor
            IsBusy = true;


            var worker = new System.ComponentModel.BackgroundWorker();
            // The server call runs off the UI thread. The completion handler runs back on the UI
            // thread to show errors or the edit dialog.
            worker.DoWork += OnGetBillerAccount;
            worker.RunWorkerCompleted += OnGetBillerAccountCompleted;

            // Start work
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerAccountCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;
            EntryMode = true;
            // Any error message set by the worker is shown, and the edit dialog is skipped.
            bool error = Utility.Utility.ShowErrorMessageOrIWillContinue(ErrorMessage, MainModalWindow);
            if (error)
            {
                return;
            }

            if (null != billerAccountResponse)
            {
                var updatedStaticBillerDetails = new StaticBillerDetail()
                {
                    OptionalLinkedStaticBillerId = billerDetails.StaticBillerId,
                    StaticBillerId = billerDetails.StaticBillerId,
                    DisplayName = billerDetails.DisplayName,
                    Model = billerDetails.Model,
                    CredentialFields = billerAccountResponse.BillerAccount.CredentialFields,
                    BillerAccountId = billerAccountResponse.BillerAccount.AccountId
                };
                Utility.Utility.LaunchBillerEditDialog(updatedStaticBillerDetails);
            }
        }

        /// <summary>
        /// Get biller accoutn information from server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerAccount(object sender, DoWorkEventArgs e)
        {
            // errorMessage is the base class backing field, filled by the out parameter before the
            // property is set.
            billerAccountResponse = restClientService.GetBillerAccount(out errorMessage, billerDetails.BillerAccountId);
            ErrorMessage = errorMessage;

        }
        #endregion
    }
}
