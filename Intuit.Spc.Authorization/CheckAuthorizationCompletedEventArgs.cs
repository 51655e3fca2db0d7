/*
 * Reports the outcome of an authorization check. On success it carries the resulting
 * AuthorizationState and the headers to attach to a web request; the error and cancelled forms
 * leave both properties at their defaults.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Intuit.Spc.Authorization
{
    public sealed class CheckAuthorizationCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// The only constructor that sets the two properties, and it always reports no error and
        /// not cancelled.
        /// </summary>
        internal CheckAuthorizationCompletedEventArgs(AuthorizationState authorizationState, WebHeaderCollection webRequestAuthorizationHeaders, object userState)
            : base(null, false, userState)
        {
            this.AuthorizationState = authorizationState;
            this.WebRequestAuthorizationHeaders = webRequestAuthorizationHeaders;
        }

        internal CheckAuthorizationCompletedEventArgs(Exception error, object userState)
            : base(error, false, userState)
        {
        }

        /// <summary>
        /// Cancellation is reported without an error, so callers check Cancelled before reading the
        /// properties.
        /// </summary>
        internal CheckAuthorizationCompletedEventArgs(bool cancelled, object userState)
            : base(null, cancelled, userState)
        {
        }

        public AuthorizationState AuthorizationState
        {
            get;
            private set;
        }

        public WebHeaderCollection WebRequestAuthorizationHeaders
        {
            get;
            private set;
        }
    }
}
