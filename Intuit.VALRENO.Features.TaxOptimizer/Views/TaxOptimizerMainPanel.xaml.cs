using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace Intuit.VALRENO.Features.TaxOptimizer.Views
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows.Controls;
    using Intuit.VALRENO.Features.TaxOptimizer.ViewModels;
    using Intuit.Dalvevik.Quicken.Interface;

    /// <summary>
    ///     indicates when there is session and which was the last invoked.
    ///     helps to invoke the corresponding scripts.
    /// </summary>
    public enum InvokeType
    {
        InvokeSubscription,
        InvokeLocationAnalysisRequest,
        InvokeAlerts,
        None
    };

    /// <summary>
    ///     Implements <see cref="TaxOptimizerMainPanel"/>.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class TaxOptimizerMainPanel
    {
        /// <summary>
        ///     LifeYield uses JScript to send payload data to Quicken in the webbrowser control.  In response to a button
        ///     clicked on a page, when the data is ready to be sent an invoke will call Quicken so that proper
        ///     reactions can be taken.
        /// </summary>
        private InvokeType invokeType;

        /// <summary>
        ///     indicates there is SSO session and alert status can be sent for alerts.
        /// </summary>
        private bool isSessionActive;

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
        internal readonly TaxOptimizerMainPanelVm TaxOptimizerMainPanelVm;

        /// <summary>
        ///     Constructor for TaxOptimizerMainPanel.
        /// </summary>
        public TaxOptimizerMainPanel(bool hiddenWindow = false)
        {
            this.InitializeComponent();
            TaxOptimizerMainPanelVm = new TaxOptimizerMainPanelVm(this, hiddenWindow);
            DataContext = TaxOptimizerMainPanelVm;
            // create the object that javascript will use to call into
            // the Quicken code
            WebBrowser.ObjectForScripting = new ScriptManager(this);
            WebBrowser.Navigating += OnBrowserNavigating;
            WebBrowser.Navigated += OnBrowserNavigated;
        }

        /// <summary>
        ///     Whenever mouse focuses textbox call SelectAll(TextBox).
        /// </summary>
        private void TextBoxGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                tb.Focus();
                tb.SelectAll();
            }
        }

        /// <summary>
        ///     Handle the StartSsoEventHandler
        /// </summary>
        /// <param name="sender">The <see cref="object"/> instance that raised the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public event EventHandler StartSsoEventHandler;

        /// <summary>
        ///     Call OnStartSsoEventHandler when Event StartSsoEventHandler fires.
        /// </summary>
        protected virtual void OnStartSsoEventHandler()
        {
            EventHandler handler = StartSsoEventHandler;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [sso session status].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [sso session status]; otherwise, <c>false</c>.
        /// </value>
        public bool IsSessionActive
        {
            get { return isSessionActive; }
            set
            {
                isSessionActive = value;
                if (!isSessionActive)
                {
                    // let the main model know that SSO login session is needed
                    if (StartSsoEventHandler != null)
                        StartSsoEventHandler.BeginInvoke(this, null, null, null);
                    return;
                }

                switch (invokeType)
                {
                    case InvokeType.InvokeSubscription:
                        InvokeScriptForGetSubscriptionStatus();
                        invokeType = InvokeType.None;
                        break;

                    case InvokeType.InvokeLocationAnalysisRequest:
                        InvokeScriptForLocationAnalysisRequest();
                        invokeType = InvokeType.None;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        ///     Implements StartAlerts.
        /// </summary>
        public void StartAlerts()
        {
            InvokeScriptForAlerts();
        }

        /// <summary>
        ///     LifeYield has reading from a file read for the location analysis request so do the InvokeScript for that
        ///     now.
        /// </summary>
        public void InvokeScriptForLocationAnalysisRequest()
        {
            try
            {
                string payloadFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Intuit", "Quicken", "Inet", "Common", "Localweb", "TaxOptimizer", "QuickenPayload.xml");
                if (File.Exists(payloadFile))
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Sending Location analysis", logType.INFORMATION);
                    IoC.Resolve<IBehaviorTracker>("Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker").TrackFeatureEvent("TaxOptimizer/SendingPayload");
                    string data = File.ReadAllText(payloadFile);
                    // Escape replacing characters in JScript
                    data = data.Replace("%26", "&amp;");
                    data = data.Replace("'", "&apos;");
                    data = data.Replace("%22", "&quot;");
                    data = data.Replace("%5C", "&#92;");
                    data = data.Replace("%40", "&#64;");
                    data = data.Replace("%3C", "&lt;");
                    data = data.Replace("%3E", "&gt;");
                    data = data.Replace("%21", "&#33;");
                    data = data.Replace("%23", "&#35;");
                    data = data.Replace("%24", "&#36;");
                    data = data.Replace("%25", "&#37;");
                    data = data.Replace("%2A", "&#42;");
                    data = data.Replace("%28", "&#40;");
                    data = data.Replace("%29", "&#41;");
                    data = data.Replace("%3B", "&#59;");
                    data = data.Replace("%7B", "&#123;");
                    data = data.Replace("%7D", "&#125;");
                    WebBrowser.InvokeScript("CallLifeYieldAPI", 
                        new Object[] { "SetLocationAnalysisRequestData", Guid.NewGuid().ToString(), data});
                }
            }
            catch (Exception e)
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception while sending location analysis payload " + e,
                    logType.ERROR);
            }
        }

        /// <summary>
        ///     Start to send alerts to Life yield
        /// </summary>
        public void InvokeScriptForAlerts()
        {
            try
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Invoking script for alerts check", logType.INFORMATION);
                IoC.Resolve<IBehaviorTracker>("Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker").TrackFeatureEvent("TaxOptimizer/CheckingForAlerts");
                WebBrowser.InvokeScript("CallLifeYieldAPI",
                    new Object[] { "GetAlertStatus", Guid.NewGuid().ToString(), "" });
            }
            catch (Exception e)
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception while sending alerts check " + e,
                    logType.ERROR);

            }
        }

        public bool IsBrowserReadyToRunningScripts()
        {
            try
            {
                return WebBrowser.Source.ToString().Contains("lifeyieldto");
            }
            catch (Exception)
            {
                return false;
            }           
        }



        /// <summary>
        ///     Asks the page script for the subscription status.
        /// </summary>
        /// <returns>true if the script was invoked</returns>
        public bool InvokeScriptForGetSubscriptionStatus()
        {
            try
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Invoking script for subscription status", logType.INFORMATION);
                WebBrowser.InvokeScript("CallLifeYieldAPI", new Object[] { "GetSubscriptionStatus", Guid.NewGuid().ToString(), null });
            }
            catch (Exception e)
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception while checking for subscription " + e,
                    logType.ERROR);
                return false;
            }
            return true;
        }

        /// <summary>
        ///     A session is needed for getting subscription status so user needs to sign in.
        ///     Signing in is async and sets a property making a call to InvokeScriptForGetSubscriptionStatus.
        /// </summary>
        /// <returns>true if the script was invoked</returns>
        public bool InvokeScriptForSessionStatus(InvokeType invoke)
        {
            try
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Invoking script for session status", logType.INFORMATION);
                invokeType = invoke;
                WebBrowser.InvokeScript("CallLifeYieldAPI", new Object[] { "GetSessionStatus", Guid.NewGuid().ToString(), null });
            }
            catch (Exception e)
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception while checking for SSO session " + e,
                    logType.ERROR);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Implements SetSubscription.
        /// </summary>
        public void SetSubscription(string subscription, string status)
        {
            TaxOptimizerMainPanelVm.SetSubscription(subscription, status);
            IsSessionActive = true;
        }

        /// <summary>
        /// Cancels the navigation to the wizard exit address and hides the browser.
        /// </summary>
        /// <param name="sender">The <see cref="object"/> instance that raised the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigatingCancelEventArgs"/> instance containing the event data.</param>
        private void OnBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.Uri.AbsoluteUri.Equals("http://Quicken/Wizard", StringComparison.CurrentCultureIgnoreCase))
            {
                e.Cancel = true;
                TaxOptimizerMainPanelVm.ShowBrowser = false;
            }
        }

        /// <summary>
        /// to override the script error dialog of Navigation, in after the navigation is complete we override/disable the dialog
        /// </summary>
        /// <param name="sender">The <see cref="object"/> instance that raised the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> instance containing the event data.</param>
        private void OnBrowserNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            System.Reflection.FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
            {
                return;
            }
            object objComWebBrowser = fiComWebBrowser.GetValue(WebBrowser);

            if (objComWebBrowser == null)
            {
                return;
            }
            // To suppress JScript dialog
            objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true });
        }

        private void OnWatchVideoTour(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=uak-HAVUcjI");
        }
    }
}
