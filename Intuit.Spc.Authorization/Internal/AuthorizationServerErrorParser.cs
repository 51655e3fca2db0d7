/*
 * Translates the OAuth error code text found in the server's error JSON into
 * AuthorizationServerError values. Both AuthorizationClient.Send and HttpTransaction route error
 * answers through it before building an AuthorizationException.
 */
using System;

namespace Intuit.Spc.Authorization.Internal
{
    internal static class AuthorizationServerErrorParser
    {
        /// <summary>
        /// Maps the server's error code text to its member; null or an unknown code gives Unknown.
        /// </summary>
        public static AuthorizationServerError Parse(String error)
        {
            // Matching is exact and case-sensitive, so "Invalid_Grant" or text with spaces falls
            // to Unknown, and a null string also goes to default.
            switch (error)
            {
                case "invalid_request": return AuthorizationServerError.InvalidRequest;
                // AuthorizationClient reacts to this value by dropping its stored client id,
                // secret and tokens.
                case "invalid_client": return AuthorizationServerError.InvalidClient;
                // AuthorizationClient.SignIn turns this value into an InvalidSignInException, and
                // turns AccountLocked into an AccountLockoutException.
                case "invalid_grant": return AuthorizationServerError.InvalidGrant;
                case "invalid_token": return AuthorizationServerError.InvalidToken;
                case "insufficient_scope": return AuthorizationServerError.InsufficientScope;
                case "access_blocked": return AuthorizationServerError.AccessBlocked;
                case "insufficient_permissions": return AuthorizationServerError.InsufficientPermissions;
                case "account_locked": return AuthorizationServerError.AccountLocked;
                default: return AuthorizationServerError.Unknown;
            }
        }
    }
}
