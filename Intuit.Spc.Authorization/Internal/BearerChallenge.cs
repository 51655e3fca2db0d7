/*
 * A challenge whose scheme is fixed to "Bearer". Its named properties read the error,
 * error_description, error_uri and scope attributes that the header parser stores.
 */
using System;

namespace Intuit.Spc.Authorization.Internal
{
    internal class BearerChallenge : WwwAuthenticateChallenge
    {
        public static readonly String SchemeName = "Bearer";

        #region Constructors

        public BearerChallenge()
        {
            Scheme = SchemeName;
        }

        #endregion

        public String Error
        {
            // StringDictionary lowercases keys and returns null for a missing one, so an absent
            // attribute reads as null whatever case the header used.
            get { return AttributeNameValuePairs["error"]; }
        }

        public String ErrorDescription
        {
            get { return AttributeNameValuePairs["error_description"]; }
        }

        public String ErrorUri
        {
            get { return AttributeNameValuePairs["error_uri"]; }
        }

        public String Scope
        {
            get { return AttributeNameValuePairs["scope"]; }
        }
    }
}
