using System;
using System.Collections.Generic;
using System.ComponentModel;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.RestClient.RequestObjects;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// this class is to perform the refresh biller operations and update server
    /// </summary>
    class RefreshBillerProgressPageVm : BillPayPageNavigationVm
    {
        #region private Fields

        /// <summary>
        /// bill processor object
        /// </summary>
        private readonly BillPayDataProcessor _billPayDataProcessor;
        /// <summary>
        /// private property of biller details object
        /// </summary>
        private readonly BillerDetails _billerDetails;

        #endregion
        #region Public Methods
        /// <summary>
        /// initializes the members and calls the background worker to get the biller information
        /// </summary>
        /// <param name="billerQid"></param>
        public RefreshBillerProgressPageVm(uint billerQid)
        {

            // Sets up state and starts the first of two chained background jobs: fetch biller
            // info, then account status.
            TrackEvent("BillerRefreshProgress/Launched");
            IsBusy = true;
            // A qid with no matching biller leaves _billerDetails null, which means "refresh all
            // billers" in both worker steps.
            _billerDetails = BillPayHelper.Instance.Billers.TryGetValue(billerQid);
            BillerProgressStatusText = _billerDetails == null ? BillPayResource.BillerProgressStatusText : string.Format(BillPayResource.SingleBilerProgressStatusText, _billerDetails.DisplayName);
            _billPayDataProcessor = new BillPayDataProcessor();
            // start background worker
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += OnGetBillerInfo;
            backgroundWorker.RunWorkerCompleted += OnGetBillerInfoCompleted;
            backgroundWorker.RunWorkerAsync();
        } 
        #endregion
        #region private Properties
        /// <summary>
        /// this property will indicate the progress of the operation
        /// </summary>
        public string BillerProgressStatusText { get; set; } 
        #endregion

        #region Private Methods
        /// <summary>
        /// this function will get the biller info using business logic assembly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerInfo(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. errorMessage is an inherited field written through out,
            // then copied into ErrorMessage for the completion handler to read.
            e.Result = _billerDetails == null ? _billPayDataProcessor.GetBillerInfo(out errorMessage) : _billPayDataProcessor.GetBillerById(_billerDetails.BillerId,out errorMessage);
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// this void will validate whether data exist in the variable e and navigates to the next page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerInfoCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // A true return means an error was shown; the current content is carried into a new
            // error dialog and the chain stops before the account step.
            bool retValue = Utility.Utility.ShowErrorMessageOrIWillContinue(this.ErrorMessage, MainModalWindow);
            if (retValue)
            {
                var errorContent = MainModalWindow.Content;
                MainModalWindow.Close();
                Utility.Utility.LaunchBillPayDialog(QuickActionsType.ErrorPage, errorContent);
                return;
            }
            List<BillerDetails> billerListScraping = e.Result as List<BillerDetails>;

            BillerDetailsCollection billersDetail = BillPayHelper.Instance.Billers;
            // Merges the fetched list into the shared Billers collection in place, and this must
            // finish before account status is read in the next step.
            _billPayDataProcessor.BillerListDataProcess(billerListScraping, ref billersDetail, null, true);

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += OnGetBillerAccounts;
            backgroundWorker.RunWorkerCompleted += OnGetBillerAccountsCompleted;
            backgroundWorker.RunWorkerAsync();

        }
        /// <summary>
        /// this function will get the biller accounts using business logic assembly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerAccounts(object sender, DoWorkEventArgs e)
        {
            // A null account id requests status for every account; otherwise only the selected
            // biller's account.
            e.Result = _billerDetails == null ? _billPayDataProcessor.GetBillerAccounts(out errorMessage, null) : _billPayDataProcessor.GetBillerAccounts(out errorMessage, _billerDetails.BillerAccountId);

            ErrorMessage = errorMessage;
        }
        /// <summary>
        ///  this void will validate whether data exist in the variable e and navigates to the next page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerAccountsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool retValue = Utility.Utility.ShowErrorMessageOrIWillContinue(this.ErrorMessage, MainModalWindow);
            if (retValue)
            {
                var page = MainModalWindow.Content as System.Windows.Controls.Page;
                // On error the window is left open, sized to the current page or 700 when the
                // content is not a Page.
                MainModalWindow.MaxWidth =  page != null ? page.Width : 700;
                return;
            }

            BillerAccountResponse response = e.Result as BillerAccountResponse;
            if (response != null)
            {
                // A reply for one account fills BillerAccount; it joins the list read below.
                if (response.BillerAccount != null && !string.IsNullOrEmpty(response.BillerAccount.AccountId)
                    && !response.BillerAccounts.BillerAccount.Contains(response.BillerAccount.AccountId))
                {
                    response.BillerAccounts.BillerAccount.Add(response.BillerAccount);
                }

                List<BillerDetails> billerList = new List<BillerDetails>();
                foreach (BillerDetails info in BillPayHelper.Instance.Billers)
                {
                    // Only billers whose account id appears in the response are updated and
                    // persisted; the rest keep their old status.
                    if (response.BillerAccounts.BillerAccount.Contains(info.BillerAccountId))
                    {
                        BillerAccount responseInfo = response.BillerAccounts.BillerAccount[info.BillerAccountId];
                        info.ResultStatus = responseInfo.ResultStatus;
                        info.RunningStatus = responseInfo.RunningStatus;
                        info.LastUpdatedDateTime = responseInfo.LastUpdateTime;
                        billerList.Add(info);
                    }
                }
                foreach (BillerDetails biller in billerList)
                {
                    // Each biller is stored separately, so one failed store is logged and the
                    // remaining billers are still saved.
                    try
                    {
                        String jsonObject = JsonConvert.SerializeObject(biller);
                        var cqwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                        cqwAppManager.StoreBillersInformation(jsonObject);
                    }
                    catch (Exception ex)
                    {
                        TrackEvent("Failed/BillerStore");
                        LogData("Exception in storing billers" + ex.Message, logType.error);
                    }
                }
            }
            // The window closes on success even when the response is null and nothing was stored.
            IsBusy = false;
            MainModalWindow.Close();
        }
       
        #endregion
    }
}
