namespace Intuit.VALRENO.BillPay.Helper
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Intuit.VALRENO.BillPay.Models;
    using Intuit.VALRENO.BillPay.RestClient;
    using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
    using Intuit.VALRENO.BillPay.Utility;

    using Intuit.Dalvevik.Quicken.Capabilities.App;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

    using Newtonsoft.Json;

    using System.Linq;
    using System.Windows;

    #endregion

    /// <summary>
    /// Biller Data Processor
    /// </summary>
    internal class BillPayDataProcessor
    {
        /// <summary>
        /// The rest client
        /// </summary>
        private readonly BillPayRestClientService restClient;

        /// <summary>
        /// The static biller identifier
        /// </summary>
        private string staticBillerId;

        /// <summary>
        /// Initializes a new instance of the Biller Data Processor class.
        /// </summary>
        public BillPayDataProcessor()
        {
            restClient = new BillPayRestClientService();
            staticBillerId = null;
            ActionWindow = null;
            AvailableBillerAccounts = null;

            CanStoreMfaResultStatus = false;
        }

        /// <summary>
        /// Gets or sets the available biller accounts.
        /// </summary>
        public ObservableCollection<BillerDetails> AvailableBillerAccounts { get; set; }

        /// <summary>
        /// Tell us if we can store the MFA result status.
        /// </summary>
        public bool CanStoreMfaResultStatus { get; set; }

        /// <summary>
        /// Gets or sets the action window.
        /// </summary>
        public Window ActionWindow { get; set; }

        #region PublicMethods

        /// <summary>
        /// Link biller account to Quicken Reminder
        /// </summary>
        /// <param name="billerDetails">The biller details.</param>
        /// <param name="createNew">if set to <c>true</c> [required to create new].</param>
        /// <param name="isImplicitBillerLinking">The is implicit biller linking.</param>
        public void CreateOrUpdateReminder(BillerDetails billerDetails, bool createNew = false, bool isImplicitBillerLinking = true)
        {
            Models.Reminders reminder;
            if (!createNew)
            {
                // When createNew is false the reminder is looked up by ReminderQid, and if no
                // reminder with that key exists the lookup yields null and nothing is copied or
                // stored.
                reminder = BillPayHelper.Instance.Reminders.TryGetValue(billerDetails.ReminderQid);
            }
            else
            {
                // A new reminder starts with only the biller link, payee name and linking flag.
                // CopyDataFromBiller below fills in the rest before it is stored.
                reminder = new Models.Reminders {
                    BillerQid = billerDetails.BillerQid,
                    PayeeName = billerDetails.DisplayName,
                    IsImplicitBillerLinking = isImplicitBillerLinking
                };
            }

            if (reminder != null)
            {
                reminder.CopyDataFromBiller(billerDetails);
                Intuit.VALRENO.BillPay.Utility.Utility.Store(reminder);
            }
        }

        /// <summary>
        /// Biller List Data Process.
        /// </summary>
        /// <param name="billersFromServer">The biller List from server.</param>
        /// <param name="billersFromQdb">The biller List from qdb.</param>
        /// <param name="accountId">The biller AccountId.</param>
        /// <param name="createImplicitReminders">The create implicit reminders.</param>
        /// <returns>
        /// The <see cref="List{BillerDetails}"/>.
        /// </returns>
        public List<BillerDetails> BillerListDataProcess(
            List<BillerDetails> billersFromServer,
            ref BillerDetailsCollection billersFromQdb,
            string accountId = null,
            bool createImplicitReminders = true)
        {
            List<BillerDetails> billerListFromServer = new List<BillerDetails>();

            // Serialize all BillerAccount and Update null properties of billersFromServer Eg:outdated reminder info in QDB
            if (billersFromServer != null && billersFromServer.Count > 0)
            {
                foreach (BillerDetails billerDetails in billersFromServer)
                {
                    if (billersFromQdb != null && billersFromQdb.Count > 0)
                    {
                        // Update the not null properties of the billersFromserver after comparing with QDB values
                        foreach (BillerDetails billerDetailsFromQdb in billersFromQdb)
                        {
                            // A server biller matches a stored one only when all three ids agree.
                            // The server's ExternalId1 is compared with the stored
                            // BillerAccountId, so the two fields must hold the same account key.
                            if (billerDetails.BillerId == billerDetailsFromQdb.BillerId
                                && billerDetails.StaticBillerId == billerDetailsFromQdb.StaticBillerId
                                && billerDetails.ExternalId1 == billerDetailsFromQdb.BillerAccountId)
                            {
                                // Local identifiers and user choices are carried over from the
                                // stored record onto the server record, so the server data wins
                                // for every other field.
                                billerDetails.ReminderQid = billerDetailsFromQdb.ReminderQid;
                                billerDetails.BillerQid = billerDetailsFromQdb.BillerQid;
                                billerDetails.IsImplicitReminderLinking = billerDetailsFromQdb.IsImplicitReminderLinking;
                                billerDetails.IsExistingBiller = true;
                                billerDetails.IsSelected = true;
                                billerDetails.UseAdditionalAmount = billerDetailsFromQdb.UseAdditionalAmount;
                                // A new reminder is created only when the stored biller has no
                                // reminder yet (ReminderQid 0) and createImplicitReminders is set.
                                // Otherwise the existing reminder is updated, or looked up and
                                // skipped if it is absent.
                                this.CreateOrUpdateReminder(billerDetails, billerDetails.ReminderQid == 0 ? createImplicitReminders : false, billerDetails.IsImplicitReminderLinking);
                                // Only the first matching stored biller is applied to each server
                                // biller.
                                break;
                            }
                        }
                    }

                    // Only billers for the requested account are returned. With a null accountId
                    // the list comes back empty, though the reminder updates above still take
                    // place.
                    if (accountId != null && billerDetails.ExternalId1 == accountId && billerDetails.BillerId.Length > 1)
                    {
                        // Update global staticBillerId for Auto Detect from OSU path
                        billerDetails.BillerAccountId = accountId;

                        // Update BillerDetails with the correct AccountNumber, so that user can check and confirm it.
                        billerDetails.AccountNumber = billerDetails.Model + " XXXX-XXXX-" + billerDetails.LastDigits;

                        // This repeats the account check above, so every biller that reaches this
                        // point is added.
                        if (!string.IsNullOrEmpty(billerDetails.ExternalId1) && billerDetails.ExternalId1 == accountId)
                        {
                            billerListFromServer.Add(billerDetails);
                        }
                    }
                }
            }

            // The billers in billersFromServer are changed in place as well as returned.
            return billerListFromServer;
        }

        /// <summary>
        /// Complete biller list process for QDB
        /// </summary>
        /// <param name="billerList">The biller List.</param>
        /// <param name="accountResponse">The account Response.</param>
        /// <returns>
        /// The <see cref="List{BillerDetails}"/>.
        /// </returns>
        public List<BillerDetails> StoreNewBillersInQDB(
            List<BillerDetails> billerList,
            BillerAccountResponse accountResponse)
        {
            // Billers that throw anywhere in the outer try are silently left out of the returned
            // list. The rest of the list is still processed.
            List<BillerDetails> newBillsAdded = new List<BillerDetails>();
            string serializedBiller;

            foreach (BillerDetails billerDetail in billerList)
            {
                try
                {
                    // To store LastUpdatedDateTime, ResultStatus and RunningStatus
                    billerDetail.LastUpdatedDateTime = accountResponse.BillerAccount.LastUpdateTime;
                    // Every biller in the list gets the same status and update time, all taken
                    // from the single account response.
                    billerDetail.ResultStatus = accountResponse.BillerAccount.ResultStatus;
                    billerDetail.RunningStatus = accountResponse.BillerAccount.RunningStatus;
                    billerDetail.StartDate = DateTime.Today.ToShortDateString();

                    // The biller is serialized after the status fields are set, so the stored copy
                    // includes them.
                    serializedBiller = JsonConvert.SerializeObject(billerDetail);

                    try
                    {
                        // If storing fails, the failure is only logged. BillerQid keeps its prior
                        // value and the biller is still processed below.
                        billerDetail.BillerQid =
                            IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager")
                                .StoreBillersInformation(serializedBiller);
                    }
                    catch (Exception ex)
                    {
                        Intuit.VALRENO.BillPay.Utility.Utility.TrackEvent("Failed/BillerStore");
                        IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in Storing billers to qdb" + ex.Message, logType.Error);
                    }

                    // Create an empty Reminder if Reminder does not exist
                    if (billerDetail.ReminderQid <= 0)
                    {
                        // An empty reminder is created for billers without one, and the biller is
                        // marked as implicitly linked.
                        this.CreateOrUpdateReminder(billerDetail, true, true);
                        billerDetail.IsImplicitReminderLinking = true;
                    }

                    newBillsAdded.Add(billerDetail);
                }
                catch
                {
                }
            }

            return newBillsAdded;
        }

        /// <summary>
        /// Fetches the billers and reminders for OSU.
        /// </summary>
        public bool FetchBillersAndRemindersForOSU()
        {
            bool isSuccess = true;
            string strErrorDetail = string.Empty;

            try
            {
                if (restClient != null)
                {
                    // Only a non-empty result replaces the cached server list. An empty result
                    // keeps the previous list.
                    List<BillerDetails> billerList = restClient.GetBillers(out strErrorDetail);

                    if (billerList != null && billerList.Count > 0)
                    {
                        BillPayHelper.Instance.BillerListFromServer.Clear();
                        BillPayHelper.Instance.BillerListFromServer.AddRange(billerList);
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                Intuit.VALRENO.BillPay.Utility.Utility.TrackEvent("Failed/FetchBillersAndRemindersForOSU");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.Error);
            }

            // An error detail from the service makes the call fail even when no exception was
            // thrown.
            if (!string.IsNullOrWhiteSpace(strErrorDetail))
            {
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Refreshes the billers and reminders for OSU.
        /// </summary>
        public bool RefreshBillersAndRemindersForOSU()
        {
            bool isSuccess = true;

            try
            {
                // Nothing is refreshed until FetchBillersAndRemindersForOSU has filled the cached
                // server list.
                if (restClient != null && BillPayHelper.Instance.BillerListFromServer != null && BillPayHelper.Instance.BillerListFromServer.Count > 0)
                {
                    this.staticBillerId = null;

                    // Get the Billers information from QDB
                    BillerDetailsCollection billersFromQdb = BillPayHelper.Instance.Billers;
                    // staticBillerId is null here, so BillerListDataProcess only syncs reminders
                    // and its returned list is empty.
                    this.BillerListDataProcess(BillPayHelper.Instance.BillerListFromServer, ref billersFromQdb, this.staticBillerId);
                    this.staticBillerId = null;
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                Intuit.VALRENO.BillPay.Utility.Utility.TrackEvent("Failed/RefreshBillersAndRemindersForOSU");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.Error);
            }

            return isSuccess;
        }

        /// <summary>
        /// Gets all the biller information and if failure gets the error in requestFailureMessage.
        /// </summary>
        /// <param name="strErrorDetail">Contains requestFailureMessage if error could not be found</param>
        /// <returns>
        /// The <see cref="List{BillerDetails}"/> containing list of billers.
        /// </returns>
        public List<BillerDetails> GetBillerInfo(out string strErrorDetail)
        {
            return restClient.GetBillers(out strErrorDetail);
        }

        /// <summary>
        /// The get biller by identifier.
        /// </summary>
        /// <param name="billerId">The biller identifier.</param>
        /// <param name="strErrorDetail">The string error detail.</param>
        /// <returns>
        /// The <see cref="List{BillerDetails}"/>.
        /// </returns>
        public List<BillerDetails> GetBillerById(string billerId, out string strErrorDetail)
        {
            return restClient.GetBillerById(billerId, out strErrorDetail);
        }

        /// <summary>
        /// Gets the biller accounts.
        /// </summary>
        /// <param name="strErrorDetail">The error detail.</param>
        /// <param name="accountId">The account identifier.</param>
        /// <returns>
        /// The <see cref="BillerAccountResponse" />.
        /// </returns>
        public BillerAccountResponse GetBillerAccounts(out string strErrorDetail, string accountId = null)
        {
            return restClient.GetBillerAccount(out strErrorDetail, accountId);
        }

        #endregion
    }
}
