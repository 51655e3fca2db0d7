/*
 * Event arguments for a finished sign-in. Success carries the user name, granted scopes and the
 * stay-signed-in choice, while the error and cancelled forms leave all three null.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Collections.ObjectModel;

namespace Intuit.Spc.Authorization
{
    public sealed class SignInCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal SignInCompletedEventArgs(object userState, String username, Collection<String> scopes, bool? staySignedIn)
            : base(null, false, userState)
        {
            this.Username = username;
            // Stores the caller's collection reference, not a copy.
            this.Scopes = scopes;
            this.StaySignedIn = staySignedIn;
        }

        internal SignInCompletedEventArgs(Exception error, object userState)
            : base(error, false, userState)
        {
        }

        internal SignInCompletedEventArgs(bool cancelled, object userState)
            : base(null, cancelled, userState)
        {
        }

        public String Username
        {
            get;
            private set;
        }

        public Collection<String> Scopes
        {
            get;
            private set;
        }

        /// <summary>
        /// May be null even on success, since the success constructor stores whatever value it is
        /// passed.
        /// </summary>
        public bool? StaySignedIn
        {
            get;
            private set;
        }
    }
}
