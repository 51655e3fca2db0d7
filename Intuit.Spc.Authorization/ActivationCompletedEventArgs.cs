/*
 * Event arguments for a finished activation that carry no result data. Each internal constructor
 * fixes one outcome: success, an error, or cancellation, together with the caller's user state.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Intuit.Spc.Authorization
{
    public sealed class ActivationCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal ActivationCompletedEventArgs(object userState)
            : base(null, false, userState)
        {
        }

        internal ActivationCompletedEventArgs(Exception error, object userState)
            : base(error, false, userState)
        {
        }

        internal ActivationCompletedEventArgs(bool cancelled, object userState)
            : base(null, cancelled, userState)
        {
        }
    }
}
