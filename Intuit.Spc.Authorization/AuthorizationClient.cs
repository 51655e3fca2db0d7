using Intuit.Spc.Authorization.Internal;
using Intuit.Spc.Authorization.Internal.Transactions;
using Intuit.Spc.Authorization.Internal.Utilities;
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace Intuit.Spc.Authorization
{
    /// <summary>
    /// OAuth client of the authorization server. Everything it knows (client id and secret, user
    /// name, tokens and their validity) lives in SecureData, one slot per grant type, so several
    /// instances for the same server and app token share one state.
    /// </summary>
    public class AuthorizationClient
    {
        private readonly Uri mAuthorizationServerBaseUri;
        private readonly SecureData mSecureData;

        public AuthorizationClient(DataStorageScope dataStorageScope, Uri authorizationServerBaseUri, String appToken)
            : this(dataStorageScope, authorizationServerBaseUri, appToken, AuthorizationGrantType.Password)
        {
        }

        public AuthorizationClient(DataStorageScope dataStorageScope, Uri authorizationServerBaseUri, String appToken, AuthorizationGrantType authorizationGrantType)
        {
            ParamValidator.CheckIsNotNull(authorizationServerBaseUri, "authorizationServerBaseUri");

            mAuthorizationServerBaseUri = authorizationServerBaseUri;
            mSecureData = new SecureData(dataStorageScope, authorizationServerBaseUri.Host, appToken, (int)authorizationGrantType);
        }

        /// <summary>
        /// Read from the store: no client id or secret gives QWNotActivated, a valid access token
        /// SignedIn, an expired one with a valid refresh token AccessTokenRefreshRequired, anything
        /// else SignedOut. A store failure is thrown as an AuthorizationException around it.
        /// </summary>
        public AuthorizationState AuthorizationState
        {
            get
            {
                try
                {
                    if (!mSecureData.HasClientId || !mSecureData.HasClientSecret)
                    {
                        return AuthorizationState.QWNotActivated;
                    }
                    if (mSecureData.HasAccessToken && IsValidNow(mSecureData.AccessTokenValidEndDateTime))
                    {
                        return AuthorizationState.SignedIn;
                    }
                    if (mSecureData.HasRefreshToken && IsValidNow(mSecureData.RefreshTokenValidEndDateTime))
                    {
                        return AuthorizationState.AccessTokenRefreshRequired;
                    }
                    return AuthorizationState.SignedOut;
                }
                catch (Exception ex)
                {
                    throw new AuthorizationException("Unable to read the stored authorization data: " + ex.Message, ex);
                }
            }
        }

        public bool HasUsername
        {
            get { return mSecureData.HasUsername; }
        }

        public String Username
        {
            get { return mSecureData.Username; }
        }

        /// <summary>
        /// The Authorization header with the stored access token; empty when there is none.
        /// </summary>
        public WebHeaderCollection WebRequestAuthorizationHeaders
        {
            get
            {
                WebHeaderCollection headers = new WebHeaderCollection();
                string accessToken = mSecureData.AccessToken;
                if (accessToken != null)
                {
                    headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
                }
                return headers;
            }
        }

        /// <summary>
        /// Registers the app token with the server and keeps the client id and secret it returns.
        /// </summary>
        public void Activate()
        {
            ClientRegistrationResponse registration = SerializationUtilities.Deserialize<ClientRegistrationResponse>(
                Send("POST", "v1/clients", "app_token=" + Uri.EscapeDataString(mSecureData.AppToken), null));

            mSecureData.ClientId = registration.ClientId;
            mSecureData.ClientSecret = registration.ClientSecret;
        }

        /// <summary>
        /// Signs the client in on its own (client credentials grant); no user, no refresh token.
        /// </summary>
        public void SignIn()
        {
            StoreTokens(RequestTokens("grant_type=client_credentials"));
        }

        /// <summary>
        /// Signs the user in with the password grant. A wrong user name or password throws an
        /// InvalidSignInException, a locked account an AccountLockoutException.
        /// </summary>
        public void SignIn(String username, SecureString password)
        {
            ParamValidator.CheckIsNotNullOrWhitespaceOnlyString(username, "username");
            ParamValidator.CheckIsNotNull(password, "password");

            TokenResponse tokens;
            try
            {
                tokens = RequestTokens("grant_type=password&username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password.ConvertToUnsecureString()));
            }
            catch (AuthorizationException ex) when (ex.ServerError == AuthorizationServerError.InvalidGrant)
            {
                throw InvalidSignInException.CreateInvalidSignInException(ex);
            }
            catch (AuthorizationException ex) when (ex.ServerError == AuthorizationServerError.AccountLocked)
            {
                throw AccountLockoutException.CreateAccountLockoutException(ex);
            }

            StoreTokens(tokens);
            mSecureData.Username = username;
        }

        /// <summary>
        /// Trades the refresh token for new tokens. A refused refresh clears the tokens, so the
        /// state falls to SignedOut and the user signs in again.
        /// </summary>
        public void RefreshAccessToken()
        {
            string refreshToken = mSecureData.RefreshToken;
            if (refreshToken == null)
            {
                throw new AuthorizationException("There is no refresh token; sign in first.");
            }

            try
            {
                StoreTokens(RequestTokens("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(refreshToken)));
            }
            catch (AuthorizationException)
            {
                ClearTokens();
                throw;
            }
        }

        /// <summary>
        /// Clears the tokens and has the server revoke them. The client id and the user name stay.
        /// </summary>
        public void SignOut()
        {
            string token = mSecureData.RefreshToken ?? mSecureData.AccessToken;
            ClearTokens();
            if (token != null)
            {
                Send("POST", "v1/tokens/revoke", "token=" + Uri.EscapeDataString(token), ClientAuthorization());
            }
        }

        /// <summary>
        /// The state, with the authorization headers when signed in. A signed-in token is confirmed
        /// with the server; a refused token is cleared by the transaction, and the state read again
        /// (Error when the refusal cleared nothing).
        /// </summary>
        public AuthorizationState CheckAuthorization(out WebHeaderCollection webRequestAuthorizationHeaders)
        {
            webRequestAuthorizationHeaders = null;
            AuthorizationState authorizationState = AuthorizationState;
            if (authorizationState != AuthorizationState.SignedIn)
            {
                return authorizationState;
            }

            try
            {
                Send("GET", "v1/tokens/current", null, "Bearer " + mSecureData.AccessToken);
            }
            catch (AuthorizationException)
            {
                authorizationState = AuthorizationState;
                return authorizationState == AuthorizationState.SignedIn ? AuthorizationState.Error : authorizationState;
            }

            webRequestAuthorizationHeaders = WebRequestAuthorizationHeaders;
            return authorizationState;
        }

        public void DeleteAllData()
        {
            mSecureData.DeleteAll();
        }

        private static bool IsValidNow(DateTime? validEndDateTime)
        {
            return validEndDateTime == null || validEndDateTime.Value > DateTime.UtcNow;
        }

        private TokenResponse RequestTokens(string form)
        {
            return SerializationUtilities.Deserialize<TokenResponse>(Send("POST", "v1/tokens", form, ClientAuthorization()));
        }

        private string ClientAuthorization()
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(mSecureData.ClientId + ":" + mSecureData.ClientSecret));
        }

        private void StoreTokens(TokenResponse tokens)
        {
            DateTime now = DateTime.UtcNow;
            mSecureData.AccessToken = tokens.AccessToken;
            mSecureData.AccessTokenValidStartDateTime = now;
            mSecureData.AccessTokenValidEndDateTime = now.AddSeconds(tokens.ExpiresIn);
            mSecureData.RefreshToken = tokens.RefreshToken;
            mSecureData.RefreshTokenValidStartDateTime = tokens.RefreshToken == null ? (DateTime?)null : now;
            mSecureData.RefreshTokenValidEndDateTime = tokens.RefreshToken == null ? (DateTime?)null : now.AddSeconds(tokens.RefreshTokenExpiresIn);
        }

        private void ClearTokens()
        {
            mSecureData.AccessToken = null;
            mSecureData.AccessTokenValidStartDateTime = null;
            mSecureData.AccessTokenValidEndDateTime = null;
            mSecureData.RefreshToken = null;
            mSecureData.RefreshTokenValidStartDateTime = null;
            mSecureData.RefreshTokenValidEndDateTime = null;
        }

        /// <summary>
        /// Sends one request and returns the body of a success answer. A Bearer challenge goes to
        /// ApplicationHttpTransaction, an error JSON becomes an AuthorizationException (an unknown
        /// client also drops the stored registration), and a failure without either passes
        /// through as the WebException.
        /// </summary>
        private string Send(string method, string path, string form, string authorization)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(mAuthorizationServerBaseUri, path));
            request.Method = method;
            request.UserAgent = HttpUserAgent.Instance.Text;
            request.Accept = "application/json";
            if (authorization != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = authorization;
            }
            if (form != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(form);
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }

            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException webException) when (webException.Response is HttpWebResponse)
            {
                if (ApplicationHttpTransaction.HasAuthorizationFailureResponse(webException))
                {
                    new ApplicationHttpTransaction(mSecureData).HandleResponse(webException);
                }

                HttpWebResponse errorResponse = (HttpWebResponse)webException.Response;
                ServerErrorResponse error = null;
                try
                {
                    using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                    {
                        error = SerializationUtilities.Deserialize<ServerErrorResponse>(reader.ReadToEnd());
                    }
                }
                catch (Exception ex)
                {
                    Internal.Tracing.CustomTraceSource.Instance.Error(ex);
                }
                if (error == null || error.Error == null)
                {
                    throw;
                }
                AuthorizationServerError serverError = AuthorizationServerErrorParser.Parse(error.Error);
                if (serverError == AuthorizationServerError.InvalidClient)
                {
                    // The server no longer knows this client: its registration and tokens are
                    // dropped, so the next sign-in activates again.
                    ClearTokens();
                    mSecureData.ClientId = null;
                    mSecureData.ClientSecret = null;
                }
                throw AuthorizationException.CreateServerErrorException(errorResponse.StatusCode, error.Error, serverError, error.ErrorDescription, error.ErrorReason, error.ErrorReasonDetail, webException);
            }
        }
    }
}
