/*
 * Credential page view model. Connect builds a request and runs it on a background worker: a post
 * without a known account id, a put with one, then a billers fetch once the account status is
 * STATUS_OK. The completion handler reads what the worker left in accountResponse,
 * billersFromServer and ErrorMessage. It then stores the billers and moves on, shows the asked
 * security questions, or hands off to the shared error handling.
 */
namespace Intuit.VALRENO.BillPay.ViewModel
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Intuit.VALRENO.BillPay.Helper;
    using Intuit.VALRENO.BillPay.Models;
    using Intuit.VALRENO.BillPay.RestClient;
    using Intuit.VALRENO.BillPay.RestClient.RequestObjects;
    using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
    using Intuit.VALRENO.BillPay.Views;

    /// <summary>
    /// Sign-in to a biller: posts a new biller account, or puts the account being edited or asked
    /// security questions. Once the service accepts it, the account's billers are stored and the
    /// reminder link or account summary page follows.
    /// </summary>
    internal class BillerSetupPageVm : BillPayPageNavigationVm
    {
        private readonly BillPayRestClientService restClient;
        private readonly BillPayDataProcessor dataProcessor;
        /// <summary>
        /// The reminder the new biller links to. A value of 0 sends a successful connect to the
        /// account summary page instead of the link page.
        /// </summary>
        private readonly uint reminderQid;
        /// <summary>
        /// An empty or null value means no account yet, so Connect posts. It is replaced by any
        /// account id the service returns, so later tries put.
        /// </summary>
        private string accountId;
        /// <summary>
        /// Written on the worker thread and read afterwards by the completion handler and
        /// StoreBillersAndMoveOn. It is null when the call returned nothing.
        /// </summary>
        private BillerAccountResponse accountResponse;
        private List<BillerDetails> billersFromServer;

        /// <summary>
        /// A new account asks for the fields the static biller names (its credential fields hold
        /// labels); an existing one (BillerAccountId set) holds the account's own values.
        /// </summary>
        public BillerSetupPageVm(StaticBillerDetail staticBiller, uint reminderQid)
        {
            TrackEvent("BillerSetupPage/Launched");
            restClient = new BillPayRestClientService();
            dataProcessor = new BillPayDataProcessor();
            StaticBiller = staticBiller;
            this.reminderQid = reminderQid;
            accountId = staticBiller.BillerAccountId;
            CredentialFields fields = staticBiller.CredentialFields ?? new CredentialFields();
            if (string.IsNullOrEmpty(accountId))
            {
                CredentialLabels = fields;
            }
            else
            {
                // The account's fields hold values, not labels, so labels come from the catalogue
                // entry with the same static id. Without one, the labels are User ID and Password.
                StaticBillerDetail catalogueEntry = BillPayHelper.Instance.StaticBillerItemList.FirstOrDefault(item => item.StaticBillerId == staticBiller.StaticBillerId);
                CredentialLabels = catalogueEntry != null && catalogueEntry.CredentialFields != null ? catalogueEntry.CredentialFields : new CredentialFields { UserName = "User ID", Password = "Password" };
                // Password is never prefilled; only the user name and the custom fields carry
                // over.
                UserName = fields.UserName;
                CustomField1 = fields.CustomField1;
                CustomField2 = fields.CustomField2;
            }
            EntryMode = true;
        }

        /// <summary>
        /// The account the service asks security questions for.
        /// </summary>
        public BillerSetupPageVm(BillerAccountResponse billerAccountResponse)
            : this(new StaticBillerDetail
            {
                StaticBillerId = billerAccountResponse.BillerAccount.StaticId,
                OptionalLinkedStaticBillerId = billerAccountResponse.BillerAccount.StaticId,
                DisplayName = billerAccountResponse.BillerAccount.DisplayName,
                CredentialFields = billerAccountResponse.BillerAccount.CredentialFields,
                BillerAccountId = billerAccountResponse.BillerAccount.AccountId
            }, 0)
        {
            // This is set after the chained constructor, so the first connect sends these answers.
            // reminderQid was passed as 0, so success shows the summary page.
            SecurityAnswers = billerAccountResponse.ListSecurityAnswers;
        }

        public StaticBillerDetail StaticBiller { get; private set; }

        public CredentialFields CredentialLabels { get; private set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string CustomField1 { get; set; }

        public string CustomField2 { get; set; }

        /// <summary>
        /// The questions the service asked, each answered in place; null while none were asked.
        /// </summary>
        public List<SecurityAnswers> SecurityAnswers { get; private set; }

        protected override void OnNavigateBackExecuted()
        {
            TrackEvent("BillerSetupPage/NavigateBack");
            // Opened with no previous page, going back closes the window.
            if (PreviousPage != null)
            {
                MainModalWindow.Content = PreviousPage;
            }
            else
            {
                MainModalWindow.Close();
            }
        }

        protected override void OnNavigateForwardExecuted()
        {
            TrackEvent("BillerSetupPage/Connect");
            ShowErrorMessage = false;
            ErrorMessage = string.Empty;
            IsBusy = true;
            EntryMode = false;
            // An empty account id is sent as null, which the worker reads as post. SecurityAnswers
            // stays null until the service asks questions.
            var request = new BillerAccountRequest
            {
                OptionalLinkedStaticBillerId = StaticBiller.OptionalLinkedStaticBillerId,
                StaticBillerId = StaticBiller.StaticBillerId,
                AccountId = string.IsNullOrEmpty(accountId) ? null : accountId,
                AccountCredentialFields = new AccountCredentialFields { UserName = UserName, Password = Password, CustomField1 = CustomField1, CustomField2 = CustomField2 },
                ListSecurityAnswers = SecurityAnswers
            };
            var worker = new BackgroundWorker();
            worker.DoWork += OnSaveBillerAccount;
            worker.RunWorkerCompleted += OnSaveBillerAccountCompleted;
            worker.RunWorkerAsync(request);
        }

        /// <summary>
        /// Runs on the worker thread: the account call, then the billers once the account is good.
        /// </summary>
        private void OnSaveBillerAccount(object sender, DoWorkEventArgs e)
        {
            var request = (BillerAccountRequest)e.Argument;
            // Put when an account id exists, post otherwise. The call's error text reaches
            // ErrorMessage, which the completion handler checks first.
            accountResponse = request.AccountId == null ? restClient.PostBillerAccount(request, out errorMessage) : restClient.PutBillerAccount(request, out errorMessage);
            ErrorMessage = errorMessage;
            billersFromServer = null;
            // Billers are fetched only for an accepted account, and the fetch's error text is
            // dropped. Otherwise the list stays null from the line above.
            if (accountResponse != null && accountResponse.BillerAccount.ResultStatus == "STATUS_OK")
            {
                string billersError;
                billersFromServer = dataProcessor.GetBillerInfo(out billersError);
            }
        }

        private void OnSaveBillerAccountCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;
            EntryMode = true;
            // A true result ends the handler here, before the response is looked at.
            if (Utility.Utility.ShowErrorMessageOrIWillContinue(ErrorMessage, MainModalWindow, StaticBiller.StaticBillerId))
            {
                return;
            }

            // A created account is put, not posted again, on the next try.
            if (accountResponse != null && !string.IsNullOrEmpty(accountResponse.BillerAccount.AccountId))
            {
                accountId = accountResponse.BillerAccount.AccountId;
            }

            // STATUS_OK stores the billers. ADDITIONAL_DATA_REQUIRED with at least one question
            // shows the questions on this page. Anything else, including a null response or that
            // status with no questions, goes to the shared handler, which gets this view model by
            // reference.
            if (accountResponse != null && accountResponse.BillerAccount.ResultStatus == "STATUS_OK")
            {
                StoreBillersAndMoveOn();
            }
            else if (accountResponse != null && accountResponse.BillerAccount.ResultStatus == "ADDITIONAL_DATA_REQUIRED"
                && accountResponse.ListSecurityAnswers != null && accountResponse.ListSecurityAnswers.Count > 0)
            {
                TrackEvent("BillerSetupPage/SecurityQuestions");
                SecurityAnswers = accountResponse.ListSecurityAnswers;
                // An auto-property raises no change notice, so one is raised here for the view to
                // show the questions.
                RaisePropertyChanged(() => SecurityAnswers);
            }
            else
            {
                BillPayPageNavigationVm navigationVm = this;
                Utility.Utility.ErrorBillerResponseHandling(accountResponse, ref navigationVm);
            }
        }

        private void StoreBillersAndMoveOn()
        {
            BillerDetailsCollection billersFromQdb = BillPayHelper.Instance.Billers;
            List<BillerDetails> accountBillers = dataProcessor.BillerListDataProcess(billersFromServer, ref billersFromQdb, accountId);
            List<BillerDetails> storedBillers = dataProcessor.StoreNewBillersInQDB(accountBillers, accountResponse);
            // If no biller was stored for the account, the flow ends on the NO_DATA error page.
            if (storedBillers.Count == 0)
            {
                MainModalWindow.Content = new ErrorMessagePage(MainModalWindow, "NO_DATA", StaticBiller.StaticBillerId, null);
                return;
            }

            // The bill that SetupBill set up is answered with the biller it now has.
            if (BillPayHelper.Instance.Reminder != null)
            {
                // When the account has several billers, only the first is set on the reminder.
                BillPayHelper.Instance.Reminder.BillerQid = storedBillers[0].BillerQid;
            }

            TrackEvent("BillerSetupPage/BillerAdded");
            // A nonzero reminder leads to the link page with all stored billers; 0 leads to the
            // summary page.
            if (reminderQid != 0)
            {
                MainModalWindow.Content = new LinkToBillerPage(MainModalWindow, storedBillers, reminderQid, accountResponse);
            }
            else
            {
                MainModalWindow.Content = new BillerAccountSummaryPage(MainModalWindow, storedBillers);
            }
        }
    }
}
