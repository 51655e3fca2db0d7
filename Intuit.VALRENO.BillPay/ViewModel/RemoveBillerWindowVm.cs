/*
 * Confirms and carries out the removal of one biller account. The constructor gathers every local
 * biller that shares the chosen biller's account id, and the header properties build the prompt
 * from the first of them. Forward navigation starts a background worker that deletes the account
 * on the server; when the server reports success, each gathered biller is also deleted through the
 * app manager. The completion handler then replaces the prompt with a status line and the Cancel
 * button text with Close, and _strErrorMessage carries the service's error text from the worker to
 * that handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.RestClient;
using Intuit.VALRENO.BillPay.Utility;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// This class will display the available biller accounts and initiates the delete operation
    /// </summary>
    class RemoveBillerWindowVm : BillPayPagesBaseVm
    {
        #region Private Fields
        private BillPayRestClientService _restClientService;
        /// <summary>
        /// Resolved by name through IoC in the constructor, and used on the worker thread to delete
        /// the local biller records.
        /// </summary>
        private readonly IQWAppManager _qwAppManager;
        private string _noOpButtonText;
        private string _statusMessage;
        private string _strErrorMessage = null;
        /// <summary>
        /// Must hold at least one biller before the headers are read or the delete runs, since both
        /// read element 0.
        /// </summary>
        private readonly List<BillerDetails> _matchingBillers = new List<BillerDetails>(); 
        #endregion


        #region Public Methods
        /// <summary>
        /// Initializes class
        /// </summary>
        public RemoveBillerWindowVm(BillerDetails billerDetails)
        {

            TrackEvent("DeleteBillerPage/Launched");
            NoOpButtonText = BillPayResource.CancelButtonText;
            IsBusy = false;
            EntryMode = true;
            _qwAppManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");

            //get the similar billers which will be deleted.
            foreach (BillerDetails info in BillPayHelper.Instance.Billers)
            {
                // For example, if two local billers share account "A1" and the passed biller has
                // "A1", both are listed, and both are removed locally after one server delete.
                // billerDetails must not be null once the collection holds any biller.
                if (info.BillerAccountId == billerDetails.BillerAccountId)
                {
                    _matchingBillers.Add(info);
                }
            }
            _strErrorMessage = null;
        }
        #endregion

        #region Public Properties    



        /// <summary>
        /// Set up the text for the cancel/close button
        /// </summary>
        public string NoOpButtonText
        {
            get { return _noOpButtonText; }
            set
            {
                _noOpButtonText = value;
                RaisePropertyChanged(() => NoOpButtonText);
            }
        }



        /// <summary>
        /// Status message of the delete biller operation
        /// </summary>
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
            }
        }


        /// <summary>
        /// the message which will be shown as confirmation for removing biller from BP Service
        /// </summary>
        public string RemoveBillerHeader1
        {
            // Throws ArgumentOutOfRangeException from the list index when no billers matched.
            get { return String.Format(BillPayResource.RemoveBillerConfirmationMessage, _matchingBillers[0].DisplayName); }
        }

        /// <summary>
        /// the message which will be shown as confirmation for removing biller from BP Service
        /// </summary>
        public string RemoveBillerHeader2
        {
            get { return String.Format(BillPayResource.RemoveBillerConfirmationInfoMessage, _matchingBillers[0].DisplayName); }
        }

        
        public List<BillerDetails> BillersList
        {
            get { return _matchingBillers; }
        }


        #endregion


        #region Protected Methods
        /// <summary>
        /// Invoked when the forward navigation completes.
        /// We can start the download and indicate that the workflow is completed
        /// </summary>
        protected override void OnNavigateForwardExecuted()
        {
            TrackEvent("DeleteBillerPage/Deleting");
            try
            {

                IsBusy = true;
                // A new client is made on each forward navigation and is used by OnDeleteBiller on
                // the worker thread, so it must be set before RunWorkerAsync.
                _restClientService = new BillPayRestClientService();

                //start background worker
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += OnDeleteBiller;
                backgroundWorker.RunWorkerCompleted += OnDeleteBillerCompleted;
                backgroundWorker.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                // Only failures while setting up the worker land here; exceptions inside
                // OnDeleteBiller are caught there.
                LogData("Exception in Delete Biller Account " + ex.Message, logType.error);
            }
        }
        #endregion

        #region Private Methods
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeleteBillerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            bool returnValue = Utility.Utility.ShowErrorMessageOrIWillContinue(_strErrorMessage, MainModalWindow);
            // When the utility returns true, the handler stops here, so IsBusy and EntryMode stay
            // true.
            if (returnValue) { return; }
            IsBusy = false;
            this.EntryMode = false;
            // The cast holds because OnDeleteBiller catches every exception and always stores a
            // bool in e.Result.
            var serverResult = (bool)e.Result;
            StatusMessage = String.Format(serverResult == false ? BillPayResource.RemoveBillerFailedMessage : BillPayResource.RemoveBillerSuccessfullMessage, _matchingBillers[0].DisplayName);
            NoOpButtonText = BillPayResource.CloseButtonText;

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
                BillerDetails billerDetails = _matchingBillers[0];
                // An empty account id or a BillerQid of 0 skips the call, so status stays false
                // and _strErrorMessage keeps its earlier value.
                if (billerDetails.BillerAccountId != "" && billerDetails.BillerQid > 0)
                {
                    // Reset before the call because it is passed by ref and the service may write
                    // its error text into it, which the completion handler then shows.
                    _strErrorMessage = string.Empty;
                    status = _restClientService.DeleteBillerAccount(billerDetails.BillerAccountId, ref _strErrorMessage);
                    if (status)
                    {
                        TrackEvent("DeleteBillerPage/RequestSuccess");
                        foreach (BillerDetails info in _matchingBillers)
                        {
                            // Each local delete has its own try, so a failure for one biller is
                            // logged and the rest are still removed, while the server result stays
                            // true.
                            try
                            {
                                _qwAppManager.DeleteBiller(info.BillerId);
                            }
                            catch (Exception ex)
                            {
                                TrackEvent("Failed/DeleteBiller");
                                LogData("Exception in delete biller" + ex.Message, logType.error);
                            }
                        }
                    }
                    else
                    {
                        TrackEvent("DeleteBillerPage/RequestFailed");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including one from an empty _matchingBillers, becomes a false
                // result.
                status = false;
            }
            e.Result = status;
        } 
        #endregion
    }
}
