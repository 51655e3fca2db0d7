/*
 * Wraps two AuthorizationClient objects that share one server base URI and one app token and turns
 * their calls into SignUpReturnCode results for the app's sign-up and sign-in flow. The
 * constructor reads the URI and token from INI values and falls back to AuthSettings defaults when
 * an INI value is missing. _authClient serves user sign-in, session state, token refresh,
 * activation and sign-out, while _credentialsGrantClient, built with the ImplicitCredentials grant
 * type, is used to get headers for sign-up. Most public operations catch exceptions and map them
 * through shared helpers: ParseAuthExceptionCode for server errors, HandleWebExceptionForOAuthAPIs
 * and ParseWebExceptionCode for network failures, and HandleExceptionForOAuthAPIs for anything
 * else.
 */
using System;
using System.Net;
using System.Security;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using Intuit.Spc.Authorization;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Services.Authentication.Resources.Strings;


namespace Intuit.Dalvevik.Services.Authentication
{ 

    /// <summary>
    /// OAuth implementation  Class for Intuit Service
    /// </summary>
    /// Version 2.0
    /// 
    class OAuth2Service : IOAuthServices
    {

        /// <summary>
        /// Client for the signed-in user's session: state checks, header retrieval, sign-in with
        /// credentials, refresh, activation, sign-out and stored username.
        /// </summary>
        AuthorizationClient _authClient;
        /// <summary>
        /// Second client that differs from _authClient only in using the ImplicitCredentials grant
        /// type; only GetAuthTokenForSignUp and DeactivateAPI use it.
        /// </summary>
        AuthorizationClient _credentialsGrantClient;

        /// <summary>
        /// Any failure here, whether resolving IAuth or building the Uri, propagates out of the
        /// constructor, so no instance exists without both clients.
        /// </summary>
        public OAuth2Service()
        {
            Quicken.Interface.App.IAuth coreAuthInterface = IoC.Resolve<Quicken.Interface.App.IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
            // The INI value wins; a null or empty value falls back to the
            // AuthorizationServerBaseUrl setting.
            string autherizationUri = coreAuthInterface.GetINIValue(AuthenticationResources.INI_File_BullseyeURL, AuthenticationResources.INI_SectionIAM, AuthenticationResources.INI_KeyAuthServerBaseURL);
            if (string.IsNullOrEmpty(autherizationUri))
            {
                autherizationUri = (string)AuthSettings.Default["AuthorizationServerBaseUrl"];
            }
            // The Uri constructor throws on a null or malformed string, so at least one of the two
            // sources must hold a valid absolute URL.
            Uri authServerBaseUri = new Uri(autherizationUri);

            //Fetch AppToken
            string AppTokenValue = coreAuthInterface.GetINIValue(AuthenticationResources.INI_File_BullseyeURL, AuthenticationResources.INI_SectionIAM, AuthenticationResources.INI_KeyAppToken);
            // As with the URI, a non-empty INI token takes precedence and GetAppToken supplies the
            // default.
            if (string.IsNullOrEmpty(AppTokenValue))
            {
                AppTokenValue = GetAppToken();
            }
            // Both clients keep their data per user on the local system and talk to the same
            // server with the same token.
            _authClient = new AuthorizationClient(DataStorageScope.PerUserLocalSystem, authServerBaseUri, AppTokenValue);
            _credentialsGrantClient = new AuthorizationClient(DataStorageScope.PerUserLocalSystem, authServerBaseUri, AppTokenValue, AuthorizationGrantType.ImplicitCredentials);
        }

        /// <summary>
        /// Returns the AppToken_US application setting; the cast throws if the setting holds a
        /// non-string value.
        /// </summary>
        private string GetAppToken()
        {
            return (string)AuthSettings.Default["AppToken_US"];
        }

        /// <summary>
        /// Return the AuthToken in case of respective Scenarios
        /// Scenario => Just After Signout, Session timeout, Changepassword success
        /// </summary>
        /// <param name="AuthWebHeaders">OUT: Authorization web headers</param>
        /// <returns>SignUpResponse object in case of authentication success and fail.</returns>
        public Quicken.Interface.App.SignUpResponse GetAuthTokenForSignUp(out WebHeaderCollection AuthWebHeaders)
        {
            Quicken.Interface.App.SignUpResponse responseObj = new Quicken.Interface.App.SignUpResponse();
            // Set up front so the out parameter stays null on every path that does not reach a
            // successful SignIn.
            AuthWebHeaders = null; 
            // Ref Intuit Auth Documention
            if (_credentialsGrantClient.AuthorizationState == AuthorizationState.Unauthorized)
            {
                try
                {
                    _credentialsGrantClient.Activate();
                    responseObj.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
                }
                catch (AuthorizationException e)
                {
                    // Server-side authorization errors become an interface return code; see
                    // ParseAuthExceptionCode for the mapping.
                    responseObj.ResponseCodeEnum = ParseAuthExceptionCode(e.ServerError);
                }
                catch (WebException we)
                {
                    // Network failures are replaced by a full response object built from the HTTP
                    // status and body, discarding the object created above.
                    responseObj = HandleWebExceptionForOAuthAPIs(we);
                }
                catch (Exception ex)
                {
                    responseObj = HandleExceptionForOAuthAPIs(ex);
                }
            }
            else
            {
                responseObj.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
            }

            // The sign-in stage runs only when activation succeeded or was skipped, so a failed
            // activation returns its error code with null headers.
            if (responseObj.ResponseCodeEnum == Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS)
            {
                try
                {
                    // The argument-less SignIn relies on the implicit credentials grant, so no
                    // username or password is needed here.
                    _credentialsGrantClient.SignIn();
                    // Headers are copied only after SignIn returns, so a failing SignIn leaves
                    // AuthWebHeaders null.
                    AuthWebHeaders = _credentialsGrantClient.WebRequestAuthorizationHeaders;
                    responseObj.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
                }
                catch (AuthorizationException e)
                {
                    responseObj.ResponseCodeEnum = ParseAuthExceptionCode(e.ServerError);
                }
                catch (WebException we)
                {
                    responseObj = HandleWebExceptionForOAuthAPIs(we);
                }
                catch (Exception ex)
                {
                    responseObj = HandleExceptionForOAuthAPIs(ex);
                }
            }
            return responseObj;
        }

        /// <summary>
        /// Check if the session is in valid stage or not
        /// </summary>
        /// <returns>bool {true: If the session is valid ; false: If the session is invalid}</returns>
        /// <Remark>
        /// This function only returns false after SignOut or when unauthorize User is trying to authorize
        /// </Remark>
        public bool IsSessionValid()
        {
            // Only SignedIn counts as valid; Unknown, which GetAuthorizationState returns after a
            // caught failure, also yields false.
            return GetAuthorizationState() == AuthorizationState.SignedIn;
        }

        /// <summary>
        /// Gets the auth state.
        /// </summary>
        /// <returns></returns>
        public AuthorizationState GetAuthorizationState()
        {
            // Unknown is kept when the caught AuthorizationException has another inner cause;
            // exceptions of other types are not caught here and reach the caller.
            AuthorizationState state = AuthorizationState.Unknown;

            try
            {
                state = _authClient.AuthorizationState;
            }
            catch (AuthorizationException authEx)
            {
                // Comparing the full type name matches only an inner exception of exactly
                // System.UnauthorizedAccessException, not subclasses; in that case the user sees
                // the error dialog.
                if (authEx.InnerException != null && authEx.InnerException.GetType().FullName.CompareTo("System.UnauthorizedAccessException") == 0)
                {
                    state = AuthorizationState.Unknown;
                    DisplayAuthError();
                }
            }

            return state;
        }

        /// <summary>
        /// Gets the authentication header token.
        /// </summary>
        /// <returns></returns>
        public WebHeaderCollection GetAuthHeaderToken()
        {
            // Returns whatever headers the client holds without checking state first; exceptions
            // from the client propagate.
            return _authClient.WebRequestAuthorizationHeaders;
        }

        /// <summary>
        /// Parse the Signin\signup error code to interface Error
        /// </summary>
        /// <param name="AuthError"></param>
        /// <returns></returns>
        private Quicken.Interface.App.SignUpReturnCode ParseAuthExceptionCode(AuthorizationServerError AuthError)
        {
            Quicken.Interface.App.SignUpReturnCode AuthReturn;
            // Several server errors share one result: AccessBlocked and InsufficientPermissions
            // both give AUTH_FAIL_ACCESS_DENIED, AccountLocked gives AUTH_FAIL_EMAIL_AUTH_FAILED,
            // and every other value, including ones added to the enum later, gives
            // AUTH_FAIL_INVALID_APP.
            switch (AuthError)
            {
                case AuthorizationServerError.AccessBlocked:
                case AuthorizationServerError.InsufficientPermissions:
                    AuthReturn = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_ACCESS_DENIED;
                    break;
                case AuthorizationServerError.AccountLocked:
                    AuthReturn = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_EMAIL_AUTH_FAILED;
                    break;
                default:
                    AuthReturn = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_INVALID_APP;
                    break;
            }
            return AuthReturn;
        }

        /// <summary>
        /// Refresh the Auth token. API calls _authClient.RefreshAccessToken();
        /// </summary>
        /// <returns>SignUpReturnCode error code</returns>
        public Quicken.Interface.App.SignUpReturnCode RefreshAccessTokenAPI()
        {
            // Same pattern as ActivateAPI, SignOutUserAPI and DeactivateAPI: success returns
            // AUTH_SUCCESS, and each failure is reduced to just the return code of the matching
            // helper.
            try
            {
                _authClient.RefreshAccessToken();
                return Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
            }
            catch (AuthorizationException authEx)
            {
                return ParseAuthExceptionCode(authEx.ServerError);
            }
            catch (WebException webEx)
            {
                return HandleWebExceptionForOAuthAPIs(webEx).ResponseCodeEnum;
            }
            catch (Exception ex)
            {
                return HandleExceptionForOAuthAPIs(ex).ResponseCodeEnum;
            }
        }

        /// <summary>
        /// Active the authorization state
        /// </summary>
        /// <returns>SignUpReturnCode error code</returns>
        public Quicken.Interface.App.SignUpReturnCode ActivateAPI()
        {
            try
            {
                _authClient.Activate();
                return Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
            }
            catch (AuthorizationException authEx)
            {
                return ParseAuthExceptionCode(authEx.ServerError);
            }
            catch (WebException webEx)
            {
                return HandleWebExceptionForOAuthAPIs(webEx).ResponseCodeEnum;
            }
            catch (Exception ex)
            {
                return HandleExceptionForOAuthAPIs(ex).ResponseCodeEnum;
            }
        }

        /// <summary>
        /// Does the signOut action   
        /// </summary>
        /// <returns>SignUpReturnCode error code</returns>
        public Quicken.Interface.App.SignUpReturnCode SignOutUserAPI()
        {
            try
            {
                _authClient.SignOut();
                return Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
            }
            catch (AuthorizationException authEx)
            {
                return ParseAuthExceptionCode(authEx.ServerError);
            }
            catch (WebException webEx)
            {
                return HandleWebExceptionForOAuthAPIs(webEx).ResponseCodeEnum;
            }
            catch (Exception ex)
            {
                return HandleExceptionForOAuthAPIs(ex).ResponseCodeEnum;
            }
        }

        /// <summary>
        /// Deactivate for the user
        /// </summary>
        /// <returns>SignUpReturnCode error code</returns>
        public Quicken.Interface.App.SignUpReturnCode DeactivateAPI()
        {
            try
            {
                // Clears stored data for both clients; if the first call throws, the second
                // client's data is not deleted.
                _authClient.DeleteAllData();
                _credentialsGrantClient.DeleteAllData();
                return Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
            }
            catch (AuthorizationException authEx)
            {
                return ParseAuthExceptionCode(authEx.ServerError);
            }
            catch (WebException webEx)
            {
                return HandleWebExceptionForOAuthAPIs(webEx).ResponseCodeEnum;
            }
            catch (Exception ex)
            {
                return HandleExceptionForOAuthAPIs(ex).ResponseCodeEnum;
            }
        }

        /// <summary>
        /// Get The Recently signedIn UserName
        /// </summary>
        /// <param name="UserName">OUT: UserName</param>
        /// <returns></returns>
        public bool GetRecentUserName(out string UserName)
        {
            UserName = null;
            // HasUsername is read twice, once to decide whether to copy the name and once for the
            // return value.
            if (_authClient.HasUsername)
            {
                UserName = _authClient.Username;
            }
            return _authClient.HasUsername;
        }

        /// <summary>
        /// Signin user to Intuit Authentication Sessions
        /// </summary>
        /// <param name="username">Intuit username</param>
        /// <param name="password">String password</param>
        /// <returns></returns>
        public Quicken.Interface.App.SignUpResponse SignInUser(string username, SecureString password)
        {
            Quicken.Interface.App.SignUpResponse responseObj = new Quicken.Interface.App.SignUpResponse();
            try
            {
                // Unlike GetAuthTokenForSignUp, this signs in directly with the given credentials
                // and does not activate first.
                _authClient.SignIn(username, password);
                responseObj.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_SUCCESS;
            }
            catch (AuthorizationException e)
            {
                responseObj.ResponseCodeEnum = ParseAuthExceptionCode(e.ServerError);                
            }
            catch (WebException we)
            {
                responseObj = HandleWebExceptionForOAuthAPIs(we);                
            }
            catch (Exception ex)
            {
                responseObj = HandleExceptionForOAuthAPIs(ex);
            }
            return responseObj;
        }

        /// <summary>
        /// Get authorization State
        /// </summary>
        /// <param name="authorizationHeaders"></param>
        /// <returns>AuthorizationState object</returns>
        public AuthorizationState CheckAuthorizationAPI(out WebHeaderCollection authorizationHeaders)
        {
            try
            {
                // Failures never propagate from here: every exception is logged, headers are set
                // to null and Unknown is returned.
                return _authClient.CheckAuthorization(out authorizationHeaders);
            }
            catch (AuthorizationException authEx)
            {
                // AuthorizationException is logged with its full ToString, including the inner
                // exception and stack trace, while other exceptions below log only their message.
                IoC.Resolve<Quicken.Interface.ErrorReport.IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(authEx.ToString(), Quicken.Interface.ErrorReport.logType.LOG_TYPE_ERROR);
                authorizationHeaders = null;
                if (authEx.InnerException != null && authEx.InnerException.GetType().FullName.CompareTo("System.UnauthorizedAccessException") == 0)
                {
                    DisplayAuthError();
                }
                return AuthorizationState.Unknown;               
            }
            catch (Exception ex)
            {
                IoC.Resolve<Quicken.Interface.ErrorReport.IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, Quicken.Interface.ErrorReport.logType.LOG_TYPE_ERROR);
                authorizationHeaders = null;
                return AuthorizationState.Unknown;         
            }
        }

        /// <summary>
        /// Parse the web request and exceptions
        /// </summary>
        /// <param name="StatusCode">StatusCode of web call</param>
        /// <param name="response">Response from server as string</param>
        /// <returns>SignUpResponse object</returns>
        public Quicken.Interface.App.SignUpResponse ParseWebExceptionCode(WebExceptionStatus StatusCode, string response = null)
        {
            Quicken.Interface.App.SignUpResponse SignUp = new Quicken.Interface.App.SignUpResponse();

            // ProtocolError means the server answered with an error status, so its body may carry
            // a JSON SignUpResponse describing the failure.
            if (StatusCode == WebExceptionStatus.ProtocolError)
            {
                // A protocol error with no readable body maps to AUTH_FAIL_NOT_ON_NETWORK.
                if (string.IsNullOrEmpty(response))
                {
                    SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_NOT_ON_NETWORK;
                }
                else
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Quicken.Interface.App.SignUpResponse));
                    Stream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(response));
                    {
                        try
                        {
                            // The deserialized object replaces the default one, so its
                            // ResponseMessage and other fields come from the server.
                            SignUp = (Quicken.Interface.App.SignUpResponse)serializer.ReadObject(stream);
                            try
                            {
                                // The string must name a SignUpReturnCode member, for example
                                // AUTH_FAIL_ACCESS_DENIED; a null or unknown name falls to the
                                // inner catch and becomes AUTH_FAIL_INVALID_APP.
                                SignUp.ResponseCodeEnum = (Quicken.Interface.App.SignUpReturnCode)Enum.Parse(typeof(Quicken.Interface.App.SignUpReturnCode), SignUp.ResponseCodeString);
                            }
                            catch
                            {
                                SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_INVALID_APP;
                            }
                        }
                        catch
                        {
                            // Reached when the body is not valid JSON for SignUpResponse; the
                            // fixed message replaces whatever the server sent.
                            SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_INVALID_RESPONSE;
                            SignUp.ResponseMessage = "Invalid Response";
                        }
                    }
                }
            }
            else if (StatusCode == WebExceptionStatus.NameResolutionFailure)
            {
                // Status values other than these three all map to AUTH_FAIL_INVALID_APP.
                SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_CAN_NOT_RESOLVE_HOST;
            }
            else if (StatusCode == WebExceptionStatus.Timeout)
            {
                SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_CONNECTION_TIMEDOUT;
            }
            else
            {
                SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_INVALID_APP;
            }
            return SignUp;
        }

        /// <summary>
        /// Handle Web exception for OAuth Services API`s
        /// </summary>
        /// <param name="we"></param>
        /// <returns></returns>
        public Quicken.Interface.App.SignUpResponse HandleWebExceptionForOAuthAPIs(WebException we)
        {
            string response = null;
            if (we.Response != null)
            {
                // The error body is read only when the exception carries a response, so a protocol
                // error without a response ends as AUTH_FAIL_NOT_ON_NETWORK.
                StreamReader sr = new StreamReader(we.Response.GetResponseStream());
                response = sr.ReadToEnd();
                sr.Close();
            }
            return ParseWebExceptionCode(we.Status, response);
        }

        /// <summary>
        /// Parse the request and exceptions
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public Quicken.Interface.App.SignUpResponse HandleExceptionForOAuthAPIs(Exception e)
        {
            Quicken.Interface.App.SignUpResponse SignUp = new Quicken.Interface.App.SignUpResponse();
            // Case-insensitive substring test: a message such as "Proxy authentication required"
            // gives AUTH_FAIL_CAN_NOT_RESOLVE_HOST, and any other message gives
            // AUTH_FAIL_INVALID_APP.
            if (e.Message.IndexOf("proxy", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_CAN_NOT_RESOLVE_HOST;
            }
            else
            {
                SignUp.ResponseCodeEnum = Quicken.Interface.App.SignUpReturnCode.AUTH_FAIL_INVALID_APP;
            }
            return SignUp;
        }

        /// <summary>
        /// Display authorization client issue error. First instance of _authClient.AuthorizationState
        /// call may fail due to files in the user's isolated storage.
        /// Interim solution - delete all these files.
        /// </summary>
        public void DisplayAuthError()
        {
            // Shows a modal dialog, so the calling thread blocks until the user presses OK;
            // GetAuthorizationState and CheckAuthorizationAPI call it from their catch blocks.
            System.Windows.Forms.MessageBox.Show("Unknown error is occurred during authorization. Please try again.\n\nOR\n\nTry following action items to solve the issue:\n1. Delete all files from IsolatedStorage folder present at path [C:\\Users\\<user>\\AppData\\Local\\IsolatedStorage]\n2. Check you have admin rights on this system.\n\nIf issue still persist, contact Support and provide the DotNetLoger.log and IntuitAuthLog.txt files.", "Authorize Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

}
