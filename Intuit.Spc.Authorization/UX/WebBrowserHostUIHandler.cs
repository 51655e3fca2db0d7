/*
 * Holds the settings of one browser control, which is fixed at construction. The context menu
 * starts enabled and script errors start unsuppressed.
 */
using System.Windows.Controls;

namespace Intuit.Spc.Authorization.UX
{
    /// <summary>
    /// Keeps the host settings of one browser control.
    /// </summary>
    internal class WebBrowserHostUIHandler
    {
        public WebBrowserHostUIHandler(WebBrowser webBrowser)
        {
            WebBrowser = webBrowser;
            IsWebBrowserContextMenuEnabled = true;
        }

        public WebBrowser WebBrowser { get; private set; }

        public bool IsWebBrowserContextMenuEnabled { get; set; }

        public bool ScriptErrorsSuppressed { get; set; }
    }
}
