/*
 * Holds one challenge from a WWW-Authenticate header: its scheme and the name=value attributes the
 * parser adds as it reads them. Keys are stored in a StringDictionary, so lookups such as Realm
 * ignore case and return null when absent.
 */
using System;
using System.Collections.Specialized;

namespace Intuit.Spc.Authorization.Internal
{
    internal class WwwAuthenticateChallenge
    {
        #region Constructors

        /// <summary>
        /// Leaves Scheme null for a subclass such as BearerChallenge to set.
        /// </summary>
        public WwwAuthenticateChallenge()
        {
            AttributeNameValuePairs = new StringDictionary();
        }

        public WwwAuthenticateChallenge(String scheme)
        {
            Scheme = scheme;
            AttributeNameValuePairs = new StringDictionary();
        }

        #endregion

        public String Scheme
        {
            get;
            protected set;
        }

        public StringDictionary AttributeNameValuePairs
        {
            get;
            private set;
        }

        public String Realm
        {
            get { return AttributeNameValuePairs["realm"]; }
        }
    }
}
