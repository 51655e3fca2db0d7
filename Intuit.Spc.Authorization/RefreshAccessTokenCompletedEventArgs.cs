/*
 * Event arguments for a finished access-token refresh. Success carries the granted scopes, while
 * the error and cancelled forms leave Scopes null.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Collections.ObjectModel;

namespace Intuit.Spc.Authorization
{
    public sealed class RefreshAccessTokenCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal RefreshAccessTokenCompletedEventArgs(object userState, Collection<String> scopes)
            : base(null, false, userState)
        {
            // Stores the caller's collection reference rather than a copy, so later changes to
            // that collection show through Scopes.
            this.Scopes = scopes;
        }

        internal RefreshAccessTokenCompletedEventArgs(Exception error, object userState)
            : base(error, false, userState)
        {
        }

        internal RefreshAccessTokenCompletedEventArgs(bool cancelled, object userState)
            : base(null, cancelled, userState)
        {
        }

        public Collection<String> Scopes
        {
            get;
            private set;
        }
    }
}
