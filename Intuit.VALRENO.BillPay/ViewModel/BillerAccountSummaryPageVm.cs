/*
 * Backs the summary page shown after biller accounts are added. It matches the given unconfigured
 * billers against the helper's current billers and copies their reminder links. It also offers
 * commands to link each account to an existing or new reminder, unlink it, or add another bill.
 * Command handlers navigate by replacing MainModalWindow.Content with a new page; most pass
 * UnconfiguredBillerList along so the next page works on the same entries. The constructor assigns
 * the list before RefreshBillers iterates it and activates bill presentment last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.VALRENO.BillPay.Models;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    /// <summary>
    /// To handle adding another account to existing/existing first time scenario
    /// </summary>
    class BillerAccountSummaryPageVm : BillPayPageNavigationVm
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BillerAccountSummaryPageVm(List<BillerDetails> unconfiguredBillerList)
        {
            TrackEvent("AccountSummary/Launched");
            AvailableBillerAccounts = new List<BillerDetails>();

            UnconfiguredBillerList = unconfiguredBillerList;
            LinkToExistingReminderCommand = new DelegateCommand<object>(OnLinkToExistingReminderCommandExecuted);
            LinkToNewReminderCommand = new DelegateCommand<object>(OnLinkToNewReminderCommandExecuted);
            UnLinkReminderCommand = new DelegateCommand<object>(OnUnLinkReminderExecuted);
            AddAnotherBillCommand = new DelegateCommand(OnAddAnotherBillCommandExecuted);
            RefreshBillers();
            Utility.Utility.ActivateBillPresentment();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Page Header String
        /// </summary>
        public string AccountSummaryPageHeader
        {
            // Reads the first entry, so the list must hold at least one biller whenever this
            // header is read.
            get { return UnconfiguredBillerList[0].DisplayName; }
        }

        /// <summary>
        /// Page Sub Header String
        /// </summary>
        public string AccountSummaryPageSubHeader
        {
            get
            {
                // Two or more matched accounts use the plural sub-header; zero or one use the
                // single-account text.
                if (AvailableBillerAccounts.Count > 1)
                {
                    return Resource.BillPayResource.MultipleAccountsAddedSubHeader;
                }
                else
                {
                    return Resource.BillPayResource.OneAccountAddedSubHeader;
                }
            }
        }

        /// <summary>
        /// List of unconfigured billers to be linked or unlinked
        /// </summary>
        public List<BillerDetails> UnconfiguredBillerList { get; set; }

        /// <summary>
        /// List of available billers after linking with existing Reminder
        /// </summary>
        public List<BillerDetails> AvailableBillerAccounts { get; set; }

        /// <summary>
        /// LinkToNewReminderCommand
        /// </summary>
        public DelegateCommand<object> LinkToNewReminderCommand { get; set; }

        /// <summary>
        /// LinkToExistingReminderCommand
        /// </summary>
        public DelegateCommand<object> LinkToExistingReminderCommand { get; set; }

        /// <summary>
        /// UnLinkBillerFromReminder
        /// </summary>
        public DelegateCommand<object> UnLinkReminderCommand { get; set; }
        
        /// <summary>
        /// AddAnotherBillCommand
        /// </summary>
        public DelegateCommand AddAnotherBillCommand { get; set; } 
        #endregion

        #region Command Handlers

        /// <summary>
        /// To navigate to the link to existing reminder page
        /// </summary>
        /// <param name="parameter"></param>
        private void OnLinkToExistingReminderCommandExecuted(object parameter)
        {
            //Analytics Tracking Event
            TrackEvent("AccountSummary/LinkingToExistingReminder");
            // A parameter that is not a BillerDetails is ignored, and the current page stays in
            // place.
            BillerDetails billerDetail = parameter as BillerDetails;
            if (billerDetail != null)
            {
                MainModalWindow.Content = new Views.LinkToReminderPage(MainModalWindow, billerDetail, UnconfiguredBillerList);
            }
        }

        /// <summary>
        /// To navigate to the add reminder setup page
        /// </summary>
        /// <param name="parameter"></param>
        private void OnLinkToNewReminderCommandExecuted(object parameter)
        {
            //Analytics Tracking Event
            TrackEvent("AccountSummary/LinkingToNewReminder");
            BillerDetails billerDetail = parameter as BillerDetails;
            MainModalWindow.Content = new Views.AddReminderSetup(MainModalWindow, billerDetail , UnconfiguredBillerList);
        }

        private void OnUnLinkReminderExecuted(object parameter)
        {
            //Analtyics Tracking event
            TrackEvent("AccountSummary/UnlinkReminder");
            var billerDetail = parameter as BillerDetails;
            if (billerDetail != null)
            {
                try
                {
                    // A failure here is tracked and logged but does not stop the navigation below.
                    IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").UnlinkBillerFromReminder(billerDetail.ReminderQid);
                }
                catch (Exception ex)
                {
                    //Analtyics Tracking event
                    TrackEvent("Failed/UnlinkBiller");
                    LogData("Exception in unlinking biller from reminder" + ex.Message, logType.RemoteLog);
                }

                // The summary page is rebuilt with the same list whether or not the unlink call
                // threw.
                MainModalWindow.Content = new Views.BillerAccountSummaryPage(MainModalWindow, UnconfiguredBillerList);
            }
        }

        private void OnAddAnotherBillCommandExecuted()
        {
            //Analytics Tracking Event
            TrackEvent("AccountSummary/AddAnotherButton");
            // Moves to a new biller search page; the unconfigured list is not passed on.
            MainModalWindow.Content = new Views.BillersSearchPage(MainModalWindow, null, 0);
        } 
        #endregion

        #region Private Methods
        /// <summary>
        /// To refresh the list 
        /// </summary>
        internal void RefreshBillers()
        {
            // The list is rebuilt from scratch on each call. For each helper biller, every
            // unconfigured entry with the same BillerQid takes that biller's ReminderQid and
            // IsImplicitReminderLinking and is added. Order therefore follows the helper's list,
            // and an entry matched twice is added twice. Example: helper qids [5, 7] and
            // unconfigured qids [7] give one available account, the 7 entry, now holding the
            // helper's reminder qid.
            AvailableBillerAccounts.Clear();
            foreach (BillerDetails biller in Helper.BillPayHelper.Instance.Billers)
            {
                foreach (BillerDetails unconfiguredBiller in UnconfiguredBillerList)
                {
                    if (biller.BillerQid == unconfiguredBiller.BillerQid)
                    {
                        unconfiguredBiller.ReminderQid = biller.ReminderQid;
                        unconfiguredBiller.IsImplicitReminderLinking = biller.IsImplicitReminderLinking;
                        AvailableBillerAccounts.Add(unconfiguredBiller);
                    }
                }
            }
            // Raised after the in-place refill because a List<T> does not report its own changes
            // to bindings.
            RaisePropertyChanged(() => AvailableBillerAccounts);
        }
        #endregion
    }
}
