// Stand-in for the bill-pay service ({base} = /billpay/v1 on this server): a catalogue of static
// billers that the test seeds, and per user of the bearer token (one default store when the
// identity stand-in does not know it) the biller accounts it is sent, with one biller for each
// account whose sign-in is complete. Account statuses are computed from the credentials and
// answers sent; a biller has a bill once the test sets one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace LocalServices
{
    public class BillPayService : ILocalService
    {
        public const string BasePath = "/billpay/v1";
        private static readonly string[] CredentialNames = { "userName", "password", "customField1", "customField2" };

        /// <summary>A biller of the catalogue: the credential fields it asks for (name to label) and its security questions.</summary>
        public class StaticBiller
        {
            public string StaticBillerId;
            public string OptionalLinkedStaticBillerId;
            public string DisplayName;
            public string Model = "REGULAR_BILL";
            public Dictionary<string, string> CredentialFields = new Dictionary<string, string> { { "userName", "User ID" }, { "password", "Password" } };
            public List<string> SecurityQuestions = new List<string>();
        }

        public class Account
        {
            public string AccountId;
            public StaticBiller StaticBiller;
            public Dictionary<string, string> Credentials = new Dictionary<string, string>();
            public Dictionary<string, string> Answers = new Dictionary<string, string>();
            public string ResultStatus;
            public string RunningStatus = "COMPLETED";
            public string AccountStatus = "ACTIVE";
            public string LastUpdateTime;
        }

        public class Bill
        {
            public decimal AmountDue;
            public decimal MinimumPaymentDue;
            public bool AutoPay;
            public string CurrencySymbol = "$";
            public string DueDate;
            public string PaidStatus = "NOT_PAID";
        }

        public class Biller
        {
            public string BillerId;
            public Account Account;
            public string LastDigits;
            public Bill Bill;
        }

        private class Store
        {
            public readonly List<Account> Accounts = new List<Account>();
            public readonly List<Biller> Billers = new List<Biller>();
        }

        private readonly object sync = new object();
        private readonly List<StaticBiller> catalogue = new List<StaticBiller>();
        private readonly Dictionary<string, Store> stores = new Dictionary<string, Store>();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private LocalServer server;
        private int lastId;

        public void Map(LocalServer server)
        {
            this.server = server;
            server.Map("GET", null, BasePath + "/static/billers", StaticBillers);
            server.Map("GET", null, BasePath + "/billers", request => Locked(() => Billers(request, null)));
            server.Map("GET", null, BasePath + "/billers/([^/]+)", request => Locked(() => Billers(request, request.Match.Groups[1].Value)));
            server.Map("GET", null, BasePath + "/billerAccounts", request => Locked(() => AccountList(request)));
            server.Map("GET", null, BasePath + "/billerAccounts/([^/]+)", request => Locked(() => AccountReply(request, 200, FindAccount(request, request.Match.Groups[1].Value))));
            server.Map("POST", null, BasePath + "/billerAccounts", request => Locked(() => SaveAccount(request, true)));
            server.Map("PUT", null, BasePath + "/billerAccounts", request => Locked(() => SaveAccount(request, false)));
            server.Map("DELETE", null, BasePath + "/billerAccounts/([^/]+)", request => Locked(() => DeleteAccount(request)));
        }

        public void AddStaticBiller(StaticBiller staticBiller)
        {
            lock (sync)
            {
                catalogue.Add(staticBiller);
            }
        }

        /// <summary>The billers of an account, in any user's store.</summary>
        public List<Biller> BillersOf(string accountId)
        {
            lock (sync)
            {
                return stores.Values.SelectMany(store => store.Billers).Where(biller => biller.Account.AccountId == accountId).ToList();
            }
        }

        public void SetBill(string accountId, Bill bill)
        {
            lock (sync)
            {
                foreach (Biller biller in stores.Values.SelectMany(store => store.Billers).Where(b => b.Account.AccountId == accountId))
                {
                    biller.Bill = bill;
                }
            }
        }

        private LocalResponse Locked(Func<LocalResponse> answer)
        {
            lock (sync)
            {
                return answer();
            }
        }

        private Store StoreOf(LocalRequest request)
        {
            IdentityService.Token token = server.Service<IdentityService>().FindAccessToken(request);
            string user = token != null && token.User != null ? token.User.Id : string.Empty;
            Store store;
            if (!stores.TryGetValue(user, out store))
            {
                store = stores[user] = new Store();
            }
            return store;
        }

        private LocalResponse StaticBillers(LocalRequest request)
        {
            string pattern = request.Query["searchPattern"];
            List<StaticBiller> found;
            lock (sync)
            {
                found = catalogue.Where(entry => pattern == null || entry.DisplayName.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
            var root = new XElement("StaticBillers", found.Select(entry => new XElement("StaticBiller",
                new XElement("staticBillerID", entry.StaticBillerId),
                new XElement("optionalLinkedStaticBillerID", entry.OptionalLinkedStaticBillerId ?? entry.StaticBillerId),
                new XElement("displayName", entry.DisplayName),
                new XElement("model", entry.Model),
                entry.CredentialFields.Count == 0 ? null : new XElement("credentialFields", entry.CredentialFields.Select(field => new XElement(field.Key, field.Value))),
                new XElement("createdTime", "2024-01-12T04:30:00"),
                new XElement("updateTime", "2024-01-12T04:30:00"))));
            return Xml(200, root);
        }

        private LocalResponse Billers(LocalRequest request, string billerId)
        {
            Store store = StoreOf(request);
            if (billerId == null)
            {
                return Xml(200, new XElement("billers", store.Billers.Select(BillerXml)));
            }
            Biller biller = store.Billers.FirstOrDefault(b => b.BillerId == billerId);
            return biller == null ? Error(404, "NOT_FOUND", "No biller " + billerId) : Xml(200, BillerXml(biller));
        }

        private static XElement BillerXml(Biller biller)
        {
            Bill bill = biller.Bill;
            return new XElement("biller",
                new XElement("billerID", biller.BillerId),
                new XElement("externalID1", biller.Account.AccountId),
                bill == null ? null : new XElement("billPresentment",
                    new XElement("amountDue", bill.AmountDue.ToString(CultureInfo.InvariantCulture)),
                    new XElement("minimumPaymentDue", bill.MinimumPaymentDue.ToString(CultureInfo.InvariantCulture)),
                    new XElement("autoPay", bill.AutoPay ? "true" : "false"),
                    new XElement("currencySymbol", bill.CurrencySymbol),
                    new XElement("dueDate", bill.DueDate),
                    new XElement("paidStatus", bill.PaidStatus)),
                new XElement("billerConfiguration",
                    new XElement("achEnabled", "true"),
                    new XElement("creditCardEnabled", "false"),
                    new XElement("lastDigits", biller.LastDigits)),
                new XElement("staticBiller",
                    new XElement("displayName", biller.Account.StaticBiller.DisplayName),
                    new XElement("model", biller.Account.StaticBiller.Model),
                    new XElement("staticBillerID", biller.Account.StaticBiller.StaticBillerId)));
        }

        private LocalResponse AccountList(LocalRequest request)
        {
            var accounts = StoreOf(request).Accounts.Select(account => new Dictionary<string, object>
            {
                { "accountID", account.AccountId },
                { "staticID", account.StaticBiller.StaticBillerId },
                { "displayName", account.StaticBiller.DisplayName },
                { "resultStatus", account.ResultStatus },
                { "runningStatus", account.RunningStatus },
                { "accountStatus", account.AccountStatus },
                { "lastUpdateTime", account.LastUpdateTime },
                { "credentialFields", new Dictionary<string, object> { { "userName", Credential(account, "userName") } } }
            }).ToList();
            return new LocalResponse(200, json.Serialize(new Dictionary<string, object> { { "billAccount", accounts } }));
        }

        private Account FindAccount(LocalRequest request, string accountId)
        {
            return StoreOf(request).Accounts.FirstOrDefault(account => account.AccountId == accountId);
        }

        private LocalResponse AccountReply(LocalRequest request, int status, Account account)
        {
            if (account == null)
            {
                return Error(404, "NOT_FOUND", "No such biller account");
            }
            string[] given = { "userName", "customField1", "customField2" };
            var fields = given.Where(name => !string.IsNullOrEmpty(Credential(account, name))).Select(name => new XElement(name, account.Credentials[name])).ToList();
            var root = new XElement("billerAccount",
                new XElement("accountID", account.AccountId),
                new XElement("accountStatus", account.AccountStatus),
                new XElement("displayName", account.StaticBiller.DisplayName),
                new XElement("staticBillerID", account.StaticBiller.StaticBillerId),
                new XElement("resultStatus", account.ResultStatus),
                new XElement("runningStatus", account.RunningStatus),
                new XElement("lastUpdateTime", account.LastUpdateTime),
                fields.Count == 0 ? null : new XElement("credentialFields", fields),
                UnansweredQuestions(account).Select(question => new XElement("securityQuestions", new XElement("question", question))));
            return Xml(status, root);
        }

        /// <summary>
        /// POST adds an account (or updates the one of the same biller and user name); PUT updates
        /// the account its id names. Either way the status is computed again from what is stored.
        /// </summary>
        private LocalResponse SaveAccount(LocalRequest request, bool isPost)
        {
            var body = json.DeserializeObject(request.Body) as Dictionary<string, object>;
            if (body == null)
            {
                return Error(400, "BAD_REQUEST", "No biller account in the request");
            }
            var sent = (body.ContainsKey("accountCredentialFields") ? body["accountCredentialFields"] as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
            Store store = StoreOf(request);
            string accountId = body.ContainsKey("accountID") ? body["accountID"] as string : null;
            Account account;
            int status = 200;
            if (isPost)
            {
                string staticBillerId = body.ContainsKey("staticBillerID") ? body["staticBillerID"] as string : null;
                StaticBiller entry = catalogue.FirstOrDefault(item => item.StaticBillerId == staticBillerId);
                if (entry == null)
                {
                    return Error(400, "BAD_REQUEST", "Unknown static biller " + staticBillerId);
                }
                string userName = sent.ContainsKey("userName") ? sent["userName"] as string : null;
                account = store.Accounts.FirstOrDefault(item => item.StaticBiller == entry && Credential(item, "userName") == userName);
                if (account == null)
                {
                    account = new Account { AccountId = "ACC-" + ++lastId, StaticBiller = entry };
                    store.Accounts.Add(account);
                    status = 201;
                }
            }
            else if (string.IsNullOrEmpty(accountId))
            {
                return Error(400, "BAD_REQUEST", "No accountID");
            }
            else
            {
                account = FindAccount(request, accountId);
                if (account == null)
                {
                    return Error(404, "NOT_FOUND", "No biller account " + accountId);
                }
            }

            foreach (string name in CredentialNames.Where(name => sent.ContainsKey(name) && sent[name] != null))
            {
                account.Credentials[name] = (string)sent[name];
            }
            foreach (Dictionary<string, object> answer in (body.ContainsKey("securityAnswers") ? body["securityAnswers"] as object[] : null) ?? new object[0])
            {
                string answerText = answer.ContainsKey("answer") ? answer["answer"] as string : null;
                if (!string.IsNullOrEmpty(answerText))
                {
                    account.Answers[(string)answer["question"]] = answerText;
                }
            }

            account.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            if (account.StaticBiller.CredentialFields.Keys.Any(name => string.IsNullOrEmpty(Credential(account, name))))
            {
                account.ResultStatus = "BAD_CREDENTIALS";
            }
            else if (UnansweredQuestions(account).Any())
            {
                account.ResultStatus = "ADDITIONAL_DATA_REQUIRED";
            }
            else
            {
                account.ResultStatus = "STATUS_OK";
                if (!store.Billers.Any(biller => biller.Account == account))
                {
                    string id = account.AccountId;
                    store.Billers.Add(new Biller { BillerId = "BLR-" + ++lastId, Account = account, LastDigits = id.Substring(Math.Max(0, id.Length - 4)) });
                }
            }
            return AccountReply(request, status, account);
        }

        private LocalResponse DeleteAccount(LocalRequest request)
        {
            Store store = StoreOf(request);
            Account account = FindAccount(request, request.Match.Groups[1].Value);
            if (account == null)
            {
                return Error(404, "NOT_FOUND", "No such biller account");
            }
            store.Accounts.Remove(account);
            store.Billers.RemoveAll(biller => biller.Account == account);
            return new LocalResponse(200, string.Empty, "application/xml");
        }

        private static string Credential(Account account, string name)
        {
            string value;
            return account.Credentials.TryGetValue(name, out value) ? value : null;
        }

        private static IEnumerable<string> UnansweredQuestions(Account account)
        {
            return account.StaticBiller.SecurityQuestions.Where(question => !account.Answers.ContainsKey(question));
        }

        private static LocalResponse Xml(int status, XElement root)
        {
            return new LocalResponse(status, root.ToString(SaveOptions.DisableFormatting), "application/xml");
        }

        private static LocalResponse Error(int status, string code, string message)
        {
            return Xml(status, new XElement("error", new XElement("code", code), new XElement("type", "ERROR"), new XElement("message", message)));
        }
    }
}
