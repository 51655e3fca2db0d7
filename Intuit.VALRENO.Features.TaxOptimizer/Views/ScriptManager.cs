/*
 * Receives callbacks from the page script in the tax optimizer WebBrowser: the panel sets an
 * instance as the browser's scripting object, and the page reports each API reply through
 * CallQuickenAPI. Replies carry a name plus a string of '&'-separated key=value fields. The method
 * logs each reply, parses the names it knows and forwards the results to the app manager or back
 * to the owning panel, whose IsSessionActive and SetSubscription continue any pending script call.
 * Unknown names are only logged.
 */
namespace Intuit.VALRENO.Features.TaxOptimizer.Views
{
    using Intuit.Dalvevik.Quicken.Capabilities.App;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     The Life Yield WebBrowser object for scripting interacts with
    ///     Quicken through this class.  Any methods Life Yield needs to call back
    ///     into Quicken will be included in this class.
    /// </summary>
    [ComVisible(true)]
    public class ScriptManager
    {
        /// <summary>
        ///     Called by the page script with the name of an API response,
        ///     its context and its data.
        /// </summary>
        public void CallQuickenAPI(string responseName, string context, object data)
        {
            // Any exception, including one from a null responseName, is caught and logged below
            // rather than returned to the page script.
            try
            {
                // Lowercasing makes the name matches below case-insensitive, so the literals they
                // compare against must stay all lower case.
                responseName = responseName.ToLower();

                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("JScript API response: " + responseName, logType.INFORMATION);
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("JScript API response data: " + data, logType.INFORMATION);
                if (responseName == "setlocationanalysisrequestdataresponse")
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Location analysis completed", logType.INFORMATION);
                    IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").LocationAnalysisCompleted();
                }
                else if (responseName == "getsubscriptionstatusresponse")
                {
                    string result = data as string;
                    if (result != null)
                    {
                        string[] items = result.Split('&');
                        // The first field is skipped. Exactly four fields are required, and only
                        // the second and third are read, each stripped of its key prefix; for
                        // example, "a&SubscriptionType=Plus&SubscriptionStatus=Active&b" yields
                        // Plus and Active. Any other field count is ignored.
                        if (items.Length == 4)
                        {
                            string subscription = items[1].Replace("SubscriptionType=", "");
                            string status = items[2].Replace("SubscriptionStatus=", "");
                            // The panel passes these to its view model and then marks the session
                            // active, which runs any pending call the panel recorded.
                            taxOptimizerMainPanel.SetSubscription(subscription, status);
                        }
                    }
                }
                else if (responseName == "getsessionstatusresponse")
                {
                    string result = data as string;
                    if (result != null)
                    {
                        string[] items = result.Split('&');
                        // Exactly two fields are expected. TryParse leaves false for text that is
                        // not a bool, so "x&Authenticated=True" gives true and
                        // "x&Authenticated=yes" gives false.
                        if (items.Length == 2)
                        {
                            string authenticated = items[1].Replace("Authenticated=", "");
                            bool isAuthenticated;
                            Boolean.TryParse(authenticated, out isAuthenticated);
                            taxOptimizerMainPanel.IsSessionActive = isAuthenticated;
                        }
                        else
                        {
                            // A wrong field count or null data counts as no session; setting the
                            // panel's IsSessionActive to false raises its StartSsoEventHandler
                            // asynchronously to request sign-in.
                            taxOptimizerMainPanel.IsSessionActive = false;
                        }
                    }
                    else
                    {
                        taxOptimizerMainPanel.IsSessionActive = false;
                    }
                }
                else if (responseName == "getalertstatusresponse")
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Alert response received", logType.INFORMATION);
                    string result = data as string;
                    if (result != null)
                    {
                        string[] items = result.Split('&');
                        // Three fields are expected, and one true flag is enough to report drift:
                        // LocationDriftAlert=False with AllocationDriftAlert=True reports an
                        // alert. Text that does not parse counts as false.
                        if (items.Length == 3)
                        {
                            bool isLocationDriftAlert;
                            bool isAllocationDriftAlert;
                            string locationDriftText = items[1].Replace("LocationDriftAlert=", "");
                            string allocationDriftText = items[2].Replace("AllocationDriftAlert=", "");
                            Boolean.TryParse(locationDriftText, out isLocationDriftAlert);
                            Boolean.TryParse(allocationDriftText, out isAllocationDriftAlert);
                            IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").LocationAndAllocationDriftAlerts(
                                isLocationDriftAlert || isAllocationDriftAlert);
                            IoC.Resolve<IBehaviorTracker>("Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker").TrackFeatureEvent("TaxOptimizer/CheckForAlertsCompleted");
                        }
                        else
                        {
                            // A wrong field count clears the alert state, whereas null data leaves
                            // it unchanged.
                            IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").LocationAndAllocationDriftAlerts(false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception was parsing JScript return in TO App " + e,
                    logType.ERROR);
            }
        }

        /// <summary>
        /// The owning panel, passed in by the constructor; the reply handlers write session state
        /// and subscription details back to it.
        /// </summary>
        private readonly TaxOptimizerMainPanel taxOptimizerMainPanel;

        /// <summary>
        ///     Constructor instantiates script manager for WebBrowser
        ///     interface to Quicken.
        /// </summary>
        /// <param name="taxOptimizerMainPanel">simple back reference to user control</param>
        public ScriptManager(TaxOptimizerMainPanel taxOptimizerMainPanel)
        {
            this.taxOptimizerMainPanel = taxOptimizerMainPanel;
        }
    }
}
