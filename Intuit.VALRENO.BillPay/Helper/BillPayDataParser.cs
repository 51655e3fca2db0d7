using System.Xml.XPath;

using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Utility;
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.Helper
{
    /// <summary>
    /// This class will handle all the bill transactions data parsing. The event handlers of different
    /// events will call the specified functions for their data type. Thse functions will do the necessary
    /// parsing to convert the string into objects.
    /// </summary>
    internal static class BillPayDataParser
    {
        #region Internal Methods

        /// <summary>
        /// The function called when the BillPaySendData event is raised from the plugin.
        /// </summary>
        /// <param name="billPayData">Json data to be parsed.</param>
        public static BillPayData ParseBillPayData(string billPayData)
        {
            // Returns null for a JSON null literal. Malformed JSON throws to the caller, since
            // nothing here catches it.
            return JsonConvert.DeserializeObject<BillPayData>(billPayData);
        }
        #endregion
    }
}
