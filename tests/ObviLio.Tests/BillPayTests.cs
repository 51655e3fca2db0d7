/*
 * Tests the bill-pay client and helper against a local HTTP server. A shared fixture writes an INI
 * folder that points the identity and bill-pay endpoints at that server, builds an EngineAuth
 * profile, signs the user in through AuthenticationServices and seeds four static billers. Each
 * test instance registers its own CQWAppManager and the fixture's services in IoC, then hooks that
 * engine's BillPayDataChanged to BillPayHelper.Instance. Engine calls feed the helper's billers,
 * reminders and accounts, while REST client calls go to the server's BillPayService, which the
 * tests also read and change directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Quicken.Interface.Net;
using Intuit.Dalvevik.Services.Authentication;
using Intuit.VALRENO.BillPay.Helper;
using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.RestClient;
using Intuit.VALRENO.BillPay.RestClient.RequestObjects;
using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
using LocalServices;
using Newtonsoft.Json;
using QuickenInteropNS;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// One signed-in user and one bill-pay stand-in for the whole class: the client's endpoints
    /// are read once per process from the engine's INI value, so the port cannot change.
    /// </summary>
    public class BillPayFixture : IDisposable
    {
        /// <summary>
        /// The server hosts both IdentityService and BillPayService, and it is disposed only after
        /// the services are deactivated.
        /// </summary>
        public readonly LocalServer Server = new LocalServer();
        /// <summary>
        /// A GUID in the folder name gives each fixture its own INI files, and Dispose deletes the
        /// folder recursively.
        /// </summary>
        public readonly string IniFolder = Path.Combine(Path.GetTempPath(), "billpay" + Guid.NewGuid().ToString("N"));
        public readonly EngineAuth Engine;
        public readonly AuthenticationServices Services;

        public BillPayFixture()
        {
            // Under Mono Utility.Utility cannot load (a WPF window field). The first method compiled
            // that names it fails with it; once its load has failed, methods naming it only on
            // their error paths compile and run. So the load is tried, and failed, here first.
            try
            {
                // The type is looked up by its name through the bill-pay assembly, so this
                // constructor's own code never names it. Only TypeLoadException is caught.
                RuntimeHelpers.RunClassConstructor(typeof(BillPayHelper).Assembly.GetType("Intuit.VALRENO.BillPay.Utility.Utility").TypeHandle);
            }
            catch (TypeLoadException)
            {
            }
            Directory.CreateDirectory(IniFolder);
            // The auth base URL ends in a slash and the identity URL does not. The bill-pay host
            // is the server URL plus BillPayService.BasePath, so every client request lands on
            // this server. The file must exist before sign-in, because EngineAuth.GetINIValue
            // reads it from IniFolder.
            File.WriteAllText(Path.Combine(IniFolder, "BullseyeURLs.ini"), "[IAM]\nAuthServerBaseURL=" + Server.BaseUrl + "/\nAppToken=app" + Guid.NewGuid().ToString("N")
                + "\nIUS_ServerBaseURL=" + Server.BaseUrl + "\n[BillPay]\nBillPayHostUrl=" + Server.BaseUrl + BillPayService.BasePath + "\n");
            // The user's Id becomes the profile's UserId, and the password must match the one used
            // for sign-in below.
            IdentityService.User user = Server.Service<IdentityService>().AddUser("payer", "Secret#1");
            Engine = new EngineAuth { IniFolder = IniFolder, AuthUserName = "payer", UserSignedUp = true, UserId = user.Id };
            // IAuth, the error log and the web response are registered before the services are
            // built and sign in, so that sign-in can reach the profile and INI values.
            BillPayTests.Register(this);
            // This manager serves only the fixture's setup, because each test instance registers
            // its own.
            IoC.Register<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager", new CQWAppManager());
            Services = new AuthenticationServices();
            IoC.Register<IAuthenticationServices>(IAuthenticationServices_Field.name, Services);
            // The OAuth version is set before SignInUser, which runs with it.
            Services.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            Services.SignInUser("payer", Services.ConvertStringToSecureString("Secret#1"));
            BillPayService service = Server.Service<BillPayService>();
            // Billers 1002, 1003 and 1004 carry an ampersand, an accented name and a security
            // question. The search and account-status tests depend on these.
            service.AddStaticBiller(new BillPayService.StaticBiller { StaticBillerId = "1001", DisplayName = "City Power" });
            service.AddStaticBiller(new BillPayService.StaticBiller { StaticBillerId = "1002", DisplayName = "A&B Water", Model = "LOAN" });
            service.AddStaticBiller(new BillPayService.StaticBiller { StaticBillerId = "1003", DisplayName = "Électricité du Nord" });
            service.AddStaticBiller(new BillPayService.StaticBiller { StaticBillerId = "1004", DisplayName = "Safe Bank", SecurityQuestions = { "First pet?" } });
        }

        public void Dispose()
        {
            // Deactivation runs first, while the server still answers.
            Services.DeactivateQuicken();
            Server.Dispose();
            Directory.Delete(IniFolder, true);
        }
    }

    /// <summary>
    /// Bill pay (Intuit.VALRENO.BillPay) as far as it runs under Mono. Checked by reading instead:
    /// every view and view model of the dialogs and the Bills tab (WPF types in their fields or
    /// bases), the background sync (BillPayDataProcessor holds a Window), and the client's error
    /// paths (a failure reply or HTTP error reaches Utility.Utility, which holds a WPF window and
    /// so does not load here).
    /// </summary>
    public class BillPayTests : IClassFixture<BillPayFixture>, IDisposable
    {
        private readonly BillPayFixture fixture;
        /// <summary>
        /// The culture is captured when the test instance is created, so Dispose can undo a test's
        /// culture switch.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// Each test gets a new manager, so engine data stored by one test does not sit in the next
        /// test's engine.
        /// </summary>
        private readonly CQWAppManager engine = new CQWAppManager();

        public BillPayTests(BillPayFixture fixture)
        {
            this.fixture = fixture;
            Register(fixture);
            IoC.Register<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager", engine);
            IoC.Register<IAuthenticationServices>(IAuthenticationServices_Field.name, fixture.Services);
            // Store calls on the engine raise BillPayDataChanged, which hands the data to the
            // shared helper for parsing.
            engine.BillPayDataChanged += BillPayHelper.Instance.ParseBillPayData;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// This is static so the fixture can call it before sign-in. Each test calls it again so
        /// these registrations point at the fixture's objects.
        /// </summary>
        internal static void Register(BillPayFixture fixture)
        {
            IoC.Register<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth", fixture.Engine);
            IoC.Register<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport", new NullErrorReport());
            IoC.Register<IWebResponse>(typeof(IWebResponse).ToString(), new WebResponse());
        }

        /// <summary>
        /// This gives the tests the server's own BillPayService, to set bills and inspect billers
        /// without going through the client.
        /// </summary>
        private BillPayService Service
        {
            get { return fixture.Server.Service<BillPayService>(); }
        }

        /// <summary>
        /// A null accountId asks for a new account (POST). An existing id, with null credentials,
        /// carries only security answers (PUT).
        /// </summary>
        private static BillerAccountRequest Request(string staticBillerId, string userName, string password, string accountId = null)
        {
            return new BillerAccountRequest
            {
                StaticBillerId = staticBillerId,
                OptionalLinkedStaticBillerId = staticBillerId,
                AccountId = accountId,
                AccountCredentialFields = new AccountCredentialFields { UserName = userName, Password = password }
            };
        }

        [Fact]
        public void TheEnginesBillPayDataBecomesBillersRemindersAndAccounts()
        {
            // Account Qid 7 is what the reminder below links to, and the helper later finds it as
            // Accounts[7].
            engine.BillPayAccounts.Add(new Dictionary<string, object> { { "Qid", 7 }, { "AccountName", "Checking" } });
            // The returned Qid is the key of this biller in BillPayHelper.Instance.Billers.
            uint billerQid = engine.StoreBillersInformation(JsonConvert.SerializeObject(new BillerDetails
            {
                BillerId = "BLR-9", DisplayName = "City Power", LastDigits = "1234", Model = "CREDIT_CARD",
                BillPresentment = new BillPresentment { AmountDue = 120.5, MinimumPaymentDue = 25, DueDate = "2024-02-01", PaidStatus = BillerStatus.Overdue }
            }));
            var refreshes = 0;
            // The handler is attached only around the reminder store, so exactly one refresh is
            // expected from that call.
            EventHandler counted = (sender, e) => refreshes++;
            BillPayHelper.Instance.BillPayDataRefresh += counted;
            engine.StoreReminderInformation(JsonConvert.SerializeObject(new Reminders { PayeeName = "Power bill", Amount = 99, AccountQid = 7, BillerQid = billerQid }));
            BillPayHelper.Instance.BillPayDataRefresh -= counted;

            BillerDetails biller = BillPayHelper.Instance.Billers[billerQid];
            Reminders reminder = BillPayHelper.Instance.Reminders.Single();
            Assert.Equal(1, refreshes);
            // Storing the reminder links both ways: the reminder keeps the biller's Qid and the
            // biller keeps the reminder's BillQid.
            Assert.Equal(reminder.BillQid, biller.ReminderQid);
            Assert.Equal(billerQid, reminder.BillerQid);
            Assert.Equal(BillerStatus.Overdue, biller.BillPresentment.PaidStatus);
            Assert.Equal("Linked to \"Power bill\"", biller.LinkStatusString);
            Assert.Equal("Checking", BillPayHelper.Instance.Accounts[7].AccountName);
            // The display name and last digits combine as "City Power (....1234)".
            Assert.Equal("City Power (....1234)", biller.BillerNameWithLastDigits);

            // This is keyed by the reminder's BillQid, yet the change shows on the biller linked
            // to it.
            engine.ReverseAdditionalAmountUsage(reminder.BillQid);
            Assert.True(BillPayHelper.Instance.Billers[billerQid].UseAdditionalAmount);
            engine.UnlinkBillerFromReminder(reminder.BillQid);
            Assert.Equal(0u, BillPayHelper.Instance.Billers[billerQid].ReminderQid);
            Assert.Equal("Not linked to any reminder", BillPayHelper.Instance.Billers[billerQid].ReminderName);
        }

        [Fact]
        public void AnErrorCodeFindsItsTextsAndNoCodeFindsNone()
        {
            // Null and empty codes both give no handler; a known code such as TIMEOUT gives its
            // title.
            Assert.Null(ErrorHandlingHelper.GetErrorHandler(null));
            Assert.Null(ErrorHandlingHelper.GetErrorHandler(""));
            Assert.Equal("Update timed out", ErrorHandlingHelper.GetErrorHandler("TIMEOUT").ErrorTitle);
        }

        [Fact]
        public void AnAccountAddedThroughTheServiceGivesItsBillerAndBill()
        {
            var client = new BillPayRestClientService();
            // The client asks for headers for itself: nothing is handed to the engine.
            Assert.Empty(fixture.Engine.SentAuthHeaders);
            string error;
            // This fills the helper's StaticBillerItemList from the server, including each
            // biller's credential field labels.
            Assert.True(client.PopulateStaticBillersList(out error));
            Assert.Contains(BillPayHelper.Instance.StaticBillerItemList, item => item.DisplayName == "City Power" && item.CredentialFields.Password == "Password");

            BillerAccountResponse created = client.PostBillerAccount(Request("1001", "jdoe", "secret"), out error);
            Assert.Equal("STATUS_OK", created.BillerAccount.ResultStatus);
            string accountId = created.BillerAccount.AccountId;
            // The bill is set on the server in decimals, and the client reads it back as the
            // double 120.5.
            Service.SetBill(accountId, new BillPayService.Bill { AmountDue = 120.50m, MinimumPaymentDue = 25m, DueDate = "2024-02-01" });

            // ExternalId1 of a biller carries the account id it was created from.
            BillerDetails biller = client.GetBillers(out error).Single(b => b.ExternalId1 == accountId);
            Assert.Equal(120.5, biller.BillPresentment.AmountDue);
            Assert.Equal(BillerStatus.DueSoon, biller.BillPresentment.PaidStatus);
            Assert.Equal("1001", biller.StaticBillerId);
            Assert.Equal(biller.BillerId, client.GetBillerById(biller.BillerId, out error).Single().BillerId);
            Assert.Contains(accountId, client.GetBillerAccount(out error).BillerAccounts.BillerAccount.Select(account => account.AccountId));
            Assert.Equal("jdoe", client.GetBillerAccount(out error, accountId).BillerAccount.CredentialFields.UserName);

            Assert.True(client.DeleteBillerAccount(accountId, ref error));
            Assert.DoesNotContain(accountId, client.GetBillerAccount(out error).BillerAccounts.BillerAccount.Select(account => account.AccountId));
        }

        [Fact]
        public void TheAccountStatusFollowsTheCredentialsAndAnswersSent()
        {
            var client = new BillPayRestClientService();
            string error;
            // An empty password is refused with BAD_CREDENTIALS, before any security question is
            // asked.
            Assert.Equal("BAD_CREDENTIALS", client.PostBillerAccount(Request("1001", "kim", ""), out error).BillerAccount.ResultStatus);

            BillerAccountResponse asked = client.PostBillerAccount(Request("1004", "kim", "secret"), out error);
            Assert.Equal("ADDITIONAL_DATA_REQUIRED", asked.BillerAccount.ResultStatus);
            Assert.Equal("First pet?", asked.ListSecurityAnswers.Single().Question);
            // Until the question is answered, the account has no biller on the server.
            Assert.Empty(Service.BillersOf(asked.BillerAccount.AccountId));

            BillerAccountRequest answers = Request("1004", null, null, asked.BillerAccount.AccountId);
            answers.ListSecurityAnswers = new List<SecurityAnswers> { new SecurityAnswers { Question = "First pet?", Answer = "Rex" } };
            // The PUT carries the account id and the answers; once accepted, the server creates
            // exactly one biller.
            BillerAccountResponse answered = client.PutBillerAccount(answers, out error);
            Assert.Equal("STATUS_OK", answered.BillerAccount.ResultStatus);
            Assert.Single(Service.BillersOf(asked.BillerAccount.AccountId));
        }

        [Fact]
        public void SearchTextIsSentWholeAndNamesAndAmountsReadAsSent()
        {
            var client = new BillPayRestClientService();
            string error;
            // The ampersand must reach the server inside the search text rather than splitting the
            // query, so only "A&B Water" matches.
            Assert.True(client.SearchForStaticBiller("a&b", out error));
            Assert.Equal("A&B Water", BillPayHelper.Instance.StaticBillerItemList.Single().DisplayName);
            // The lowercase accented query must come back matching the capitalised accented name,
            // as one result.
            Assert.True(client.SearchForStaticBiller("électricité", out error));
            Assert.Equal("Électricité du Nord", BillPayHelper.Instance.StaticBillerItemList.Single().DisplayName);

            string accountId = client.PostBillerAccount(Request("1003", "lou", "secret"), out error).BillerAccount.AccountId;
            Service.SetBill(accountId, new BillPayService.Bill { AmountDue = 80.25m, DueDate = "2024-03-01", PaidStatus = "FULL" });
            // German culture uses a comma as the decimal separator, so this checks that "80.25" is
            // still read as 80.25. Dispose restores the culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            BillerDetails biller = client.GetBillers(out error).Single(b => b.ExternalId1 == accountId);
            Assert.Equal("Électricité du Nord", biller.DisplayName);
            Assert.Equal(80.25, biller.BillPresentment.AmountDue);
            // The server's "FULL" paid status is read as BillerStatus.Paid.
            Assert.Equal(BillerStatus.Paid, biller.BillPresentment.PaidStatus);
        }

        [Fact]
        public void ABillerWhoseAmountCannotBeReadIsDroppedAndTheNextOneStillRead()
        {
            // The first biller has an empty amountDue and is dropped. The second has no dueDate
            // but is still read.
            List<BillerDetails> billers = BillPayXmlParserHelper.ParseBillerXmlResponse("<billers>"
                + "<biller><billPresentment><amountDue></amountDue><dueDate>2024-02-01</dueDate></billPresentment><billerID>B1</billerID></biller>"
                + "<biller><billPresentment><amountDue>12.5</amountDue></billPresentment><billerID>B2</billerID></biller></billers>");
            Assert.Equal("B2", billers.Single().BillerId);
        }
    }
}
