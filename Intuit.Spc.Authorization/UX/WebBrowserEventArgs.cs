/*
 * Event data for the browser panel. Navigation events carry the address involved, and the failure
 * event also carries the exception. The back-state event carries the new flag, and the three
 * page-call events carry nothing.
 */
using System;

namespace Intuit.Spc.Authorization.UX
{
    public class WebBrowserNavigatingEventArgs : EventArgs
    {
        public WebBrowserNavigatingEventArgs(Uri uri) { Uri = uri; }

        public Uri Uri { get; private set; }

        /// <summary>
        /// This is the only writable member here. It starts false, and setting it is how a
        /// Navigating listener answers the event.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class WebBrowserNavigatedEventArgs : EventArgs
    {
        public WebBrowserNavigatedEventArgs(Uri uri) { Uri = uri; }

        public Uri Uri { get; private set; }
    }

    public class WebBrowserNavigationFailureEventArgs : EventArgs
    {
        public WebBrowserNavigationFailureEventArgs(Uri uri, NetworkCommunicationException exception) { Uri = uri; Exception = exception; }

        public Uri Uri { get; private set; }

        public NetworkCommunicationException Exception { get; private set; }
    }

    public class CanGoBackChangedEventArgs : EventArgs
    {
        public CanGoBackChangedEventArgs(bool canGoBack) { CanGoBack = canGoBack; }

        public bool CanGoBack { get; private set; }
    }

    public class PasswordRegisteredEventArgs : EventArgs
    {
    }

    public class NetworkProblemEventArgs : EventArgs
    {
    }

    public class LearnMoreRequestedEventArgs : EventArgs
    {
    }
}
