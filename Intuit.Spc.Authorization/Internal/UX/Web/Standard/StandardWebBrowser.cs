using mshtml;
using Intuit.Spc.Authorization.UX;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Intuit.Spc.Authorization.Internal.UX.Web.Standard
{
    /// <summary>
    /// Hosts a WPF WebBrowser inside this panel and turns its navigation events and script
    /// callbacks into the events of WebBrowserBase.
    /// </summary>
    internal class StandardWebBrowser
        : WebBrowserBase, IDisposable
    {
        private readonly System.Windows.Controls.WebBrowser mWebBrowser;
        private readonly WebBrowserHostUIHandler mWebBrowserHostUIHandler;
        private ObjectForScripting mObjectForScripting;
        private bool mNavigatedEventHandled;
        private bool disposedValue;

        internal StandardWebBrowser()
        {
            // Runs before the control is created so that any emulation settings would already
            // apply to it. At present it does nothing.
            StandardWebBrowserCompatibility.ConfigureAsNeeded();

            // The web browser instance must be instantiated programmatically and added to the UI in order for ActiveX to work properly
            // https://msdn.microsoft.com/en-us/library/ms742414(v=vs.110).aspx

            mWebBrowser = new System.Windows.Controls.WebBrowser();
            // Adding the control to Children is what places it in the visual tree, as the note
            // above requires.
            Children.Add(mWebBrowser);

            mWebBrowser.Margin = new Thickness(0);
            // NaN leaves the height unset so the stretch alignment sizes the control.
            mWebBrowser.Height = double.NaN;
            mWebBrowser.VerticalAlignment = VerticalAlignment.Stretch;
            mWebBrowser.HorizontalAlignment = HorizontalAlignment.Stretch;
            mWebBrowser.Navigating += WebBrowser_Navigating;
            mWebBrowser.Navigated += WebBrowser_Navigated;
            mWebBrowser.PreviewKeyDown += WebBrowser_PreviewKeyDown;

            mWebBrowserHostUIHandler = new WebBrowserHostUIHandler(mWebBrowser);

            // The context menu stays available while a debugger is attached, so pages can be
            // inspected during development.
            if (!Debugger.IsAttached) { mWebBrowserHostUIHandler.IsWebBrowserContextMenuEnabled = false; }

            // Keeps script errors on hosted pages from showing dialogs to the user.
            mWebBrowserHostUIHandler.ScriptErrorsSuppressed = true;

            // Pages reach these callbacks through window.external. The handlers are hooked up
            // before the object is assigned to the browser.
            RegisterObjectForScripting();
        }

        private void RegisterObjectForScripting()
        {
            mObjectForScripting = new ObjectForScripting();
            mObjectForScripting.PasswordRegistered += ObjectForScripting_PasswordRegistered;
            mObjectForScripting.NetworkProblemOccurred += ObjectForScripting_NetworkProblemOccurred;
            mObjectForScripting.LearnMoreRequested += ObjectForScripting_LearnMoreRequested;
            mWebBrowser.ObjectForScripting = mObjectForScripting;
        }

        private void WebBrowser_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Disable Ctrl+N since it leads users to the unsupported Edit Source UI experience
            // https://msdn.microsoft.com/en-us/library/Aa752110.aspx#How_to_disable_opening_new_Windows_in_the_Web_Browser_control

            if ((e.Key == Key.N || e.Key == Key.O) && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // Marking the key handled stops the control from acting on it. Both Ctrl+N and
                // Ctrl+O are blocked.
                e.Handled = true;
            }
        }

        private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            WebBrowserNavigatingEventArgs args = new WebBrowserNavigatingEventArgs(e.Uri);

            OnNavigating(args);

            // A handler can only cancel here. An uncancelled args object leaves the original
            // navigation untouched.
            if (args.Cancel)
            {
                e.Cancel = true;
            }
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // This is raised on every Navigated event, before the duplicate check, so the back
            // state stays current even for repeated events.
            OnCanGoBackChanged(new CanGoBackChangedEventArgs(mWebBrowser.CanGoBack));

            // A single SPC page may be comprised of multiple Navigated events due to the way the Web Browser control handles Quirks Mode
            // https://msdn.microsoft.com/en-us/library/ee330730(v=vs.85).aspx#meta_mode
            //
            // For a single page, any subsequent invocations of the Navigated event handler are ignored

            if (mNavigatedEventHandled)
            {
                return;
            }
            else
            {
                // The flag is set before the load check, so a failed page still counts as handled.
                // Later events are ignored until Navigate or GoBack clears the flag.
                mNavigatedEventHandled = true;
            }

            // Check document for NETWORK_CHANGED_RESTART and NETWORK_CHANGED_STOP
            // https://msdn.microsoft.com/en-us/library/cc288472.aspx#Error_codes

            try
            {
                CheckPageLoaded();
            }
            catch (NetworkCommunicationException ex)
            {
                OnNavigationFailure(new WebBrowserNavigationFailureEventArgs(e.Uri, ex));
                // After a failure, OnNavigated is not raised for this page.
                return;
            }

            OnNavigated(new WebBrowserNavigatedEventArgs(e.Uri));
        }

        private void ObjectForScripting_PasswordRegistered(object sender, PasswordRegisteredEventArgs e)
        {
            OnPasswordRegistered(e);
        }

        private void ObjectForScripting_NetworkProblemOccurred(object sender, NetworkProblemEventArgs e)
        {
            OnNetworkProblemOccurred(e);
        }

        private void ObjectForScripting_LearnMoreRequested(object sender, LearnMoreRequestedEventArgs e)
        {
            OnLearnMoreRequested(e);
        }

        internal override bool CanGoBack()
        {
            return mWebBrowser.CanGoBack;
        }

        internal override void GoBack()
        {
            mNavigatedEventHandled = false;
            mWebBrowser.GoBack();
        }

        internal override void Navigate(Uri source)
        {
            // Reset flag
            mNavigatedEventHandled = false;

            // The flag is cleared first so that the first Navigated event of the new page is
            // processed.
            mWebBrowser.Navigate(source);
        }

        private void CheckPageLoaded()
        {
            HTMLDocument htmlDocument = mWebBrowser.Document as HTMLDocument;
            // A title containing this word marks the service's own page, so the error-page check
            // is skipped.
            if (htmlDocument != null && htmlDocument.title.Contains("Intuit"))
            {
                return;
            }

            // Check for Internet Explorer's "Server or DNS Address Could Not Be Found" page
            // https://msdn.microsoft.com/en-us/library/Aa770041.aspx#SERVER_OR_DNS_NOT_FOUND

            IHTMLDocument2 htmlDocument2 = mWebBrowser.Document as IHTMLDocument2;
            // The control's own error pages load from res: resources, so that scheme marks a page
            // that failed to load.
            if (htmlDocument2 != null && htmlDocument2.url != null && htmlDocument2.url.StartsWith("res:"))
            {
                throw new NetworkCommunicationException("Unable to load page");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls restore the configuration only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Restore previous configuration
                    StandardWebBrowserCompatibility.RestorePreviousConfiguration();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
