/*
 * Event arguments for a finished sign-out with no result data. Each internal constructor fixes one
 * outcome (success, an error, or cancellation) and passes the caller's user state on to
 * AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Intuit.Spc.Authorization
{
    public sealed class SignOutCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal SignOutCompletedEventArgs(object userState)
            : base(null, false, userState)
        {
        }

        internal SignOutCompletedEventArgs(Exception error, object userState)
            : base(error, false, userState)
        {
        }

        internal SignOutCompletedEventArgs(bool cancelled, object userState)
            : base(null, cancelled, userState)
        {
        }
    }
}
