/*
 * Declares the OAuth session calls: reading, checking and refreshing the authorization state,
 * activating, signing in, signing out and deactivating. It also covers mapping a
 * WebExceptionStatus, with an optional response body, to a SignUpResponse.
 */
using System.Net;
using System.Security;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Spc.Authorization;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// The OAuth session calls, served under IOAuthServices_Field.name by the instance that the
    /// last OAuthVersion setting registered.
    /// </summary>
    public interface IOAuthServices
    {
        SignUpResponse GetAuthTokenForSignUp(out WebHeaderCollection AuthWebHeaders);

        bool IsSessionValid();

        AuthorizationState GetAuthorizationState();

        WebHeaderCollection GetAuthHeaderToken();

        SignUpReturnCode RefreshAccessTokenAPI();

        SignUpReturnCode ActivateAPI();

        SignUpReturnCode SignOutUserAPI();

        SignUpReturnCode DeactivateAPI();

        bool GetRecentUserName(out string UserName);

        SignUpResponse SignInUser(string username, SecureString password);

        /// <summary>
        /// Returns the state and hands the matching headers back through the out parameter.
        /// </summary>
        AuthorizationState CheckAuthorizationAPI(out WebHeaderCollection authorizationHeaders);

        SignUpResponse ParseWebExceptionCode(WebExceptionStatus StatusCode, string response = null);
    }
}
