using System;
using System.Configuration;
using System.Windows.Forms;

namespace QWClientUploader
{
    /// <summary>
    /// A hidden window holding the usage-analytics page (its address is the UsagePageUrl setting);
    /// each recorded event is handed to the page's trackEvent script function.
    /// </summary>
    public class BrowserContainer : Form
    {
        private readonly WebBrowser webBrowser;

        public BrowserContainer()
        {
            ShowInTaskbar = false;
            webBrowser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            Controls.Add(webBrowser);
            webBrowser.DocumentCompleted += OnDocumentCompleted;
            webBrowser.Navigate(ConfigurationManager.AppSettings["UsagePageUrl"]);
        }

        public event EventHandler<EventArgs> PageLoaded;

        public string JSon { get; set; }

        /// <summary>
        /// Runs on a pool thread; the page is reached on the thread that made this window.
        /// </summary>
        public void SendData(string data)
        {
            BehaviorTracker.mainThreadContext.Send(x => webBrowser.Document.InvokeScript("trackEvent", new object[] { data }), null);
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            var handler = PageLoaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
