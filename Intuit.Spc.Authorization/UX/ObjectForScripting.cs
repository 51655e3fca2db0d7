/*
 * Script calls bring no data, so each event's arguments carry none. With no subscriber, the
 * null-conditional invoke makes a call do nothing. ComVisible is what lets the COM-based browser
 * control expose these public methods to page script.
 */
using System;
using System.Runtime.InteropServices;

namespace Intuit.Spc.Authorization.UX
{
    /// <summary>
    /// The object that hosted pages reach as window.external; each call raises its event.
    /// </summary>
    [ComVisible(true)]
    public class ObjectForScripting
    {
        public event EventHandler<PasswordRegisteredEventArgs> PasswordRegistered;
        public event EventHandler<NetworkProblemEventArgs> NetworkProblemOccurred;
        public event EventHandler<LearnMoreRequestedEventArgs> LearnMoreRequested;

        public void RegisterPassword() { PasswordRegistered?.Invoke(this, new PasswordRegisteredEventArgs()); }

        public void ReportNetworkProblem() { NetworkProblemOccurred?.Invoke(this, new NetworkProblemEventArgs()); }

        public void RequestLearnMore() { LearnMoreRequested?.Invoke(this, new LearnMoreRequestedEventArgs()); }
    }
}
