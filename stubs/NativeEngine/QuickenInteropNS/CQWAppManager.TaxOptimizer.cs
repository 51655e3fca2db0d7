// Stand-in for the engine's tax optimizer calls: it keeps the user input, the purchase and alert
// state and the window calls it is sent, and writes the payload file that the panel hands to the
// partner page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        private static readonly string[][] PayloadEscapes =
        {
            new[] { "%", "%25" }, new[] { "&", "%26" }, new[] { "\"", "%22" }, new[] { "\\", "%5C" }, new[] { "@", "%40" },
            new[] { "<", "%3C" }, new[] { ">", "%3E" }, new[] { "!", "%21" }, new[] { "#", "%23" }, new[] { "$", "%24" },
            new[] { "*", "%2A" }, new[] { "(", "%28" }, new[] { ")", "%29" }, new[] { ";", "%3B" }, new[] { "{", "%7B" }, new[] { "}", "%7D" }
        };

        private readonly List<string> engineCalls = new List<string>();

        public string TaxOptimizerUserInfo { get; private set; }

        public bool IsLocationAnalysisCompleted { get; private set; }

        public bool HasDriftAlerts { get; private set; }

        public bool IsTaxOptimizerPurchased { get; private set; }

        /// <summary>The window, help and menu calls in order, such as "DoQuickenMenu 7171".</summary>
        public List<string> EngineCalls
        {
            get { return engineCalls; }
        }

        public static string TaxOptimizerPayloadFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Intuit", "Quicken", "Inet", "Common", "Localweb", "TaxOptimizer", "QuickenPayload.xml");
            }
        }

        /// <summary>
        /// As the engine's install does, writes the partner sign-on settings (TaxOptimizer.ini
        /// beside the payload) when they are missing: the provider and connection of the stand-in
        /// server's data file beside the program.
        /// </summary>
        public static void WriteTaxOptimizerIni()
        {
            string ini = Path.Combine(Path.GetDirectoryName(TaxOptimizerPayloadFile), "TaxOptimizer.ini");
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalServices.json");
            if (File.Exists(ini) || !File.Exists(data))
            {
                return;
            }
            var partner = (IDictionary<string, object>)((IDictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(data)))["partner"];
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            File.WriteAllText(ini, "[SingleSignOn]\r\nproviderId=" + partner["providerId"] + "\r\nconnectionId=" + partner["connectionId"] + "\r\n");
        }

        public void StoreTaxOptimizerUserInfo(string userInfo)
        {
            TaxOptimizerUserInfo = userInfo;
        }

        /// <summary>
        /// Writes the user input and the household shares as one XML document, in the file the panel reads next.
        /// </summary>
        public void GenerateTaxOptimizerPayload(string userInfo, string houseHoldData)
        {
            var serializer = new JavaScriptSerializer();
            var payload = new StringBuilder("<QuickenPayload>");
            AppendPayload(payload, "UserInput", serializer.DeserializeObject(userInfo));
            AppendPayload(payload, "HouseHold", serializer.DeserializeObject(houseHoldData));
            payload.Append("</QuickenPayload>");
            Directory.CreateDirectory(Path.GetDirectoryName(TaxOptimizerPayloadFile));
            File.WriteAllText(TaxOptimizerPayloadFile, payload.ToString());
        }

        public void LocationAnalysisCompleted()
        {
            IsLocationAnalysisCompleted = true;
        }

        public void LocationAndAllocationDriftAlerts(bool alert)
        {
            HasDriftAlerts = alert;
        }

        public void SetTaxOptimizerAsPurchased(bool purchased)
        {
            IsTaxOptimizerPurchased = purchased;
        }

        public void DoEditTargetMix(int option)
        {
            RecordCall("DoEditTargetMix " + option);
        }

        public void DoQuickenHelp(IntPtr hwnd, int helpId)
        {
            RecordCall("DoQuickenHelp " + helpId);
        }

        public void DoQuickenMenu(IntPtr hwnd, int menuId)
        {
            RecordCall("DoQuickenMenu " + menuId);
        }

        public void SetManagedChildWindow(IntPtr hwnd)
        {
            RecordCall("SetManagedChildWindow " + hwnd);
        }

        public void DimWindow(bool undim)
        {
            RecordCall("DimWindow " + undim);
        }

        private void RecordCall(string call)
        {
            lock (engineCalls)
            {
                engineCalls.Add(call);
            }
        }

        /// <summary>
        /// Objects become nested elements and lists one Item element per value; text carries the
        /// %xx escapes that the panel turns into XML entities before it sends the payload.
        /// </summary>
        private static void AppendPayload(StringBuilder payload, string name, object value)
        {
            payload.Append('<').Append(name).Append('>');
            var fields = value as IDictionary<string, object>;
            var items = value as IEnumerable;
            if (fields != null)
            {
                foreach (var field in fields)
                {
                    AppendPayload(payload, field.Key, field.Value);
                }
            }
            else if (items != null && !(value is string))
            {
                foreach (var item in items)
                {
                    AppendPayload(payload, "Item", item);
                }
            }
            else
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                foreach (var escape in PayloadEscapes)
                {
                    text = text.Replace(escape[0], escape[1]);
                }
                payload.Append(text);
            }
            payload.Append("</").Append(name).Append('>');
        }
    }
}
