// Stand-in for the engine's menu interface (qw.dll): the menu and edition state and the lists of
// views, accounts and commands, read from the data file QMenu.txt beside this assembly, which also
// holds the investment accounts the engine hands the tax optimizer (EnginePlugIns.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace InsideQuicken
{
    /// <summary>
    /// Every instance answers from the same engine state. The file holds "name=value" lines, then
    /// "[List]" sections of "id;text;shortcut;options" lines (shortcut as "Control+Shift+K",
    /// options "disabled", "checked"); a line starting with "-" is a sub-entry of the entry above.
    /// </summary>
    public class QMenu
    {
        private static Dictionary<string, string> values;
        private static Dictionary<string, List<MenuItem>> lists;
        private static Dictionary<string, List<string[]>> rows;
        private static EventHandler menuChange;

        /// <summary>
        /// Raised when the engine's UI is up and whenever its state is read anew.
        /// </summary>
        public event EventHandler MenuChange
        {
            add { menuChange += value; }
            remove { menuChange -= value; }
        }

        private static string DataFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(QMenu).Assembly.Location), "QMenu.txt"); }
        }

        /// <summary>
        /// Reads the engine state again and tells every listener.
        /// </summary>
        internal static void Reload()
        {
            Load();
            var handler = menuChange;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        private static void Load()
        {
            var newValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var newLists = new Dictionary<string, List<MenuItem>>(StringComparer.OrdinalIgnoreCase);
            var newRows = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
            List<MenuItem> list = null;
            List<string[]> listRows = null;
            foreach (var raw in File.Exists(DataFile) ? File.ReadAllLines(DataFile) : new string[0])
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("["))
                {
                    list = newLists[line.Trim('[', ']')] = new List<MenuItem>();
                    listRows = newRows[line.Trim('[', ']')] = new List<string[]>();
                }
                else if (list == null)
                {
                    var equals = line.IndexOf('=');
                    newValues[line.Substring(0, Math.Max(equals, 0)).Trim()] = line.Substring(equals + 1).Trim();
                }
                else if (line.StartsWith("-") && list.Count > 0)
                {
                    ((List<MenuItem>)list.Last().Children).Add(ParseItem(line.Substring(1)));
                }
                else
                {
                    list.Add(ParseItem(line));
                    listRows.Add(Fields(line));
                }
            }
            lists = newLists;
            rows = newRows;
            values = newValues;
        }

        private static MenuItem ParseItem(string line)
        {
            var fields = Fields(line);
            var item = new MenuItem { MenuId = Convert.ToInt32(fields[0]), Text = fields[1], Children = new List<MenuItem>(), Enabled = !fields[3].Contains("disabled"), Checked = fields[3].Contains("checked") };
            if (fields[2].Length > 0)
            {
                var keys = fields[2].Split('+');
                item.InputGestureKey = (Key)Enum.Parse(typeof(Key), keys.Last(), true);
                foreach (var modifier in keys.Take(keys.Length - 1))
                {
                    item.InputGestureModifier |= (ModifierKeys)Enum.Parse(typeof(ModifierKeys), modifier, true);
                }
            }
            return item;
        }

        /// <summary>
        /// The fields of a line, with empty ones added after the last.
        /// </summary>
        private static string[] Fields(string line)
        {
            return line.Split(';').Select(x => x.Trim()).Concat(new[] { "", "", "", "" }).ToArray();
        }

        private static void EnsureLoaded()
        {
            if (values == null)
            {
                Load();
            }
        }

        internal static string Value(string name)
        {
            EnsureLoaded();
            string value;
            return values.TryGetValue(name, out value) ? value : "";
        }

        internal static bool Flag(string name)
        {
            return string.Equals(Value(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<MenuItem> List(string name)
        {
            EnsureLoaded();
            List<MenuItem> list;
            return lists.TryGetValue(name, out list) ? list : new List<MenuItem>();
        }

        /// <summary>
        /// The fields of each entry of a section, for the sections whose entries are not menu
        /// entries.
        /// </summary>
        internal static IEnumerable<string[]> Rows(string name)
        {
            EnsureLoaded();
            List<string[]> section;
            return rows.TryGetValue(name, out section) ? section : new List<string[]>();
        }

        /// <summary>
        /// Menu texts are compared without their access-key marks and case.
        /// </summary>
        private static string Plain(string text)
        {
            return (text ?? "").Replace("_", "").Replace("&", "").Trim().ToUpperInvariant();
        }

        public bool MiniMode() { return Flag("MiniMode"); }
        public bool IsStandardMenu() { return Flag("IsStandardMenu"); }
        public bool Country_CA() { return Value("Country") == "CA"; }
        public bool Country_US() { return Value("Country") == "US"; }
        public bool Country_UK() { return Value("Country") == "UK"; }
        public bool DeluxeVersion() { return Value("Edition") == "Deluxe"; }
        public bool DeluxeGoldMasterVersion() { return Flag("DeluxeGoldMasterVersion"); }
        public bool BasicVersion() { return Value("Edition") == "Basic"; }
        public bool InvestingEnabled() { return Flag("InvestingEnabled"); }
        public bool EnableFind() { return Flag("EnableFind"); }
        public bool EnableFindNext() { return Flag("EnableFindNext"); }
        public bool IsKeyMapState1() { return Flag("IsKeyMapState1"); }
        public bool IsInvestingAcct() { return Flag("IsInvestingAcct"); }
        public bool IsConnected() { return Flag("IsConnected"); }
        public bool IsMultiCurrencyEnabled() { return Flag("IsMultiCurrencyEnabled"); }
        public bool IsOnlineAcctsExits() { return Flag("IsOnlineAcctsExits"); }
        public bool IsCheckingAcct() { return Flag("IsCheckingAcct"); }
        public bool AnyAccountExist() { return Flag("AnyAccountExist"); }
        public bool IsBillPay() { return Flag("IsBillPay"); }
        public bool IsElectronicPayEnabled() { return Flag("IsElectronicPayEnabled"); }
        public bool IsTrackingUsageEnabled() { return Flag("IsTrackingUsageEnabled"); }
        public bool IsRegisterPopup() { return Flag("IsRegisterPopup"); }
        public bool IsSidebarDock() { return Flag("IsSidebarDock"); }
        public bool IsMobileEnabled() { return Flag("IsMobileEnabled"); }

        public IEnumerable<MenuItem> GetViewsBills() { return List("ViewsBills"); }
        public IEnumerable<MenuItem> GetViewsBanking() { return List("ViewsBanking"); }
        public IEnumerable<MenuItem> GetViewsInvesting() { return List("ViewsInvesting"); }
        public IEnumerable<MenuItem> GetViewsPlanning() { return List("ViewsPlanning"); }
        public IEnumerable<MenuItem> GetViewsProperty() { return List("ViewsProperty"); }
        public IEnumerable<MenuItem> GetViewsBusiness() { return List("ViewsBusiness"); }
        public IEnumerable<MenuItem> GetViewsRPM() { return List("ViewsRPM"); }
        public IEnumerable<MenuItem> GetViewsMobile() { return List("ViewsMobile"); }
        public IEnumerable<MenuItem> GetViewsServices() { return List("ViewsServices"); }
        public IEnumerable<MenuItem> GetViewsAddon() { return List("ViewsAddon"); }
        public IEnumerable<MenuItem> GetTransferReminderItem() { return List("TransferReminderItem"); }
        public IEnumerable<MenuItem> GetInvoiceReminderItem() { return List("InvoiceReminderItem"); }
        public IEnumerable<MenuItem> GetBankAccounts() { return List("BankAccounts"); }
        public IEnumerable<MenuItem> GetInvestingAccounts() { return List("InvestingAccounts"); }
        public IEnumerable<MenuItem> GetHouseAccts() { return List("HouseAccts"); }
        public IEnumerable<MenuItem> GetBizAccounts() { return List("BizAccounts"); }
        public IEnumerable<MenuItem> GetRentalAccounts() { return List("RentalAccounts"); }
        public IEnumerable<MenuItem> GetReportName() { return List("ReportName"); }
        public IEnumerable<MenuItem> GetExtTxnMenus() { return List("ExtTxnMenus"); }
        public IEnumerable<MenuItem> GetToolbarGestureList() { return List("ToolbarGestures"); }

        /// <summary>
        /// The engine's named commands (PNF) whose text is the given menu text.
        /// </summary>
        public IEnumerable<MenuItem> MatchPNFName(string name)
        {
            return List("PNF").Where(x => Plain(x.Text) == Plain(name)).ToList();
        }

        /// <summary>
        /// The engine's environment commands.
        /// </summary>
        public IEnumerable<MenuItem> GetMatchPNFENV()
        {
            return List("PNFENV");
        }

        /// <summary>
        /// The environment commands whose text starts with the given menu text.
        /// </summary>
        public IEnumerable<MenuItem> GetMatchPNFENV(string name)
        {
            return List("PNFENV").Where(x => Plain(x.Text).StartsWith(Plain(name))).ToList();
        }
    }
}
