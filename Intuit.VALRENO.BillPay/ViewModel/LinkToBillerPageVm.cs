using System.Collections.Generic;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using Intuit.VALRENO.BillPay.Views;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Newtonsoft.Json;
using System;
using Intuit.VALRENO.BillPay.Utility;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// This view model will control the flow of Biller
    /// Selection Page.
    /// </summary>
    class LinkToBillerPageVm : BillPayPageNavigationVm
    {
        private readonly uint reminderQid;
        private int selectedBillerIndex;
        private BillerAccountResponse billerAccountResponseInfo;

        /// <summary>
        /// Constructor for LinkToBillerPageVm
        /// </summary>
        /// <param name="unconfiguredBillerList">unconfigured biller list</param>
        /// <param name="reminderQid">reminder qid</param>
        /// <param name="billerAccountResponseInfo">biller account response</param>
        public LinkToBillerPageVm(List<BillerDetails> unconfiguredBillerList, uint reminderQid,BillerAccountResponse billerAccountResponseInfo)
        {
            this.TrackEvent("LinkToBillerPage/Launched");
            this.reminderQid = reminderQid;
            this.billerAccountResponseInfo = billerAccountResponseInfo;
            this.NewBillerList = unconfiguredBillerList ?? new List<BillerDetails>();
            // A null list is treated as empty, and an empty list sets the index to -1 so the
            // no-biller message shows and forward stays disabled.
            this.SelectedBillerIndex = this.NewBillerList.Count == 0 ? -1 : 0;
            Utility.Utility.ActivateBillPresentment();
        }

        /// <summary>
        /// Any remaining biller list used to navigate to new biller fow showing
        /// in biller summary page.
        /// </summary>
        public List<BillerDetails> NewBillerList { get; set; }

        /// <summary>
        /// Bool used to control the visibility of No biller element
        /// If false, show all the available biller else show biller
        /// not found message.
        /// </summary>
        public bool ShowNoBillerMessage { get; set; }

        /// <summary>
        /// Link reminder to newly configured biller delegate command
        /// </summary>
        public DelegateCommand LinkReminderToNewBillerCommand { get; set; }

        /// <summary>
        /// Static biller name used to display new biller found is
        /// limited to only one should be use only on this scenario.
        /// </summary>
        public string StaticBillerName
        {
            get
            {
                string billerName = "";
                if (!ShowNoBillerMessage)
                {
                    // Reads the first biller only; ShowNoBillerMessage is false only when the
                    // index is not -1, which the constructor sets only for a non-empty list.
                    billerName = this.NewBillerList[0].DisplayName;
                }

                return billerName;
            }
        }

        /// <summary>
        /// Text for Link reminder to structured biller found
        /// </summary>
        public string LinkNewBillerReminder
        {
            get
            {
                string payeeName = string.Empty;
                Reminders rem = BillPayHelper.Instance.Reminders.TryGetValue(this.reminderQid);
                if (rem != null)
                {
                    payeeName = rem.PayeeName;
                }

                return string.Format(BillPayResource.LinkReminderToNewBiller, this.StaticBillerName, payeeName);
            }
        }

        /// <summary>
        /// Text for no mater found to link reminder with.
        /// </summary>
        public string NoNewBillerReminder
        {
            get { return string.Format(BillPayResource.NoNewBillerToLink, this.StaticBillerName); }
        }

        /// <summary>
        /// Selected biller row index.
        /// </summary>
        public int SelectedBillerIndex
        {
            get { return this.selectedBillerIndex; }
            set
            {
                this.selectedBillerIndex = value;
                this.ShowNoBillerMessage = this.selectedBillerIndex == -1;
                this.NavigateForwardCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Method to go back in biller link flow
        /// </summary>
        protected override void OnNavigateBackExecuted()
        {
            this.TrackEvent("LinkToBillerPage/NaviateBack");
            this.MainModalWindow.Close();
        }

        /// <summary>
        /// Method to validate navigation to biller information attach to reminder page.
        /// </summary>
        /// <returns>boolean based on validation</returns>
        protected override bool CanNavigateForwardExecute()
        {
            return this.SelectedBillerIndex >= 0;
        }

        /// <summary>
        /// Method to call once navigating to biller link information page after validation.
        /// </summary>
        protected override void OnNavigateForwardExecuted()
        {
            this.TrackEvent("LinkToBillerPage/NavigateForward");
            BillerDetails biller = this.NewBillerList[this.SelectedBillerIndex];
            biller.ReminderQid = this.reminderQid;
            biller.IsImplicitReminderLinking = false;
            // Status and update time come from the account response passed to the constructor, so
            // that response and its BillerAccount must not be null here.
            biller.LastUpdatedDateTime = this.billerAccountResponseInfo.BillerAccount.LastUpdateTime;
            biller.ResultStatus = this.billerAccountResponseInfo.BillerAccount.ResultStatus;
            biller.RunningStatus = this.billerAccountResponseInfo.BillerAccount.RunningStatus;
            string serializedBiller;
            try
            {
                serializedBiller = JsonConvert.SerializeObject(biller);
                // On failure the error is logged and the flow stops, so the reminder below is
                // not updated and the success page is not shown.
                biller.BillerQid = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").StoreBillersInformation(serializedBiller);
            }
            catch (Exception ex)
            {
                TrackEvent("Failed/BillerStore");
                LogData("Exception in Storing billers to qdb" + ex.Message, logType.ERROR);
                return;
            }
            // The reminder is copied from the biller after the store so it picks up the BillerQid
            // assigned by a successful store.
            Reminders rem = BillPayHelper.Instance.Reminders.TryGetValue(this.reminderQid);
            if (rem != null)
            {
                rem.CopyDataFromBiller(biller);
                Intuit.VALRENO.BillPay.Utility.Utility.Store(rem);
            }

            this.MainModalWindow.Content = new LinkSuccessMessage(this.MainModalWindow, biller,string.Empty);
        }
    }
}
