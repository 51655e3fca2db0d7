/*
 * Declares the account contract the other parts call: sign-up, sign-in, sign-out and deactivation,
 * reading and writing user details and attributes, surveys, regional registration, recovery and
 * upload URLs, partner sign-on, and authorization headers for web calls. Most operations report
 * their outcome as a SignUpResponse or SignUpReturnCode and hand extra results back through out
 * parameters. Passwords go in as SecureString, except the currentPassword of
 * UpdateUserInfoExtended, which is a plain string.
 */
using System;
using System.Net;
using System.Security;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// The authentication services the other parts use, served under IAuthenticationServices_Field.name.
    /// </summary>
    public interface IAuthenticationServices
    {
        /// <summary>
        /// Raised with the AuthStateHandler delegate that AuthenticationServices declares, so
        /// subscribers must match that signature.
        /// </summary>
        event AuthenticationServices.AuthStateHandler GetAuthStateDone;

        AuthenticationServices.OAuthAPIVersion OAuthVersion { get; set; }

        SecureString CurrentPassword { get; set; }

        void EndUpdateSession();

        string GetIUSUsernameRecoveryURL(string eMail = null);

        string GetIUSPasswordRecoveryURL(string userId = null);

        string GetMintLogUploadAPIURL();

        SignUpResponse SignUpUser(SignUpRequest signUpRequestObj);

        bool NeedToCreateGrantForQuicken(string userId);

        /// <summary>
        /// The SignUpResponse gives the outcome and the new grant's id comes back through grantId.
        /// </summary>
        SignUpResponse CreateGrant(string userId, out string grantId);

        SignUpReturnCode CheckUsernameAvailability(string username);

        SignUpResponse UpdateUserInfoExtended(string currentUsername, string currentPassword, SignUpRequest userDetails, bool isRegistrationInfo = false);

        SignUpResponse GetUserInfoExternal(out SignUpRequest userDetails, bool bRestartSession = false);

        SignUpResponse GetUserInfoExtended(string username, SecureString password, out SignUpRequest userInfo);

        SignUpResponse UpdateAttribute(UserAttribute attributeDetails, bool bEncrypted = true);

        /// <summary>
        /// Every parameter after the out value is optional, so a bare call reads with encryption on
        /// and no name or user id.
        /// </summary>
        SignUpResponse GetAttribute(out UserAttribute attributeDetails, bool bEncrypted = true, string name = null, bool qdbNotOpen = false, string userId = null);

        /// <summary>
        /// Gives the headers through the out parameter and success as the bool; RequestAuthHeaders
        /// below takes the same request as an event-args object instead.
        /// </summary>
        bool RequestAuthHeadersManaged(out WebHeaderCollection authHeaders, bool bRestartSession = false);

        void RequestAuthHeaders(RequestAuthHeadersEventArgs e);

        void AfterSignIn(EventArgs e);

        SignUpResponse SignInUser(string username, SecureString password);

        SignUpReturnCode SignOutUser();

        SignUpReturnCode DeactivateQuicken();

        bool IsConnectedToInternet();

        SecureString ConvertStringToSecureString(string text);

        SignUpResponse GetSurveyInfo(out SurveyGetInfo surveyQuestions);

        string Survey_GetAppID();

        string GetOfferingID();

        SignUpResponse UpdateSurveyInfo(SurveyUpdateInfo surveyAnswers);

        SignUpResponse RegisterUserForCanada(CanadaRegistrationInfo registrationInfo, out string regId);

        string SingleSignOnForTaxOptimizer();
    }
}
