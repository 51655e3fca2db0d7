/*
 * Base for browser panels. A subclass implements going back and navigating to an address, then
 * calls the protected On methods to raise the seven events. Each On method is virtual, so a
 * subclass may act before raising or instead of it. Raising with no listener does nothing.
 */
using System;
using System.Windows.Controls;

namespace Intuit.Spc.Authorization.UX
{
    /// <summary>
    /// A panel that hosts a browser and reports its navigation and the calls of its pages.
    /// </summary>
    public abstract class WebBrowserBase : Grid
    {
        public event EventHandler<WebBrowserNavigatingEventArgs> Navigating;
        public event EventHandler<WebBrowserNavigatedEventArgs> Navigated;
        public event EventHandler<WebBrowserNavigationFailureEventArgs> NavigationFailure;
        public event EventHandler<CanGoBackChangedEventArgs> CanGoBackChanged;
        public event EventHandler<PasswordRegisteredEventArgs> PasswordRegistered;
        public event EventHandler<NetworkProblemEventArgs> NetworkProblemOccurred;
        public event EventHandler<LearnMoreRequestedEventArgs> LearnMoreRequested;

        /// <summary>
        /// These three members are internal and abstract, so only this assembly, or one its
        /// internals are visible to, can implement them.
        /// </summary>
        internal abstract bool CanGoBack();

        internal abstract void GoBack();

        internal abstract void Navigate(Uri source);

        /// <summary>
        /// Every listener gets the same args object, so a Cancel set by one listener is seen by
        /// later listeners and by the caller.
        /// </summary>
        protected virtual void OnNavigating(WebBrowserNavigatingEventArgs e) { Navigating?.Invoke(this, e); }

        protected virtual void OnNavigated(WebBrowserNavigatedEventArgs e) { Navigated?.Invoke(this, e); }

        protected virtual void OnNavigationFailure(WebBrowserNavigationFailureEventArgs e) { NavigationFailure?.Invoke(this, e); }

        protected virtual void OnCanGoBackChanged(CanGoBackChangedEventArgs e) { CanGoBackChanged?.Invoke(this, e); }

        protected virtual void OnPasswordRegistered(PasswordRegisteredEventArgs e) { PasswordRegistered?.Invoke(this, e); }

        protected virtual void OnNetworkProblemOccurred(NetworkProblemEventArgs e) { NetworkProblemOccurred?.Invoke(this, e); }

        protected virtual void OnLearnMoreRequested(LearnMoreRequestedEventArgs e) { LearnMoreRequested?.Invoke(this, e); }
    }
}
