using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.RestClient;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.Dalvevik.Quicken.Interface.Commanding;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// This class will display the available billers
    /// </summary>
    class ManageBillersPageVm : BillPayPageNavigationVm
    {
        private readonly BillPayRestClientService _restClientService;
        private readonly BillPayDataProcessor _billPayDataProcessor;
        private BillerDetails _billerToRemove;
        #region Constructor
        public ManageBillersPageVm()
        {
            // Created before the worker starts so the completion handler can fill it.
            AvailableBillerAccounts = new ObservableCollection<BillerDetails>();
            RemoveFromServerCommand = new DelegateCommand<object>(OnRemoveFromServer);
            _restClientService = new BillPayRestClientService();
            _billPayDataProcessor = new BillPayDataProcessor();
            // start background worker
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += OnGetBillerAccounts;
            backgroundWorker.RunWorkerCompleted += OnGetBillerAccountsCompleted;
            backgroundWorker.RunWorkerAsync();
        }
        #endregion

        #region Public Property

        public ObservableCollection<BillerDetails> AvailableBillerAccounts { get; set; }
        /// <summary>
        /// this command will initiate the delete process
        /// </summary>
        public DelegateCommand<object> RemoveFromServerCommand { get; set; }
        #endregion

        #region Private Method

        #region Get available biller accounts
        /// <summary>
        /// this function will get the biller accounts using business logic assembly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerAccounts(object sender, DoWorkEventArgs e)
        {
            e.Result = _billPayDataProcessor.GetBillerAccounts(out errorMessage, null);
            ErrorMessage = errorMessage;
        }

       
        /// <summary>
        /// this function will load the data and properties after getting biller accounts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGetBillerAccountsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            //show message to the user if encountered any error
           bool retValue = Utility.Utility.ShowErrorMessageOrIWillContinue(ErrorMessage, MainModalWindow);
            if (retValue)
            {
                return;
            }
            BillerAccountResponse response = e.Result as BillerAccountResponse;
            if (response != null)
            {
                // Rebuilt from scratch on each load, including the reload after a delete.
                AvailableBillerAccounts.Clear();
                bool isExist = false;
                foreach (var info in response.BillerAccounts.BillerAccount)
                {

                    foreach (BillerDetails details in BillPayHelper.Instance.Billers)
                    {                      
                        // Links the service account to a known local biller; unmatched accounts
                        // become new entries built from the response.
                        if (details.BillerAccountId == info.AccountId)
                        {
                            details.IsExistingBiller = true;
                            AvailableBillerAccounts.Add(details);
                            isExist = true;
                            break;
                        }                      
                    }
                    if (!isExist)
                    {
                        var newBiller = info.GetBillerDetails();
                        newBiller.IsExistingBiller = false;
                        AvailableBillerAccounts.Add(newBiller);
                    }
                    // Reset for the next account, since the flag is declared outside the loop.
                    isExist = false;
                }
            }
        }

        #endregion

        #region Remove Biller from server

        /// <summary>
        /// This method initiates the delete process by start the backgroud worker
        /// </summary>
        /// <param name="obj"></param>
        private void OnRemoveFromServer(object obj)
        {
            // A non-BillerDetails argument gives null, and the worker's null access then becomes a
            // false status.
            _billerToRemove = obj as BillerDetails;
            try
            {
                //start background worker
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += OnDeleteBiller;
                backgroundWorker.RunWorkerCompleted += OnDeleteBillerCompleted;
                backgroundWorker.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                LogData("Exception in Delete Biller Account " + ex.Message, Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.error);
            }
        }


        /// <summary>
        /// This method will update the UI once the delete process is complete  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeleteBillerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //show message to the user if encountered any error
              bool retValue = Utility.Utility.ShowErrorMessageOrIWillContinue(ErrorMessage, MainModalWindow);
            if (retValue)
            {
                return;
            }

            // On success the list is fetched again, so the removed account drops out.
            if (_billPayDataProcessor != null)
            {
                // start background worker to get biller accounts available after delete
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += OnGetBillerAccounts;
                backgroundWorker.RunWorkerCompleted += OnGetBillerAccountsCompleted;
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// this function will handle actual operation of deleting account
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeleteBiller(object sender, DoWorkEventArgs e)
        {
            bool status = false;
            try
            {
                // An empty account id or a missing client skips the call and leaves the status
                // false.
                if (_billerToRemove.BillerAccountId != "" && _restClientService != null)
                {
                    status = _restClientService.DeleteBillerAccount(_billerToRemove.BillerAccountId, ref errorMessage);
                    ErrorMessage = errorMessage;
                }
            }
            catch (Exception)
            {
                status = false;
            }
            e.Result = status;
        }
        #endregion
        #endregion
    }
}
