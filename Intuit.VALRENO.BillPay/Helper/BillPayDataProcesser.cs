/*
 * Reconciles billers fetched from the bill-pay REST service with billers stored in QDB, and
 * creates or updates a monthly reminder for each one through the app manager resolved from IoC.
 * RefreshBillersAndReminders runs the fetch on a BackgroundWorker and passes the result to
 * BillerListDataProcess when the worker completes. The staticBillerId field carries the filter id
 * between those two steps and is cleared after each use. The OSU pair works in two phases:
 * FetchBillersAndRemindersForOSU fills BillPayHelper.Instance.BillerListFromServer synchronously,
 * and RefreshBillersAndRemindersForOSU later reconciles that cached list, so the fetch must run
 * first.
 */
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.RestClient;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace Intuit.VALRENO.BillPay.Helper
{
    class BillPayDataProcesser
    {
        /// <summary>
        /// Created once in the constructor; every fetch in this class goes through it.
        /// </summary>
        readonly BillPayRestClientService restClient;
        /// <summary>
        /// Set by RefreshBillersAndReminders and read by the completion handler, which passes it to
        /// BillerListDataProcess as accountId. It is reset to null afterwards so a later refresh
        /// does not reuse it.
        /// </summary>
        string staticBillerId;

        public BillPayDataProcesser()
        {
            restClient = new BillPayRestClientService();
            staticBillerId = null;
        }

        /// <summary>
        /// creates or updates the reminders
        /// </summary>
        /// <param name="createNew">createNew is used for reusing this method at billslist window also</param>
        /// <param name="isImplicitBillerLinking">isImplicitBillerLinking is used to identify that link is created implicitly or explictly at billslist window</param>


        public void CreateOrUpdateReminder(BillerDetails billerDetails, bool createNew = false, bool isImplicitBillerLinking = true)
        {
            // On the update path, this stays null when no reminder in RemindersList has a BillQid
            // equal to ReminderQid. In that case nothing is stored.
            Reminders reminderItem = null;

            // Without a presentment, the amount is 0 and the next due date falls back to the start
            // date.
            if(billerDetails.BillPresentment == null)
            {
                billerDetails.BillPresentment = new BillPresentment { AmountDue = 0 };
            }

            if (!createNew)
            {
                foreach (Reminders remUpdate in BillPayHelper.Instance.RemindersList)
                {
                    if (remUpdate.BillQid == billerDetails.ReminderQid)
                    {
                        reminderItem = remUpdate;
                        break;
                    }
                }
            }
            else
            {
                // The payee name joins the display name and last digits, e.g. "Electric" and
                // "1234" give "Electric-1234".
                reminderItem = new Reminders { BillerQid = billerDetails.BillerQid, PayeeName = billerDetails.DisplayName + "-" + billerDetails.LastDigits, IsImplicitBillerLinking = isImplicitBillerLinking };
            }

            if (reminderItem != null)
            {
                reminderItem.Amount = billerDetails.BillPresentment.AmountDue;
                reminderItem.StartDate = DateTime.Now.ToString(CultureInfo.CurrentCulture);
                // DateTime.Parse reads the due date in the current culture and throws on text it
                // cannot parse. The exception is not caught here, so it reaches the caller.
                reminderItem.NextDueDate = billerDetails.BillPresentment.DueDate == null ? reminderItem.StartDate : DateTime.Parse(billerDetails.BillPresentment.DueDate).ToString(CultureInfo.CurrentCulture);
                reminderItem.BillFrequencyType = Utility.BillFrequencyType.Monthly;
                // The reminder is handed over as JSON to StoreReminderInformation, which persists
                // it.
                var reminderInfo = JsonConvert.SerializeObject(reminderItem);
                var storageInformation = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                storageInformation.StoreReminderInformation(reminderInfo);        
            }
        }

        /// <summary>
        /// Processes the biller list
        /// </summary>
        /// <param name="billerListFromServer">biller list from GetBillers REST api</param>
        /// <param name="billerListFromQdb">biller list from QDB</param>
        /// <param name="accountId">from AddNewBiller API call we get the account id and we use the same account id to link the reminder</param>
        public List<BillerDetails> BillerListDataProcess(List<BillerDetails> billerListFromServer, ref List<BillerDetails> billerListFromQdb, string accountId = null, bool bCreateImplicitReminders = true)
        {
            // Returns only server billers that are not explicitly linked locally, belong to
            // accountId and carry a presentment. Matched billers are not returned; their reminders
            // are created or updated along the way.
            var tempBillerList = new List<BillerDetails>();
            if (billerListFromServer != null && billerListFromServer.Count > 0)
            {
                foreach (var billerDetail in billerListFromServer)
                {
                    bool isMatch = false;
                    if (billerListFromQdb != null && billerListFromQdb.Count > 0)
                    {
                        foreach (var biller in billerListFromQdb)
                        {
                            // A match needs the same BillerId and StaticBillerId, and the server
                            // ExternalId1 must equal the local BillerAccountId. The break below
                            // stops at the first match.
                            if (billerDetail.BillerId == biller.BillerId && billerDetail.StaticBillerId == biller.StaticBillerId && billerDetail.ExternalId1 == biller.BillerAccountId)
                            {
                                // Set isMatch to false when it is just a placeholder
                                if (!biller.NotExplicitlyLinked)
                                {
                                    isMatch = true;
                                }                               
                                // Copying the local qids lets CreateOrUpdateReminder find the
                                // existing reminder. A copied BillerQid other than 0 also keeps
                                // the biller out of the returned list.
                                billerDetail.ReminderQid = biller.ReminderQid;
                                billerDetail.BillerQid = biller.BillerQid; 
                                billerDetail.IsImplicitReminderLinking = biller.IsImplicitReminderLinking;
                                //When requested, only reminders for the explicitly linked billers are to be created
                                if (!bCreateImplicitReminders && billerDetail.IsImplicitReminderLinking)
                                    break;
                                // A ReminderQid of 0 means no reminder exists yet, so a new one is
                                // created; otherwise the existing one is updated.
                                this.CreateOrUpdateReminder(billerDetail, billerDetail.ReminderQid == 0, billerDetail.IsImplicitReminderLinking);
                                break;
                            }
                        }
                    }

                    // For example, with accountId "A7", a biller whose ExternalId1 is "A7",
                    // BillerQid is 0 and BillerId is "B12" qualifies. A null BillerId throws on
                    // Length.
                    if (!isMatch && null != accountId && (billerDetail.ExternalId1 == accountId) && (0 == billerDetail.BillerQid) && (billerDetail.BillerId.Length > 1))
                    {
                        billerDetail.BillerAccountId = accountId;
                        // A Model of "Visa" with LastDigits "4321" gives "Visa XXXX-XXXX-4321".
                        billerDetail.AccountNumber = billerDetail.Model + " XXXX-XXXX-" + billerDetail.LastDigits;
                        // A biller without a presentment still gets the account fields set but is
                        // not returned.
                        if (!string.IsNullOrEmpty(billerDetail.ExternalId1) && billerDetail.ExternalId1 == accountId && null != billerDetail.BillPresentment)
                        {
                            tempBillerList.Add(billerDetail);
                        }
                    }
                }
            }
            return tempBillerList;
        }

        public List<BillerDetails> StoreNewBillersInQDB( List<BillerDetails> billerList)
        {
            // Returns the billers that were stored. A biller whose storage or reminder step throws
            // is left out, and the loop continues with the next one.
            var tempBillerList = new List<BillerDetails>();

            foreach (var billerDetail in billerList)
            {
                try
                {
                    var storageInformation = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
                    var billerInfo = JsonConvert.SerializeObject(billerDetail);
                    // BillerQid must be set before the reminder is created, because a new reminder
                    // copies BillerQid from the biller.
                    billerDetail.BillerQid = storageInformation.StoreBillersInformation(billerInfo);
                    if (billerDetail.ReminderQid <= 0)
                    {
                        this.CreateOrUpdateReminder(billerDetail, true, true);
                        // This is set after the reminder is created. The reminder's own flag comes
                        // from the true argument above.
                        billerDetail.IsImplicitReminderLinking = true;
                    }
                    tempBillerList.Add(billerDetail);
                }
                catch
                {

                }
            }
            return tempBillerList;
        }

        private void OnBackgroundWorkerForGettingBillerInfoCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If the fetch threw, the result is taken as null. A result of another
            // type becomes null, and nothing is processed.
            var billerListFromServer = e.Error == null ? e.Result as List<BillerDetails> : null;

            // The returned list is discarded here, so only the reminder side effects remain.
            List<BillerDetails> billerListFromQdb = BillPayHelper.Instance.BillerList;
            BillerListDataProcess(billerListFromServer, ref billerListFromQdb, staticBillerId, true);
            this.staticBillerId = null;

            // Restores the cursor that was set to Wait when the refresh started.
            Mouse.OverrideCursor = null;
        }

        private void OnBackgroundWorkerDoWorkForGettingBillerInfo(object sender, DoWorkEventArgs e)
        {
            var strBillerId = e.Argument as String;

            // A null argument fetches all billers; otherwise only the given biller is fetched.
            // Exceptions thrown here reach the completion handler as e.Error.
            e.Result = null == strBillerId ? this.restClient.GetBillers() : this.restClient.GetBillerById(strBillerId);
        }

        public void RefreshBillersAndReminders(string strBillerId = null, string strStaticBillerId = null)
        {
            if (null != restClient)
            {
                // This must be set before RunWorkerAsync, because the completion handler reads it.
                this.staticBillerId = strStaticBillerId;

                var bkWorker = new BackgroundWorker();
                bkWorker.DoWork += OnBackgroundWorkerDoWorkForGettingBillerInfo;
                bkWorker.RunWorkerCompleted += OnBackgroundWorkerForGettingBillerInfoCompleted;
                Mouse.OverrideCursor = Cursors.Wait;

                bkWorker.RunWorkerAsync(strBillerId);
            }
        }

        // bAppDone == true, on return indicates the work has been done.
        // bAppDone == false, asynchronous api will take care of it
        public bool FetchBillersAndRemindersForOSU()
        {
            // Replaces the cached server list only when at least one biller comes back, so an
            // empty result keeps the previous cache.
            bool bAppDone = true;

            try
            {
                if (null != restClient)
                {
                    List<BillerDetails> tempBillerList = this.restClient.GetBillers();    // Do sync api call to the server.
                    if (tempBillerList.Count > 0)
                    {
                        BillPayHelper.Instance.BillerListFromServer.Clear();
                        BillPayHelper.Instance.BillerListFromServer.AddRange(tempBillerList);
                    }
                }
            }
            catch (Exception ex)
            {
                bAppDone = false;
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.Trace);
            }

            return bAppDone;
        }

        public bool RefreshBillersAndRemindersForOSU()
        {
            bool bAppDone = true;

            try
            {
                // Without a cached server list from the OSU fetch, this does nothing and returns
                // true.
                if (null != restClient && null != BillPayHelper.Instance.BillerListFromServer && BillPayHelper.Instance.BillerListFromServer.Count > 0)
                {
                    // Clearing the field first means accountId is passed as null, so
                    // BillerListDataProcess only updates reminders and returns an empty list.
                    this.staticBillerId = null;
                    List<BillerDetails> billerListFromQdb = BillPayHelper.Instance.BillerList;

                    BillerListDataProcess(BillPayHelper.Instance.BillerListFromServer, ref billerListFromQdb, staticBillerId, true);
                    this.staticBillerId = null;
                }
            }
            catch (Exception ex)
            {
                bAppDone = false;
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.Trace);
            }

            return bAppDone;
        }

        public void RefreshSingleBillerWithReminder(string strBillerId, string strStaticBillerId)
        {
            // The refresh runs asynchronously; the biller id narrows the fetch, and the static id
            // becomes the accountId filter.
            this.RefreshBillersAndReminders(strBillerId, strStaticBillerId);
        }
    }
}
