// Stand-in for the engine's bill-pay store: it keeps the billers, reminders ("Bills") and funding
// accounts as the JSON objects the bill-pay part stores, gives each a qid, links billers and
// reminders both ways, and hands the whole store out again after every change in the form the
// bill-pay part reads (BillPayHelper.ParseBillPayData).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;

namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        private readonly JavaScriptSerializer billPaySerializer = new JavaScriptSerializer();
        private readonly List<Dictionary<string, object>> billPayAccounts = new List<Dictionary<string, object>>();
        private readonly List<Dictionary<string, object>> billPayBillers = new List<Dictionary<string, object>>();
        private readonly List<Dictionary<string, object>> billPayReminders = new List<Dictionary<string, object>>();
        private uint lastBillPayQid;

        /// <summary>Raised with the bill-pay data after each change; the host hands it to the bill-pay part.</summary>
        public event Action<string> BillPayDataChanged;

        /// <summary>Funding accounts ("Qid", "AccountName", ...), as the engine's account list holds them.</summary>
        public List<Dictionary<string, object>> BillPayAccounts
        {
            get { return billPayAccounts; }
        }

        public List<Dictionary<string, object>> BillPayBillers
        {
            get { return billPayBillers; }
        }

        public List<Dictionary<string, object>> BillPayReminders
        {
            get { return billPayReminders; }
        }

        public bool BillPresentmentActive { get; set; }

        public string PresentmentRefreshTime { get; set; }

        public string GetBillPayData()
        {
            var data = new Dictionary<string, object>
            {
                { "Accounts", billPayAccounts },
                { "Billers", billPayBillers },
                { "Bills", billPayReminders },
                { "BillPresentmentActive", BillPresentmentActive },
                { "lastRefreshDateTime", PresentmentRefreshTime }
            };
            return billPaySerializer.Serialize(new Dictionary<string, object> { { "BillPayData", data } });
        }

        public uint StoreBillersInformation(string billerInfo)
        {
            Dictionary<string, object> biller = StoreBillPayItem(billPayBillers, billerInfo, "billerQid");
            Dictionary<string, object> reminder = FindBillPayItem(billPayReminders, "qid", BillPayQid(biller, "reminderQid"));
            if (reminder != null)
            {
                reminder["billerQid"] = biller["billerQid"];
                reminder["isImplicitBillerLinking"] = biller.ContainsKey("isImplicitReminderLinking") && true.Equals(biller["isImplicitReminderLinking"]);
            }
            SendBillPayData();
            return BillPayQid(biller, "billerQid");
        }

        public void StoreReminderInformation(string reminderInfo)
        {
            Dictionary<string, object> reminder = StoreBillPayItem(billPayReminders, reminderInfo, "qid");
            Dictionary<string, object> biller = FindBillPayItem(billPayBillers, "billerQid", BillPayQid(reminder, "billerQid"));
            if (biller != null)
            {
                biller["reminderQid"] = reminder["qid"];
                biller["isImplicitReminderLinking"] = reminder.ContainsKey("isImplicitBillerLinking") && true.Equals(reminder["isImplicitBillerLinking"]);
            }
            SendBillPayData();
        }

        public void ActivateBillPresentment()
        {
            BillPresentmentActive = true;
            SendBillPayData();
        }

        public void RedrawBillTabAfterBPActivation()
        {
            SendBillPayData();
        }

        public void RefreshBillers()
        {
            SendBillPayData();
        }

        public void SetPresentmentRefreshTime()
        {
            PresentmentRefreshTime = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            SendBillPayData();
        }

        public void ShowReminderHistory(uint reminderQid)
        {
            EngineCalls.Add("ShowReminderHistory " + reminderQid);
        }

        public void SkipTransaction(uint reminderQid)
        {
            EngineCalls.Add("SkipTransaction " + reminderQid);
        }

        public void EnterTransaction(uint reminderQid)
        {
            EngineCalls.Add("EnterTransaction " + reminderQid);
        }

        public void UnlinkBillerFromReminder(uint reminderQid)
        {
            Dictionary<string, object> reminder = FindBillPayItem(billPayReminders, "qid", reminderQid);
            if (reminder != null)
            {
                Dictionary<string, object> biller = FindBillPayItem(billPayBillers, "billerQid", BillPayQid(reminder, "billerQid"));
                reminder["billerQid"] = 0;
                if (biller != null)
                {
                    biller["reminderQid"] = 0;
                }
            }
            SendBillPayData();
        }

        /// <summary>The biller of the reminder switches between the amount due and the minimum payment.</summary>
        public void ReverseAdditionalAmountUsage(uint reminderQid)
        {
            Dictionary<string, object> reminder = FindBillPayItem(billPayReminders, "qid", reminderQid);
            Dictionary<string, object> biller = reminder == null ? null : FindBillPayItem(billPayBillers, "billerQid", BillPayQid(reminder, "billerQid"));
            if (biller != null)
            {
                biller["useAdditionalAmount"] = !(biller.ContainsKey("useAdditionalAmount") && true.Equals(biller["useAdditionalAmount"]));
            }
            SendBillPayData();
        }

        public void DeleteBiller(string billerId)
        {
            foreach (Dictionary<string, object> biller in billPayBillers.Where(b => b.ContainsKey("billerID") && billerId == b["billerID"] as string).ToList())
            {
                billPayBillers.Remove(biller);
                foreach (Dictionary<string, object> reminder in billPayReminders.Where(r => BillPayQid(r, "billerQid") == BillPayQid(biller, "billerQid")))
                {
                    reminder["billerQid"] = 0;
                }
            }
            SendBillPayData();
        }

        /// <summary>
        /// Adds the item under a new qid when its qid is 0 or unknown, else updates the stored one.
        /// </summary>
        private Dictionary<string, object> StoreBillPayItem(List<Dictionary<string, object>> items, string json, string qidName)
        {
            var item = (Dictionary<string, object>)billPaySerializer.DeserializeObject(json);
            Dictionary<string, object> stored = FindBillPayItem(items, qidName, BillPayQid(item, qidName));
            if (stored == null)
            {
                item[qidName] = ++lastBillPayQid;
                items.Add(item);
                return item;
            }
            foreach (KeyValuePair<string, object> field in item)
            {
                stored[field.Key] = field.Value;
            }
            return stored;
        }

        private static Dictionary<string, object> FindBillPayItem(List<Dictionary<string, object>> items, string qidName, uint qid)
        {
            return qid == 0 ? null : items.FirstOrDefault(item => BillPayQid(item, qidName) == qid);
        }

        private static uint BillPayQid(Dictionary<string, object> item, string qidName)
        {
            object value;
            return item.TryGetValue(qidName, out value) && value != null ? Convert.ToUInt32(value, CultureInfo.InvariantCulture) : 0;
        }

        private void SendBillPayData()
        {
            Action<string> handler = BillPayDataChanged;
            if (handler != null)
            {
                handler(GetBillPayData());
            }
        }
    }
}
