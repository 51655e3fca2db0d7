using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Helpers;
using Intuit.Dalvevik.Quicken.Interface.IniReader;
using Intuit.Dalvevik.Quicken.Interface.Net;
using Intuit.Dalvevik.Service.Authentication;
using Intuit.Dalvevik.Services.Authentication.Resources.Strings;
using Intuit.Spc.Authorization;
using Newtonsoft.Json;
using WebResponse = Intuit.Dalvevik.Quicken.Interface.Net.WebResponse;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// IsSignedIn is cleared, set and read across several methods within one
    /// RequestAuthHeadersManaged call, so that sequence depends on no other call on the same
    /// instance touching the flag in between.
    /// </summary>
    public class AuthenticationServices : IAuthenticationServices
    {
        /// <summary>
        /// The only member is OAuthVersion2; the OAuthVersion setter maps it to an OAuth2Service
        /// registration and throws ArgumentException for any other value, such as one cast from an
        /// int.
        /// </summary>
        public enum OAuthAPIVersion
        {
            OAuthVersion2
        }

        /// <summary>
        /// Signature of GetAuthStateDone handlers; the AuthEventArgs they receive carry the
        /// caller's data plus the TargetAuthState at which the flow stopped.
        /// </summary>
        public delegate void AuthStateHandler(object sender, AuthEventArgs e);

        /// <summary>
        /// Relative path, starting with a backslash, that is appended to the CommonApplicationData
        /// folder to locate the INI file holding the SSO provider id and connection id.
        /// </summary>
        private const string TaxOptimizerIniFile = @"\Intuit\Quicken\Inet\Common\Localweb\TaxOptimizer\TaxOptimizer.ini";
        /// <summary>
        /// Password kept for the session behind CurrentPassword; UpdateUserInfoExternal refuses to
        /// run while it is null, and EndUpdateSession empties it after a password change.
        /// </summary>
        private System.Security.SecureString currentPassword;
        private OAuthAPIVersion selectedOAuthVersion;
        private readonly CultureInfo currentUiCulture;

        public SecureString CurrentPassword
        {
            get { return currentPassword; }
            set { currentPassword = value; }
        }

        /// <summary>
        /// Set false at the start of RequestAuthHeadersManaged and true only by AfterSignIn, so
        /// once the flow returns it tells whether sign-in finished synchronously during that call.
        /// </summary>
        private bool IsSignedIn { get; set; }

        public OAuthAPIVersion OAuthVersion
        {
            get { return selectedOAuthVersion; }
            // Setting this, even to its current value, registers a new OAuth2Service under the key
            // that every IOAuthServices lookup in this class resolves, so all later calls go to
            // that new instance.
            set
            {
                selectedOAuthVersion = value;

                switch (selectedOAuthVersion)
                {
                    case OAuthAPIVersion.OAuthVersion2:
                        IoC.Register<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices", new OAuth2Service());
                        break;

                    default:
                        throw new ArgumentException("Invalid OAuth version");
                }
            }
        }

        /// <summary>
        /// Holds the last SignInUser result; InitializeLastResponseCode resets it to NotSet so
        /// GetUserInfoExternal and GetAttribute can tell whether a sign-in attempt happened during
        /// their own header request.
        /// </summary>
        private SignUpResponse LastResponseCode { get; set; }

        public AuthenticationServices()
        {
            IsSignedIn = false;
            // The trace level is set to Verbose each time an instance is constructed.
            Logger.TraceSourceLevels = SourceLevels.Verbose;
            // The UI culture is captured once, from the constructing thread; AddAuthHeaders
            // derives the locale and country headers from it, so later culture changes on any
            // thread do not reach those headers.
            currentUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            InitializeLastResponseCode();
        }

        /// <summary>
        /// Raised when the flow needs the user to sign up or sign in; with no subscriber,
        /// RequestAuthHeaders simply returns and RequestAuthHeadersManaged reports no headers.
        /// </summary>
        public event AuthStateHandler GetAuthStateDone;

        /// <summary>
        /// Logs a JSON message with credential-like values replaced by asterisks, for bodies that
        /// can carry passwords, answers or attribute values. The pattern needs the quoted key, the
        /// colon, an optional opening bracket and a non-empty quoted value to be adjacent with no
        /// whitespace between them; otherwise the text passes through unmasked.
        /// </summary>
        private void ConnLogAddSafe(string message, short severity)
        {
            //Regex to search for "currentPassword" | "password" | "answer" | "value" within JSON.  Also handles the value being in an array.
            string re = "(\\\")(currentPassword|password|answer|value)\\1:(\\[?)\\1([^\\\"]+)\\1(\\]?)";
            // Example: {"password":"abc"} becomes {"password":"*****"}, and {"answer":["x"]}
            // becomes {"answer":"*****"} because the replacement drops the captured brackets; keys
            // other than the four listed are left unchanged.
            string maskedMessage = Regex.Replace(message, re, "\"$2\":\"*****\"");

            IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").AddConnLogMsg(maskedMessage, severity, "Authentication");
        }

        /// <summary>
        /// Writes to the same Authentication log category as ConnLogAddSafe but with no masking, so
        /// anything passed here appears verbatim in the log.
        /// </summary>
        private void ConnLogAdd(string message, short severity)
        {
            IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").AddConnLogMsg(message, severity, "Authentication");
        }

        /// <summary>
        /// Assigns a fresh NotSet response with no message instead of editing the old one, so a
        /// SignUpResponse already returned to a caller is not changed.
        /// </summary>
        private void InitializeLastResponseCode()
        {
            var responseCode = new SignUpResponse(SignUpReturnCode.NotSet);
            responseCode.ResponseMessage = null;
            LastResponseCode = responseCode;
        }

        /// <summary>
        /// Clear empties the password's characters but keeps the SecureString object, so
        /// CurrentPassword stays non-null and UpdateUserInfoExternal's null check still passes
        /// afterwards, now with an empty value.
        /// </summary>
        public void EndUpdateSession()
        {
            if (currentPassword != null)
            {
                currentPassword.Clear();
            }
        }

        /// <summary>
        /// The URL getters below share one rule: a non-empty value from the INI file's IAM section
        /// wins, and a null or empty one falls back to the AuthSettings default. Most REST calls in
        /// this class build their address on this base.
        /// </summary>
        public string GetIUSServerBaseURL()
        {
			IAuth authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

			string ius_ServerBaseURL = authService.GetINIValue(
										AuthenticationResources.INI_File_BullseyeURL,
										AuthenticationResources.INI_SectionIAM,
										AuthenticationResources.INI_KeyIUS_ServerBaseURL);

			if (string.IsNullOrEmpty(ius_ServerBaseURL))
			{
				ius_ServerBaseURL = (string)AuthSettings.Default["IUS_ServerBaseURL"];
			}

			return ius_ServerBaseURL;
        }

		/// <summary>
		/// Same INI-then-settings rule, applied to the hosted UI base URL.
		/// </summary>
		public string GetIUS_HostedUI_ServerBaseURL()
		{
			IAuth authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

			string ius_HostedUI_ServerBaseURL = authService.GetINIValue(
										AuthenticationResources.INI_File_BullseyeURL,
										AuthenticationResources.INI_SectionIAM,
										AuthenticationResources.INI_KeyIUS_HostedUI_ServerBaseURL);

			if (string.IsNullOrEmpty(ius_HostedUI_ServerBaseURL))
			{
				ius_HostedUI_ServerBaseURL = (string)AuthSettings.Default["IUS_HostedUI_ServerBaseURL"];
			}

			return ius_HostedUI_ServerBaseURL;
		}

        /// <summary>
        /// Base for both survey calls; GetSurveyInfo and UpdateSurveyInfo append a settings path
        /// that carries a {0} placeholder for the survey id.
        /// </summary>
        private string GetSurveyServerBaseUrl()
        {
			IAuth authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

			string survey_ServerBaseURL = authService.GetINIValue(
										AuthenticationResources.INI_File_BullseyeURL,
										AuthenticationResources.INI_SectionIAM,
										AuthenticationResources.INI_KeySurveyServerBaseURL);

			if (string.IsNullOrEmpty(survey_ServerBaseURL))
			{
				survey_ServerBaseURL = (string)AuthSettings.Default["Survey_ServerBaseURL"];
			}

			return survey_ServerBaseURL;
        }

        /// <summary>
        /// Returned as the full address for RegisterUserForCanada, which appends no path to it.
        /// </summary>
        private string GetCanadaRegistrationServerUrl()
        {
			IAuth authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

			string can_Reg_URL = authService.GetINIValue(
										AuthenticationResources.INI_File_BullseyeURL,
										AuthenticationResources.INI_SectionIAM,
										AuthenticationResources.INI_KeyCanRegURL);

			if (string.IsNullOrEmpty(can_Reg_URL))
			{
				can_Reg_URL = (string)AuthSettings.Default["CanadaRegistrationUrl"];
			}

			return can_Reg_URL;
		}

        /// <summary>
        /// Reads a flag from the IAM section with no settings fallback.
        /// </summary>
        private bool Survey_IsTestData()
        {
			IAuth authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

			string survey_IsTestData = authService.GetINIValue(
										AuthenticationResources.INI_File_BullseyeURL,
										AuthenticationResources.INI_SectionIAM,
										AuthenticationResources.INI_KeySurvey_IsTestData);

			bool bIsTestData;
			// bool.TryParse leaves false for a missing value or anything but true in some letter
			// case, with surrounding whitespace ignored; only a value such as true or TRUE makes
			// UpdateSurveyInfo add the traffic-type header.
			bool.TryParse(survey_IsTestData, out bIsTestData);
			return bIsTestData;
		}

        public string GetIUSUsernameRecoveryURL(string eMail = null)
        {
            return (string)AuthSettings.Default["IUS_UsernameRecoveryURL"];
        }

        /// <summary>
        /// With userId null the setting is returned unchanged; otherwise the id is appended as a
        /// username query parameter exactly as given, e.g. a setting ending in /recover and id
        /// user1 gives /recover?username=user1.
        /// </summary>
        public string GetIUSPasswordRecoveryURL(string userId = null)
        {
            var url = (string)AuthSettings.Default["IUS_PasswordRecoveryURL"];

            if (userId != null)
            {
                url = url + "?username=" + userId;
            }

            return url;
        }

        /// <summary>
        /// A staging URL from the INI log upload section, when non-empty, overrides the production
        /// URL from AuthSettings.
        /// </summary>
        public string GetMintLogUploadAPIURL()
        {
            IAuth authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            string log_UploadURL = authService.GetINIValue(
                                        AuthenticationResources.INI_File_BullseyeURL,
                                        AuthenticationResources.INI_SectionLogUploadTool,
                                        AuthenticationResources.INI_KeyMintLogUploadAPIStagingURL);

            if (string.IsNullOrEmpty(log_UploadURL))
            {
                log_UploadURL = (string)AuthSettings.Default["MintLogUploadAPIProductionURL"];
            }

            return log_UploadURL;
        }

        /// <summary>
        /// Creates an account: obtains a sign-up token from the OAuth service, POSTs the serialized
        /// request and, on HTTP 200, signs the new user in through whatever IAuthenticationServices
        /// the container returns. The request body goes through the masking logger because it
        /// carries the password.
        /// </summary>
        public SignUpResponse SignUpUser(SignUpRequest signUpRequestObj)
        {
            ConnLogAdd("Entering SignUpUser", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            // When offline no token is requested; the method returns
            // HttpStatusNoInternetConnection without further network use.
            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint { Address = GetIUSServerBaseURL() + (string)AuthSettings.Default["IUS_PostSignUpURL"] };

                endpoint.BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = "POST",
                    Timeout = 30000,
                    Headers = new BasicHttpBindingTypeHeaders
                    {
                        ContentType = "application/json"
                    }
                };

                WebHeaderCollection authHeaders;
                // A sign-up token is used because the user has no session yet; any result other
                // than HttpStatusOk is returned as is, before the request is sent.
                SignUpResponse signUpResponse = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthTokenForSignUp(out authHeaders);
                if (signUpResponse.ResponseCodeEnum != SignUpReturnCode.HttpStatusOk)
                {
                    return signUpResponse;
                }

                // Adds the locale, country, offering and transaction headers to the token headers
                // before they are flattened into key:value strings for the binding.
                AddAuthHeaders(ref authHeaders);
                endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders);

                var webResponse = new WebResponse();

                string strFormattedData = signUpRequestObj.Serialize();
                ConnLogAddSafe(strFormattedData, (short)TraceEventType.Information);
                WebResult httpRsp = webResponse.GetPostResponse(endpoint, strFormattedData, Encoding.UTF8);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd("Response" + httpRsp.Response, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    // The comparison treats StatusCode as holding either an HTTP status number
                    // cast into WebExceptionStatus or a network error value; every call below uses
                    // the same test.
                    response.ResponseCodeEnum = SignUpReturnCode.Success;
                    // The returned value of this sign-in is discarded, so Success reflects only
                    // the account creation; the plain password is wrapped into a SecureString for
                    // it.
                    IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices")
                            .SignInUser(signUpRequestObj.Username, ConvertStringToSecureString(signUpRequestObj.Password));
                }
                else
                {
                    // Every non-200 status, network errors included, is turned into a response by
                    // the OAuth service's ParseWebExceptionCode, which also receives the body.
                    response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
                }
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// Looks up the username for a user id with a GET on the users path followed by /id. The
        /// out username stays null unless a 200 body parses and carries a non-empty Username.
        /// </summary>
        public SignUpResponse GetUsernameFromUserID(string userId, out string username)
        {
            ConnLogAdd("Entering GetUsernameFromUserID", (short)TraceEventType.Information);

            var response = new SignUpResponse();
            username = null;

            if (string.IsNullOrEmpty(userId))
            {
                // A null or empty id is rejected before the connectivity check or any token
                // request.
                response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionMissingUserId;
                return response;
            }

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint { Address = GetIUSServerBaseURL() + (string)AuthSettings.Default["IUS_PostSignUpURL"] };

                endpoint.Address = endpoint.Address + "/" + userId;
                endpoint.BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = "GET",
                    Timeout = 30000,
                    Headers = new BasicHttpBindingTypeHeaders
                    {
                        ContentType = "application/json"
                    }
                };

                WebHeaderCollection authHeaders;
                SignUpResponse signUpResponse = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthTokenForSignUp(out authHeaders);
                if (signUpResponse.ResponseCodeEnum != SignUpReturnCode.HttpStatusOk)
                {
                    return signUpResponse;
                }

                AddAuthHeaders(ref authHeaders);
                endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders);

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetResponse(endpoint);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd("Response" + httpRsp.Response, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    //Extract username from JSON in the response body
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SignUpRequest));
                    MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));

                    try
                    {
                        var signUpRequest = (SignUpRequest)serializer.ReadObject(stream);
                        // A body that parses but has an empty Username sets neither the username
                        // nor a code, so the response keeps the code a new SignUpResponse starts
                        // with.
                        if (string.IsNullOrEmpty(signUpRequest.Username) == false)
                        {
                            username = signUpRequest.Username;
                            response.ResponseCodeEnum = SignUpReturnCode.Success;
                        }
                    }
                    catch
                    {
                        // Any deserialization exception is reported as an invalid response, and
                        // the fixed message replaces the body stored earlier.
                        response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                        response.ResponseMessage = "Invalid Response";
                    }
                }
                else
                {
                    response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
                }
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// Answers whether the user still lacks an active grant for the configured offering,
        /// leaning towards true: a missing user id, no headers, being offline, a non-200 status, an
        /// unparsable body or no matching grant all give true. False needs a 200 response listing a
        /// grant whose OfferingID equals GetOfferingID.
        /// </summary>
        public bool NeedToCreateGrantForQuicken(string userId)
        {
            ConnLogAdd("Entering NeedToCreateGrantForQuicken", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            // Return true if the user id is null. This should never actually happen since we call up create a user id when we first sign up. 
            // We don't want to return any other value or it will prevent the user from going forward
            if (string.IsNullOrEmpty(userId))
            {
                return true;
            }

            bool needToCreateGrant = true;

            if (IsConnectedToInternet())
            {
                // The query already filters by offering id and ACTIVE status, and the loop below
                // still checks each grant's OfferingID; e.g. one grant carrying the same id as
                // GetOfferingID stops the loop and yields false.
                var endpoint = new Endpoint
                {
					Address = GetIUSServerBaseURL() + "/v1/users/" + userId + "/grants?offeringId=" + GetOfferingID() + "&status=ACTIVE",
                    BasicHttpBinding = new BasicHttpBindingType
                    {
                        Method = "GET",
                        Timeout = 30000,
                        Headers = new BasicHttpBindingTypeHeaders
                        {
                            ContentType = "application/json"
                        }
                    }
                };

                WebHeaderCollection authHeaders;
                // Uses the managed flow without restarting the session; if sign-in does not finish
                // synchronously the headers stay null and the method answers true.
                RequestAuthHeadersManaged(out authHeaders);
                if (authHeaders == null)
                {
                    return true;
                }

                endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders);

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetResponse(endpoint);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd(httpRsp.Response, (short)TraceEventType.Information);
                }

                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    try
                    {
                        //Deserialize the response into a C# object
                        var grantResourceRoot = JsonConvert.DeserializeObject<GrantResourceRoot>(httpRsp.Response);

                        // A body with no grant array makes the foreach throw, which the catch
                        // turns into the default true.
                        foreach (GrantResource grantResource in grantResourceRoot.grant)
                        {
                            //Loop through each of the grants
                            if (!string.IsNullOrEmpty(grantResource.OfferingID))
                            {
                                // String.CompareTo compares with the current culture's rules; a
                                // result of 0 counts as the same offering.
                                if (grantResource.OfferingID.CompareTo(GetOfferingID()) == 0)
                                {
                                    //If the user has an active Grant and Quicken Offering ID, they dont need to create one
                                    needToCreateGrant = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        return needToCreateGrant;
                    }
                }
            }

            return needToCreateGrant;
        }

        /// <summary>
        /// Creates a grant for the user with a POST to /v1/grants and returns the new GrantID
        /// through the out parameter, which stays null on every failure path.
        /// </summary>
        public SignUpResponse CreateGrant(string userId, out string grantId)
        {
            ConnLogAdd("Entering CreateGrant", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            grantId = null;

            // A null or empty id is rejected before the grant body is built or anything is sent.
            if (string.IsNullOrEmpty(userId))
            {
                response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionMissingUserId;
                return response;
            }

            var grantResource = new GrantResource
            {
                AuthID = userId
            };

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint
                {
					Address = GetIUSServerBaseURL() + "/v1/grants",
                    BasicHttpBinding = new BasicHttpBindingType
                    {
                        Method = "POST",
                        Timeout = 30000,
                        Headers = new BasicHttpBindingTypeHeaders
                        {
                            ContentType = "application/json"
                        }
                    }
                };

                WebHeaderCollection authHeaders;
                RequestAuthHeadersManaged(out authHeaders);
                if (authHeaders == null)
                {
                    // Missing headers are reported as NotSet, the same code UpdateAttribute and
                    // UpdateUserInfoExternal return in that case.
                    response.ResponseCodeEnum = SignUpReturnCode.NotSet;
                    return response;
                }

                endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders);

                // Only AuthID is set on the grant body, and it goes to the unmasked log.
                string jsonRequest = grantResource.Serialize();
                ConnLogAdd(jsonRequest, (short)TraceEventType.Information);

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetPostResponse(endpoint, jsonRequest, Encoding.UTF8);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd(httpRsp.Response, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    //Extract grant id from JSON in the response body
                    var serializer = new DataContractJsonSerializer(typeof(GrantResource));
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));

                    try
                    {
                        grantResource = (GrantResource)serializer.ReadObject(stream);

                        // As in GetUsernameFromUserID, a parsed body with an empty GrantID leaves
                        // grantId null and the response at a new SignUpResponse's default code.
                        if (string.IsNullOrEmpty(grantResource.GrantID) == false)
                        {
                            grantId = grantResource.GrantID;
                            response.ResponseCodeEnum = SignUpReturnCode.Success;
                        }
                    }
                    catch
                    {
                        response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                        response.ResponseMessage = "Invalid Response";
                    }
                }
                else
                {
                    response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
                }
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// Checks a username by fetching users filtered by that name with fields=none, reading the
        /// answer inversely: 200 means a user exists so the name is taken, and a ProtocolError
        /// means it is free. Statuses other than the four handled leave LocalErrorUnknown.
        /// </summary>
        public SignUpReturnCode CheckUsernameAvailability(string username)
        {
            ConnLogAdd("Entering CheckUsernameAvailability", (short)TraceEventType.Information);

            SignUpReturnCode responseCode = SignUpReturnCode.LocalErrorUnknown;

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint
                {
					Address = GetIUSServerBaseURL() + (string)AuthSettings.Default["IUS_PostSignUpURL"],
                    BasicHttpBinding = new BasicHttpBindingType
                    {
                        Method = "GET",
                        Timeout = 30000
                    }
                };

                // Uri.EscapeDataString percent-encodes the name, e.g. a b@c becomes a%20b%40c, so
                // spaces or ampersands cannot split the query; a null username throws
                // ArgumentNullException here.
                endpoint.Address += String.Format("?username={0}&fields=none", Uri.EscapeDataString(username));

                WebHeaderCollection authHeaders;
                SignUpResponse signUpResponse = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthTokenForSignUp(out authHeaders);
                if (signUpResponse.ResponseCodeEnum != SignUpReturnCode.HttpStatusOk)
                {
                    // Only the code is returned here; the token failure's message is lost because
                    // the method's result is a bare SignUpReturnCode.
                    return signUpResponse.ResponseCodeEnum;
                }

                AddAuthHeaders(ref authHeaders);
                endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders);

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetResponse(endpoint);

				if (string.IsNullOrEmpty(httpRsp.Response) == false)
				{
					ConnLogAdd(httpRsp.Response, (short)TraceEventType.Information);
				}

				// Handle WebException scenarios
				if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    responseCode = SignUpReturnCode.ErrorConditionUsernameUnavailable;
                }
                else if (httpRsp.StatusCode == WebExceptionStatus.ProtocolError)
                {
                    // WebExceptionStatus.ProtocolError is the status .NET uses when an HTTP error
                    // response was received, and any such response is read here as the name being
                    // free.
                    responseCode = SignUpReturnCode.ErrorConditionUsernameAvailable;
                }
                else if (httpRsp.StatusCode == WebExceptionStatus.Timeout)
                {
                    responseCode = SignUpReturnCode.NetworkErrorConnectionTimeout;
                }
                else if (httpRsp.StatusCode == WebExceptionStatus.NameResolutionFailure)
                {
                    responseCode = SignUpReturnCode.NetworkErrorServerNotFound;
                }
            }
            else
            {
                responseCode = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return responseCode;
        }

        /// <summary>
        /// Makes sure the OAuth session belongs to username before a profile call. Not signed in:
        /// activate if needed, then sign in. Signed in as someone else, by a case-sensitive compare
        /// with the saved name: sign out, then sign in. Same user: reuse. Only an HttpStatusOk
        /// result replaces the out headers with a fresh token; otherwise they keep what
        /// CheckAuthorizationAPI returned and callers return early.
        /// </summary>
        private SignUpResponse ValidateSessionAndGetToken(string username, SecureString password, out WebHeaderCollection authHeaderCollection)
        {
            var response = new SignUpResponse();

            AuthorizationState authState = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").CheckAuthorizationAPI(out authHeaderCollection);
            if (authState != AuthorizationState.SignedIn)
            {
                if (authState == AuthorizationState.QWNotActivated)
                {
                    IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ActivateAPI();
                }

                response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").SignInUser(username, password);
            }
            else
            {
                string savedUsername;
                IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetRecentUserName(out savedUsername);

                if (savedUsername != username)
                {
                    IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").SignOutUserAPI();
                    response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").SignInUser(username, password);
                }
                else
                {
                    response.ResponseCodeEnum = SignUpReturnCode.HttpStatusOk;
                }
            }

            if (response.ResponseCodeEnum == SignUpReturnCode.HttpStatusOk)
            {
                authHeaderCollection = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthHeaderToken();
            }

            return response;
        }

        /// <summary>
        /// Profile update for callers holding the plain current password: it validates or creates
        /// the session for currentUsername, adds the metadata headers, and sends the details
        /// together with the current password in one UserInfo body. The password is wrapped into a
        /// SecureString only for the sign-in step.
        /// </summary>
        public SignUpResponse UpdateUserInfoExtended(string currentUsername, string currentPassword, SignUpRequest userDetails, bool isRegistrationInfo = false)
        {
            var response = new SignUpResponse();

            if (IsConnectedToInternet() == true)
            {
                // Authenticate me, if not already authenticated
                WebHeaderCollection authHeaders;
                var validationResponse = ValidateSessionAndGetToken(currentUsername, ConvertStringToSecureString(currentPassword), out authHeaders);
                if (validationResponse.ResponseCodeEnum != SignUpReturnCode.HttpStatusOk)
                {
                    return validationResponse;
                }

                AddAuthHeaders(ref authHeaders);

                var updateDetails = new UserInfo
                {
                    UserDetails = userDetails,
                    CurrentPassword = currentPassword
                };

                response = UpdateUserInfoInternal(authHeaders, updateDetails, isRegistrationInfo);
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// Sends a PUT to the users /me resource; with isRegistrationInfo the
        /// IUS_PostUpdateUserInfoUrl setting is appended after a question mark as the query string.
        /// Success is HTTP 204 No Content, not 200, and afterwards the session is adjusted to match
        /// what changed. The body is logged through the masking logger.
        /// </summary>
        public SignUpResponse UpdateUserInfoInternal(WebHeaderCollection authHeaders, UserInfo updateDetails, bool isRegistrationInfo = false)
        {
            ConnLogAdd("UpdateUserInfoInternal", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint { Address = GetIUSServerBaseURL() + (string)AuthSettings.Default["IUS_PostSignUpURL"] + "/me" };
                if (isRegistrationInfo)
                {
                    endpoint.Address += "?";
                    endpoint.Address += (string)AuthSettings.Default["IUS_PostUpdateUserInfoUrl"];
                }

                endpoint.BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = "PUT",
                    Timeout = 30000,
                    Headers = new BasicHttpBindingTypeHeaders
                    {
                        ContentType = "application/json"
                    },
                    CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders)
                };

                var webResponse = new WebResponse();

                string postUpdateInfo = updateDetails.Serialize();
                ConnLogAddSafe(postUpdateInfo, (short)TraceEventType.Information);

                WebResult httpRsp = webResponse.GetPostResponse(endpoint, postUpdateInfo, Encoding.UTF8);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd(response.ResponseMessage, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.NoContent)
                {
                    response.ResponseCodeEnum = SignUpReturnCode.Success;

                    // The saved name is read before either action, and the username compare is
                    // case-sensitive; the password test runs first, so when both change the user
                    // is signed out and no new sign-in follows. A new password that is empty or
                    // equal to the current one counts as unchanged.
                    string savedUsername;
                    IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetRecentUserName(out savedUsername);

                    // A changed password ends the session; a changed username needs a new sign-in
                    if (!string.IsNullOrEmpty(updateDetails.UserDetails.Password) && updateDetails.UserDetails.Password != updateDetails.CurrentPassword)
                    {
                        // EndUpdateSession then empties the stored CurrentPassword, since it no
                        // longer matches the account.
                        SignOutUser();
                        EndUpdateSession();
                    }
                    else if (savedUsername != updateDetails.UserDetails.Username)
                    {
                        SignInUser(updateDetails.UserDetails.Username, ConvertStringToSecureString(updateDetails.CurrentPassword));
                    }
			}
			else
			{
				response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
			}
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// Profile update for an already managed session: it needs headers from
        /// RequestAuthHeadersManaged without a session restart and the CurrentPassword set earlier
        /// on this instance. No headers returns NotSet; a null CurrentPassword returns
        /// ErrorConditionMissingPassword without any request. Because headers are checked first,
        /// missing headers win over a missing password.
        /// </summary>
        public SignUpResponse UpdateUserInfoExternal(SignUpRequest userDetails, bool isRegistrationInfo = false)
        {
            SignUpResponse response = new SignUpResponse() { ResponseCodeEnum = SignUpReturnCode.NotSet };

            WebHeaderCollection authHeaders;
            RequestAuthHeadersManaged(out authHeaders, false);
            if (authHeaders != null)
            {
                var updateDetails = new UserInfo
                {
                    UserDetails = userDetails
                };

                if (CurrentPassword == null)
                {
                    response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionMissingPassword;
                    return response;
                }

                // The SecureString is marshalled into the plain string that the UserInfo body
                // carries.
                updateDetails.CurrentPassword = PasswordHelper.MarshallPasswordString(CurrentPassword);

                response = UpdateUserInfoInternal(authHeaders, updateDetails, isRegistrationInfo);
            }

            return response;
        }

        /// <summary>
        /// Fetches the signed-in user's profile through the managed header flow, optionally
        /// restarting the session first. LastResponseCode is reset before the flow, so a non-NotSet
        /// value afterwards can only come from a SignInUser call on this instance during that flow;
        /// that result is returned when no headers were obtained, instead of a bare NotSet.
        /// </summary>
        public SignUpResponse GetUserInfoExternal(out SignUpRequest userDetails, bool bRestartSession = false)
        {
            InitializeLastResponseCode();

            SignUpResponse response = new SignUpResponse() { ResponseCodeEnum = SignUpReturnCode.NotSet };

            userDetails = null;

            WebHeaderCollection authHeaders;
            RequestAuthHeadersManaged(out authHeaders, bRestartSession);
            if (authHeaders != null)
            {
                response = GetUserInfoInternal(authHeaders, out userDetails);
            }
            else if (LastResponseCode.ResponseCodeEnum != SignUpReturnCode.NotSet)
            {
                response = LastResponseCode;
            }

            return response;
        }

        /// <summary>
        /// Same fetch for callers holding credentials: ValidateSessionAndGetToken signs in or
        /// reuses the session for username, and any non-OK result is returned before the profile
        /// request.
        /// </summary>
        public SignUpResponse GetUserInfoExtended(string username, SecureString password, out SignUpRequest userInfo)
        {
            var response = new SignUpResponse();

            userInfo = null;

            if (IsConnectedToInternet() == true)
            {
                // Authenticate me, if not already authenticated
                WebHeaderCollection authHeaders;
                SignUpResponse signUpResponse = ValidateSessionAndGetToken(username, password, out authHeaders);
                if (signUpResponse.ResponseCodeEnum != SignUpReturnCode.HttpStatusOk)
                {
                    return signUpResponse;
                }

                AddAuthHeaders(ref authHeaders);

                response = GetUserInfoInternal(authHeaders, out userInfo);
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// Shared GET of the users /me resource. Success is set before parsing, and an exception
        /// while reading the body downgrades it to ErrorConditionInvalidHttpResponse with userInfo
        /// left null.
        /// </summary>
        private SignUpResponse GetUserInfoInternal(WebHeaderCollection authHeaders, out SignUpRequest userInfo)
        {
            ConnLogAdd("Entering GetUserInfoInternal", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            userInfo = null;

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint { Address = GetIUSServerBaseURL() + (string)AuthSettings.Default["IUS_PostSignUpURL"] + "/me" };

                endpoint.BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = "GET",
                    Timeout = 30000,
                    Headers = new BasicHttpBindingTypeHeaders
                    {
                        ContentType = "application/json"
                    },
                    CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders)
                };

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetResponse(endpoint);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd(httpRsp.Response, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    response.ResponseCodeEnum = SignUpReturnCode.Success;
                    //Extract user info from JSON in the response body
                    var serializer = new DataContractJsonSerializer(typeof(SignUpRequest));
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));

                    try
                    {
						userInfo = (SignUpRequest)serializer.ReadObject(stream);
					}
					catch 
					{
						response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
						response.ResponseMessage = "Invalid Response";
					}
				}
				else
				{
					response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
				}
			}
			else
			{
				response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
			}

			return response;
		}

		/// <summary>
		/// Writes attributes to the /me resource under the encrypted or plain attributes path
		/// chosen by bEncrypted. Headers are requested before the connectivity check, and missing
		/// headers return NotSet. Success is HTTP 204.
		/// </summary>
		public SignUpResponse UpdateAttribute(UserAttribute attributeDetails, bool bEncrypted = true)
		{
			var response = new SignUpResponse();
			response.ResponseCodeEnum = SignUpReturnCode.NotSet;

			WebHeaderCollection authHeaders;
			RequestAuthHeadersManaged(out authHeaders, false);
			if (authHeaders == null)
			{
				return response;
			}

			ConnLogAdd("UpdateAttribute", (short)TraceEventType.Information);

			if (IsConnectedToInternet() == true)
			{
				var endpoint = new Endpoint {Address = GetIUSServerBaseURL() + (string)AuthSettings.Default["IUS_PostSignUpURL"] + "/me"};
				if (bEncrypted)
				{
					endpoint.Address += (string)AuthSettings.Default["IUS_EncryptedAttributesAPI"];
				}
				else
				{
					endpoint.Address += (string)AuthSettings.Default["IUS_AttributesAPI"];
				}

				endpoint.BasicHttpBinding = new BasicHttpBindingType
				{
					Method = "PUT",
					Timeout = 30000,
					Headers = new BasicHttpBindingTypeHeaders
					{
						ContentType = "application/json"
					},
					CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders)
				};

				var webResponse = new WebResponse();

				// The offering id comes from whatever IAuthenticationServices the container
				// returns, not from this instance directly.
				string offeringID = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").GetOfferingID();
				// Every attribute's Namespace is overwritten with the offering id, which changes
				// the caller's object; Attributes must be non-null for this loop to run.
				for (int i = 0; i < attributeDetails.Attributes.Length; i++)
				{
					attributeDetails.Attributes[i].Namespace = offeringID;
				}
				string jsonRequest = attributeDetails.Serialize();

				// Logged through the masking logger, so fields named value in the attribute JSON
				// are hidden.
				ConnLogAddSafe(jsonRequest, (short)TraceEventType.Information);

				WebResult httpRsp = webResponse.GetPostResponse(endpoint, jsonRequest, Encoding.UTF8);

				if (string.IsNullOrEmpty(httpRsp.Response) == false)
				{
					response.ResponseMessage = httpRsp.Response;
					ConnLogAdd(response.ResponseMessage, (short)TraceEventType.Information);
				}

				if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.NoContent)
				{
					response.ResponseCodeEnum = SignUpReturnCode.Success;
				}
				else
				{
					response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
				}
			}
			else
			{
				response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
			}

			return response;
		}

        /// <summary>
        /// Reads attributes in the offering's namespace, optionally filtered by name. With
        /// qdbNotOpen the current OAuth token is used directly with no sign-in flow and the
        /// caller's userId is kept; otherwise the managed flow runs and userId is replaced by
        /// IAuth.GetUserID, whatever was passed. As in GetUserInfoExternal, a recorded SignInUser
        /// result is returned when no headers were obtained.
        /// </summary>
        public SignUpResponse GetAttribute(out UserAttribute attributeDetails, bool bEncrypted = true, string name = null, bool qdbNotOpen = false, string userId = null)
        {
            InitializeLastResponseCode();

			var response = new SignUpResponse();
            response.ResponseCodeEnum = SignUpReturnCode.NotSet;

			attributeDetails = null;

            WebHeaderCollection authHeaders;

            // If QDB is not open, we can get access token without SignIn
            if (qdbNotOpen)
            {
                authHeaders = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthHeaderToken();
                AddAuthHeaders(ref authHeaders);
            }
            else
            {
                RequestAuthHeadersManaged(out authHeaders, false);

                var authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
                userId = authService.GetUserID();
            }

            if (authHeaders != null)
            {
                ConnLogAdd("GetAttribute", (short)TraceEventType.Information);

                if (IsConnectedToInternet() == true)
                {
                    var endpoint =
                        new Endpoint {Address = GetIUSServerBaseURL() + (string)AuthSettings.Default["IUS_PostSignUpURL"]};

                    //Get attribute for a given user id
                    if (!string.IsNullOrEmpty(userId))
                    {
                        // A non-empty userId targets that user's resource; an empty one leaves the
                        // bare users path, so the attributes path follows it directly.
                        endpoint.Address = endpoint.Address + "/" + userId;
                    }

                    if (bEncrypted)
                    {
                        endpoint.Address += (string)AuthSettings.Default["IUS_EncryptedAttributesAPI"];
                    }
                    else
                    {
                        endpoint.Address += (string)AuthSettings.Default["IUS_AttributesAPI"];
                    }

                    // Example: base plus users path plus /u1, then the attributes path, then
                    // ?attr_namespace= with the offering id, and with name color also
                    // &attr_name=color.
                    endpoint.Address =
                        endpoint.Address + "?attr_namespace=" + GetOfferingID();

                    if (!string.IsNullOrEmpty(name))
                    {
                        endpoint.Address = endpoint.Address + "&attr_name=" + name;
                    }

                    endpoint.BasicHttpBinding = new BasicHttpBindingType
                    {
                        Method = "GET",
                        Timeout = 30000,
                        Headers = new BasicHttpBindingTypeHeaders
                        {
                            ContentType = "application/json"
                        },
                        CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders)
                    };

                    var webResponse = new WebResponse();
                    WebResult httpRsp = webResponse.GetResponse(endpoint);

                    if (string.IsNullOrEmpty(httpRsp.Response) == false)
                    {
                        response.ResponseMessage = httpRsp.Response;
                        // Unlike most responses in this class, this one is logged through the
                        // masking logger.
                        ConnLogAddSafe(httpRsp.Response, (short)TraceEventType.Information);
                    }

                    // Handle WebException scenarios
                    if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                    {
                        // Success is set before parsing; a body that cannot be read as a
                        // UserAttribute downgrades it and leaves attributeDetails null.
                        response.ResponseCodeEnum = SignUpReturnCode.Success;
                        //Extract attributes from JSON in the response body
                        var serializer = new DataContractJsonSerializer(typeof(UserAttribute));
                        var stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));

                        try
                        {
                            attributeDetails = (UserAttribute)serializer.ReadObject(stream);
                        }
                        catch
                        {
                            response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                            response.ResponseMessage = "Invalid Response";
                        }
                    }
                    else
                    {
                        response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
                    }
                }
                else
                {
                    response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
                }
            }
            else if (LastResponseCode.ResponseCodeEnum != SignUpReturnCode.NotSet)
            {
                response = LastResponseCode;
            }

            return response;
        }

        /// <summary>
        /// Runs the sign-in flow for managed callers and returns headers only when it finished
        /// synchronously. IsSignedIn is cleared first so a true left over from an earlier call
        /// cannot leak through; AfterSignIn sets it when the flow reaches a signed-in state.
        /// bRestartSession is passed on as bMaintainSession, and a true value makes
        /// RequestAuthHeaders sign out before the flow starts.
        /// </summary>
        public bool RequestAuthHeadersManaged(out WebHeaderCollection authHeaders, bool bRestartSession = false)
        {
            IsSignedIn = false;
            authHeaders = null;

            RequestAuthHeaders(new RequestAuthHeadersEventArgs { bMaintainSession = bRestartSession, OpenVault = true, IsRequestForManaged = true });
            if (IsSignedIn)
            {
                // AfterSignIn does not hand its headers back for managed requests, so they are
                // fetched again here and given the metadata headers.
                authHeaders = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthHeaderToken();
                AddAuthHeaders(ref authHeaders);
            }

            return IsSignedIn;
        }

        public bool IsUserSignedIn()
        {
            var signedIn = false;

            // True only for the SignedIn state; AccessTokenRefreshRequired and every other state
            // count as not signed in.
            var authState = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthorizationState();
            if (AuthorizationState.SignedIn == authState)
            {
                signedIn = true;
            }

            return signedIn;
        }

        /// <summary>
        /// Entry point of the authorization flow. If IAuth reports the user never signed up, any
        /// OAuth session is ended and subscribers are asked for a sign-up; with no subscribers
        /// nothing else happens. Otherwise a session belonging to a different user is ended, the
        /// state is checked, and unless it is Error the state machine in HandleAuthorizationFlow
        /// runs.
        /// </summary>
        public void RequestAuthHeaders(RequestAuthHeadersEventArgs e)
        {
            var authEventArgs = new AuthEventArgs
            {
                CallerStruct = e.CallerStruct,
                IsRequestForManaged = e.IsRequestForManaged,
                OpenVault = e.OpenVault,
                bMaintainSession = e.bMaintainSession,
            };

            // A true flag signs out first, so the flow below always starts from a signed-out or
            // inactive state and cannot reuse the current token.
            if (authEventArgs.bMaintainSession)
            {
                SignOutUser();
            }

            var authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            if (!authService.IsUserSignedup())
            {
                if (IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthorizationState() == AuthorizationState.SignedIn)
                {
                    IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").SignOutUserAPI();
                }

                authEventArgs.TargetAuthState = AuthEventArgs.AuthState.GetSignUp;
                if (GetAuthStateDone != null)
                {
                    GetAuthStateDone(this, authEventArgs);
                    return;
                }
            }
            else
            {
                string saveUsername;
                IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetRecentUserName(out saveUsername);

                // The IAuth user name and the OAuth service's saved name are compared ignoring
                // case under the current culture, e.g. User1 and user1 count as the same user and
                // keep the session.
                if (!String.Equals(authService.GetAuthUserName(), saveUsername, StringComparison.CurrentCultureIgnoreCase)
                        && IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthorizationState() == AuthorizationState.SignedIn)
                {
                    IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").SignOutUserAPI();
                }

                WebHeaderCollection authHeaders;
                // Only the returned state is used; Error ends the flow with no event and leaves
                // IsSignedIn false.
                var authState = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").CheckAuthorizationAPI(out authHeaders);
                if (authState != AuthorizationState.Error)
                {
                    HandleAuthorizationFlow(authEventArgs);
                }
            }
        }

        /// <summary>
        /// Final step of every successful flow path; e must be an AuthEventArgs or the cast throws.
        /// It marks IsSignedIn for RequestAuthHeadersManaged and, only for non-managed requests,
        /// passes the headers together with the caller's struct and a success flag to
        /// IAuth.SendAuthHeaders.
        /// </summary>
        public void AfterSignIn(EventArgs e)
        {
            WebHeaderCollection authHeaders = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthHeaderToken();
            AddAuthHeaders(ref authHeaders);
            IsSignedIn = true;

            var authArgs = (AuthEventArgs)e;
            var authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            var rspObj = new CAuthHeadersResponseObj
            {
                _webHeaders = authHeaders,
                _userObject = authArgs.CallerStruct,
                _bSuccess = true
            };

            if (!authArgs.IsRequestForManaged)
            {
                authService.SendAuthHeaders(rspObj);
            }
        }

        /// <summary>
        /// Adds the metadata headers sent with every call here, replacing any values already stored
        /// under the same keys. The originating IP is a fixed literal, the tid header gets a new
        /// GUID on each call so every request carries its own id, and locale and country come from
        /// the captured culture: for en-US they are en-US and US.
        /// </summary>
        private void AddAuthHeaders(ref WebHeaderCollection authHeaders)
        {
            authHeaders[@"intuit_originatingip"] = "123.45.67.89";
            authHeaders[@"intuit_tid"] = Guid.NewGuid().ToString();
            authHeaders[@"intuit_locale"] = currentUiCulture.ToString();
            authHeaders[@"intuit_country"] = new RegionInfo(currentUiCulture.Name).TwoLetterISORegionName;
            // The offering header uses the same settings value as the grant filter and the
            // attribute namespace.
            authHeaders[@"intuit_offeringId"] = GetOfferingID();
        }

        /// <summary>
        /// Flattens headers into key:value strings for the binding, joining several values of one
        /// key with commas and no spaces; e.g. key A with values x and y gives A:x,y. The array
        /// length always equals the header count, and a key with no values leaves its slot null.
        /// </summary>
        public string[] ConvertAuthHeadersToStringArray(WebHeaderCollection authHeaderCollection)
        {
            int iHeaderCount = authHeaderCollection.Count;

            var authHeadersArray = new string[iHeaderCount];

            for (int i = 0; i < iHeaderCount; i++)
            {
                string key = authHeaderCollection.GetKey(i);
                string[] values = authHeaderCollection.GetValues(key);
                string joinedValues = "";
                if (values != null && values.Length > 0)
                {
                    int valueCount;
                    for (valueCount = 0; valueCount < values.Length; valueCount++)
                    {
                        joinedValues += values[valueCount];
                        if (valueCount != values.Length - 1)
                        {
                            joinedValues += ",";
                        }
                    }

                    authHeadersArray[i] = key + ":" + joinedValues;
                }
            }

            return authHeadersArray;
        }

        /// <summary>
        /// Signs in through the OAuth service, activating it first when it reports QWNotActivated,
        /// and logs the outcome with its code and message. When offline the OAuth service is not
        /// called at all.
        /// </summary>
        public SignUpResponse SignInUser(string username, SecureString password)
        {
            ConnLogAdd("Entering SignInUser", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            if (IsConnectedToInternet() == true)
            {
				if (IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthorizationState() == AuthorizationState.QWNotActivated)
                {
                    IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ActivateAPI();
                }

                response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").SignInUser(username, password);

                ConnLogAdd("AuthService SignInUser returned:" + response.ResponseCodeEnum + ":" + response.ResponseMessage + " Code Enum:" + response.ResponseCodeString, (short)TraceEventType.Information);
            }
            else
            {
                ConnLogAdd("NO INTERNET CONNECTION", (short)TraceEventType.Information);
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            ConnLogAdd("Leaving SignInUser", (short)TraceEventType.Information);

            // Save to return in case later requests get no auth headers.
            LastResponseCode = response;
            return response;
        }

        /// <summary>
        /// Sign-out counterpart of SignInUser: it activates if needed, then calls SignOutUserAPI;
        /// offline it returns the no-connection code without calling the OAuth service.
        /// RequestAuthHeaders and UpdateUserInfoInternal both call it.
        /// </summary>
        public SignUpReturnCode SignOutUser()
        {
            SignUpReturnCode result;

            if (IsConnectedToInternet() == true)
            {
                if (IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthorizationState() == AuthorizationState.QWNotActivated)
                {
                    IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ActivateAPI();
                }

                result = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").SignOutUserAPI();
            }
            else
            {
                result = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return result;
        }

        public SignUpReturnCode DeactivateQuicken()
        {
            // Passes the OAuth service's deactivation result straight through, with no
            // connectivity check.
            return IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").DeactivateAPI();
        }

        /// <summary>
        /// Activation step of the state machine: on HttpStatusOk the state is read again and
        /// dispatched; any other result ends the flow with no event, so RequestAuthHeadersManaged
        /// reports no headers.
        /// </summary>
        private void ActivateFlow(EventArgs e)
        {
            SignUpReturnCode activateResult = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ActivateAPI();

            if (activateResult == SignUpReturnCode.HttpStatusOk)
            {
                HandleAuthorizationFlow(e);
            }
        }

        /// <summary>
        /// Dispatches on the current OAuth state: activation, completion through AfterSignIn, a
        /// sign-in request to subscribers, or a token refresh. Any other state, Error included,
        /// throws; RequestAuthHeaders filters out Error before the first call, but the state is
        /// read again here and after each activation.
        /// </summary>
        private void HandleAuthorizationFlow(EventArgs args)
        {
            var currentState = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthorizationState();
            switch (currentState)
            {
                case AuthorizationState.QWNotActivated:
                    ActivateFlow(args);
                    break;
                case AuthorizationState.SignedIn:
                    AfterSignIn(args);
                    break;
                case AuthorizationState.SignedOut:
                    SignInUserFlow(args);
                    break;
                case AuthorizationState.AccessTokenRefreshRequired:
                    RefreshAccessTokenFlow(args);
                    break;
                default:
                    // The message reads the state a second time, so it shows the state at the
                    // moment of throwing.
                    throw new Exception("Unexpected AuthorizationState: " + IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").GetAuthorizationState());
            }
        }

        /// <summary>
        /// A successful refresh completes the flow just like a signed-in state; a failed one ends
        /// it with no event and IsSignedIn left false.
        /// </summary>
        private void RefreshAccessTokenFlow(EventArgs args)
        {
            SignUpReturnCode refreshTokenResult = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").RefreshAccessTokenAPI();

            if (refreshTokenResult == SignUpReturnCode.HttpStatusOk)
            {
                AfterSignIn(args);
            }
        }

        /// <summary>
        /// Asks subscribers to collect credentials by raising GetAuthStateDone with GetSignIn; the
        /// flow does not complete here, so IsSignedIn stays false unless AfterSignIn runs before
        /// the handler returns.
        /// </summary>
        private void SignInUserFlow(EventArgs e)
        {
            var authEventArgs = (AuthEventArgs)e;
            authEventArgs.TargetAuthState = AuthEventArgs.AuthState.GetSignIn;
            if (GetAuthStateDone != null)
            {
                GetAuthStateDone(this, authEventArgs);
            }
        }

        /// <summary>
        /// Connectivity is judged only by whether a DNS lookup of a public host (the
        /// ConnectivityProbeHost setting) succeeds. It is a blocking call made at the start of
        /// nearly every request, and any exception counts as offline.
        /// </summary>
        public bool IsConnectedToInternet()
        {
            try
            {
                System.Net.Dns.GetHostEntry((string)AuthSettings.Default["ConnectivityProbeHost"]);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Wrapper over SecureStringUtility, used wherever a plain password must reach a sign-in
        /// that takes a SecureString.
        /// </summary>
        public SecureString ConvertStringToSecureString(string text)
        {
            return SecureStringUtility.ConvertToSecureString(text);
        }

        /// <summary>
        /// Fetches survey questions with no OAuth token: the Authorization header, under the key
        /// named in settings, carries a configured survey key, followed by the metadata headers.
        /// The address setting is a format string whose {0} receives the survey id.
        /// </summary>
        public SignUpResponse GetSurveyInfo(out SurveyGetInfo surveyQuestions)
        {
            ConnLogAdd("Entering GetSurveyInfo", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            surveyQuestions = null;

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint();

                endpoint.Address = GetSurveyServerBaseUrl() + (string)AuthSettings.Default["Survey_GetDetailsUrl"];
                // Example: a settings path ending in /surveys/{0} with survey id S1 becomes
                // /surveys/S1.
                endpoint.Address = String.Format(endpoint.Address, Survey_GetSurveyID());

                // The GET asks for JSON through Accept and sets no Content-Type, since it sends no
                // body.
                endpoint.BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = "GET",
                    Timeout = 30000,
                    Headers = new BasicHttpBindingTypeHeaders
                    {
                        Accept = "application/json"
                    }
                };

                var authHeaderCollection = new WebHeaderCollection();

                authHeaderCollection[(string)AuthSettings.Default["HeadersKey_Authorization"]] = Survey_GetIntuitAPIKey();
                AddAuthHeaders(ref authHeaderCollection);
                endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaderCollection);

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetResponse(endpoint);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd(httpRsp.Response, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    //Extract survey questions from JSON in the response body
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SurveyGetInfo));
                    MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));
                    try
                    {
                        surveyQuestions = (SurveyGetInfo)serializer.ReadObject(stream);
                        response.ResponseCodeEnum = SignUpReturnCode.Success;
                    }
                    catch (Exception ex)
                    {
                        // On a parse failure the out value is set back to null and the exception
                        // message is logged.
                        surveyQuestions = null;
                        response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                        response.ResponseMessage = "Invalid Response";
                        ConnLogAdd(ex.Message, (short)TraceEventType.Information);
                    }
                }
                else
                {
                    response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
                }
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// The survey id, app id, offering id and survey key getters read US-specific settings
        /// only, with no INI override.
        /// </summary>
        private string Survey_GetSurveyID()
        {
            return (string)AuthSettings.Default["Survey_SurveyID_US"];
        }

        public string Survey_GetAppID()
        {
            return (string)AuthSettings.Default["Survey_AppID_US"];
        }

        public string GetOfferingID()
        {
            return (string)AuthSettings.Default["IUS_QuickenOfferingID_US"];
        }

        private string Survey_GetIntuitAPIKey()
        {
            return (string)AuthSettings.Default["HeaderValue_Authorization_Survey_US"];
        }

        /// <summary>
        /// Posts survey answers using the same key-based headers as GetSurveyInfo, with success on
        /// HTTP 200. When the INI test-data flag parses as true, an extra traffic-type header from
        /// settings is added after AddAuthHeaders and before flattening, so it is part of the
        /// request.
        /// </summary>
        public SignUpResponse UpdateSurveyInfo(SurveyUpdateInfo surveyAnswers)
        {
            ConnLogAdd("Entering UpdateSurveyInfo", (short)TraceEventType.Information);

            var response = new SignUpResponse();

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint();

                endpoint.Address = GetSurveyServerBaseUrl() + (string)AuthSettings.Default["Survey_UpdateDetailsUrl"];
                endpoint.Address = String.Format(endpoint.Address, Survey_GetSurveyID());

                endpoint.BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = "POST",
                    Timeout = 30000,
                    Headers = new BasicHttpBindingTypeHeaders
                    {
                        ContentType = "application/json"
                    }
                };

                var authHeaderCollection = new WebHeaderCollection();

                authHeaderCollection[(string)AuthSettings.Default["HeadersKey_Authorization"]] = Survey_GetIntuitAPIKey();
                AddAuthHeaders(ref authHeaderCollection);

                if (Survey_IsTestData())
                {
                    authHeaderCollection[(string)AuthSettings.Default["HeadersKey_TrafficType"]] = (string)AuthSettings.Default["HeadersValue_TrafficType"];
                }

                endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaderCollection);

                string strFormattedData = surveyAnswers.Serialize();
                ConnLogAdd(strFormattedData, (short)TraceEventType.Information);

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetPostResponse(endpoint, strFormattedData, Encoding.UTF8);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd(httpRsp.Response, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    response.ResponseCodeEnum = SignUpReturnCode.Success;
                }
                else
                {
                    response = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices").ParseWebExceptionCode(httpRsp.StatusCode, httpRsp.Response);
                }
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

        /// <summary>
        /// Registers a user with the Canadian registration service by POSTing the key-value string
        /// from GetKeyValuePairRepresentation, with no auth headers. regId starts as -1 and is
        /// replaced only by a non-empty RegID from a parsed 200 body. The 200 body is read as XML,
        /// while a ProtocolError body is read as a JSON SignUpResponse.
        /// </summary>
        public SignUpResponse RegisterUserForCanada(CanadaRegistrationInfo registrationInfo, out string regId)
        {
            ConnLogAdd("Entering RegisterUserForCanada", (short)TraceEventType.Information);

            var response = new SignUpResponse();
            regId = "-1";

            if (IsConnectedToInternet() == true)
            {
                var endpoint = new Endpoint();
                endpoint.BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = "POST",
                    Timeout = 30000
                };

                endpoint.Address = GetCanadaRegistrationServerUrl();

                string postData = registrationInfo.GetKeyValuePairRepresentation();
                ConnLogAdd(postData, (short)TraceEventType.Information);

                var webResponse = new WebResponse();
                WebResult httpRsp = webResponse.GetPostResponse(endpoint, postData, Encoding.UTF8);

                if (string.IsNullOrEmpty(httpRsp.Response) == false)
                {
                    response.ResponseMessage = httpRsp.Response;
                    ConnLogAdd("Response" + httpRsp.Response, (short)TraceEventType.Information);
                }

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    var serializer = new XmlSerializer(typeof(RegistrationResponse));
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));
                    // DTD processing is prohibited and no XmlResolver is set, so the parser
                    // rejects DTDs and fetches no external resources.
                    var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    try
                    {
                        var regResponse = (RegistrationResponse)serializer.Deserialize(XmlReader.Create(stream, readerSettings));

                        if (string.IsNullOrEmpty(regResponse.RegID) == false)
                        {
                            regId = regResponse.RegID;
                        }

                        // Only an exact, case-sensitive Success status message counts; any other
                        // gives NotSet with the server's ErrorDetail, if present, as the message.
                        // A missing status element throws and is reported as an invalid response.
                        if (regResponse.status.StatusMessage == "Success")
                        {
                            response.ResponseCodeEnum = SignUpReturnCode.Success;
                        }
                        else
                        {
                            response.ResponseCodeEnum = SignUpReturnCode.NotSet;

                            if (string.IsNullOrEmpty(regResponse.status.ErrorDetail) == false)
                            {
                                response.ResponseMessage = regResponse.status.ErrorDetail;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                        response.ResponseMessage = "Invalid Response";
                        ConnLogAdd(ex.Message, (short)TraceEventType.Information);
                    }
                }
                else if (httpRsp.StatusCode == WebExceptionStatus.ProtocolError)
                {
                    if (string.IsNullOrEmpty(httpRsp.Response))
                    {
                        response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionProcessingResponse;
                    }
                    else
                    {
                        var errorSerializer = new DataContractJsonSerializer(typeof(SignUpResponse));
                        var stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));
                        try
                        {
                            response = (SignUpResponse)errorSerializer.ReadObject(stream);

                            try
                            {
                                // The error code string is mapped to the enum member of the same
                                // name, e.g. ErrorConditionMissingUserId; a numeric string parses
                                // to that number even if no member has it, and an unknown name or
                                // a null string gives UnknownResponseCode.
                                response.ResponseCodeEnum = (SignUpReturnCode)Enum.Parse(typeof(SignUpReturnCode), response.ResponseCodeString);
                            }
                            catch
                            {
                                response.ResponseCodeEnum = SignUpReturnCode.UnknownResponseCode;
                            }
                        }
                        catch
                        {
                            response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                            response.ResponseMessage = "Invalid Response";
                        }
                    }
                }
                else if (httpRsp.StatusCode == WebExceptionStatus.Timeout)
                {
                    response.ResponseCodeEnum = SignUpReturnCode.NetworkErrorConnectionTimeout;
                }
                else
                {
                    // Any other status keeps NotSet and records the status's name, or its number
                    // when no member matches, in ResponseCodeString.
                    response.ResponseCodeEnum = SignUpReturnCode.NotSet;
                    response.ResponseCodeString = httpRsp.StatusCode.ToString();

                    if (string.IsNullOrEmpty(httpRsp.Response) == false)
                    {
                        response.ResponseMessage += httpRsp.Response;
                    }
                }
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            // This summary is logged on every path, the offline one included.
            ConnLogAdd("ResponseCodeString=" + response.ResponseCodeString + ", ResponseMessage=" + response.ResponseMessage, (short)TraceEventType.Information);
            return response;
        }

        /// <summary>
        /// Requests an investing auth token by POSTing an XML QcomAuthReq with the user id to a
        /// settings URL format filled from IAuth. Success needs HTTP 200 and a parsable XML
        /// QcomAuthResponse; ProtocolError bodies are read as JSON as in RegisterUserForCanada, and
        /// any status other than 200, ProtocolError and Timeout keeps a new response's default
        /// code.
        /// </summary>
        public SignUpResponse GetInvestingAuthToken(out QcomAuthResponse qcomResponse)
        {
            var response = new SignUpResponse();
            qcomResponse = null;

            if (IsConnectedToInternet())
            {
                var authService = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

                var endpoint = new Endpoint
                {
                    BasicHttpBinding = new BasicHttpBindingType
                    {
                        Method = "POST",
                        Timeout = 30000,
                        Headers = new BasicHttpBindingTypeHeaders
                        {
                            Accept = @"application/xml",
                            ContentType = @"application/xml"
                        }
                    }
                };

                int[] version = authService.GetQWVersion();

                string url = (string)AuthSettings.Default["Investing_GetAuthTokenUrl"];

                // Six values fill the format: the application version twice, the SKU, the OS, the
                // country and the first GetQWVersion element times 1000, e.g. 27 becomes 27000;
                // the array must hold at least one element.
                endpoint.Address = string.Format(url, authService.GetApplicationVersion(), authService.GetApplicationVersion(), authService.GetSkuName(),
                    authService.GetCurrentOS(), authService.GetCountryName(), version[0] * 1000);

                var authReq = new QcomAuthReq
                {
                    AuthID = authService.GetUserID()
                };

                var ms = new MemoryStream();
                var requestSerializer = new XmlSerializer(typeof(QcomAuthReq));

                // Mapping the empty prefix to the empty namespace keeps XmlSerializer from writing
                // its default xsi and xsd declarations, and OmitXmlDeclaration drops the XML
                // declaration line, so the body is the bare element.
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add("", "");

                var settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;

                XmlWriter writer = XmlWriter.Create(ms, settings);

                requestSerializer.Serialize(writer, authReq, namespaces);

                // Rewinds the stream so the reader starts from its beginning rather than its end.
                ms.Position = 0;

                var sr = new StreamReader(ms);
                string postData = sr.ReadToEnd();

                var webResponse = new WebResponse();
                
                // Neither the request nor the response of this call is logged.
                WebResult httpRsp = webResponse.GetPostResponse(endpoint, postData, Encoding.UTF8);

                // Handle WebException scenarios
                if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
                {
                    var responseSerializer = new XmlSerializer(typeof(QcomAuthResponse));
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));
                    var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    try
                    {
                        qcomResponse = (QcomAuthResponse)responseSerializer.Deserialize(XmlReader.Create(stream, readerSettings));
                        response.ResponseCodeEnum = SignUpReturnCode.Success;
                    }
                    catch (Exception ex)
                    {
                        response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                        response.ResponseMessage = "Invalid Response";
                        ConnLogAdd(ex.Message, (short)TraceEventType.Information);
                    }
                }
                else if (httpRsp.StatusCode == WebExceptionStatus.ProtocolError)
                {
                    if (string.IsNullOrEmpty(httpRsp.Response))
                    {
                        response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionProcessingResponse;
                    }
                    else
                    {
                        var errorSerializer = new DataContractJsonSerializer(typeof(SignUpResponse));
                        var stream = new MemoryStream(Encoding.UTF8.GetBytes(httpRsp.Response));
                        try
                        {
                            response = (SignUpResponse)errorSerializer.ReadObject(stream);

                            try
                            {
                                response.ResponseCodeEnum = (SignUpReturnCode)Enum.Parse(typeof(SignUpReturnCode), response.ResponseCodeString);
                            }
                            catch
                            {
                                response.ResponseCodeEnum = SignUpReturnCode.UnknownResponseCode;
                            }
                        }
                        catch
                        {
                            response.ResponseCodeEnum = SignUpReturnCode.ErrorConditionInvalidHttpResponse;
                            response.ResponseMessage = @"Invalid Response";
                        }
                    }
                }
                else if (httpRsp.StatusCode == WebExceptionStatus.Timeout)
                {
                    response.ResponseCodeEnum = SignUpReturnCode.NetworkErrorConnectionTimeout;
                }
            }
            else
            {
                response.ResponseCodeEnum = SignUpReturnCode.HttpStatusNoInternetConnection;
            }

            return response;
        }

		/// <summary>
		/// Gets a single sign-on URL for the configured provider, returning an empty string on
		/// every failure. Order: provider id from the INI file, then the request body, which itself
		/// fetches the profile through the managed flow, then headers through the managed flow
		/// again, and last the POST to the provider's sso path. Any exception while sending or
		/// parsing returns empty.
		/// </summary>
		public string SingleSignOnForTaxOptimizer()
		{
			ConnLogAdd("Entering SingleSignOnForTaxOptimizer", (short)TraceEventType.Information);

			// Both SSO INI reads use this file, found under the CommonApplicationData folder.
			var iniParser = new IniParser(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + TaxOptimizerIniFile);

			/**1. Read provider id */
			string providerId = iniParser.Read(AuthenticationResources.INI_SSOProviderId, AuthenticationResources.INI_SectionSSO, string.Empty);

			if (string.IsNullOrWhiteSpace(providerId))
			{
				return string.Empty;
			}

			/**2. Prepare JSON request */
			string jsonRequest = GetLifeYieldSSORequest();

			// An empty body means the profile or the connection id was unavailable; no header
			// request follows.
			if (string.IsNullOrWhiteSpace(jsonRequest))
			{
				return string.Empty;
			}

			WebHeaderCollection authHeaders;
			RequestAuthHeadersManaged(out authHeaders);
			if (authHeaders == null)
			{
				return string.Empty;
			}

			/**3. Make Account Aggregation SSO API call */
			if (IsConnectedToInternet() == true)
			{
				try
				{
					var endpoint = new Endpoint { Address = GetIUSServerBaseURL() + "/v1/providers/" + providerId + "/sso" };
					endpoint.BasicHttpBinding = new BasicHttpBindingType
					{
						Method = "POST",
						Timeout = 30000,
						Headers = new BasicHttpBindingTypeHeaders
						{
							ContentType = "application/json"
						}
					};
					endpoint.BasicHttpBinding.CustomHeaders = ConvertAuthHeadersToStringArray(authHeaders);

					var webResponse = new WebResponse();
					WebResult httpRsp = webResponse.GetPostResponse(endpoint, jsonRequest, Encoding.UTF8);

					// Handle WebException scenarios
					if (httpRsp.StatusCode == (WebExceptionStatus)HttpStatusCode.OK)
					{
						var lifeYieldSSOResponse = JsonConvert.DeserializeObject<LifeYieldSSOResponse>(httpRsp.Response);
						// Returns whatever URL the JSON body holds, null when the field is absent;
						// a body that deserializes to null throws and the catch returns empty.
						return lifeYieldSSOResponse.URL;
					}
				}
				catch
				{
					return string.Empty;
				}

			}

			return string.Empty;
		}

		/// <summary>
		/// Builds the SSO JSON body from the user's profile. It first sets OAuthVersion,
		/// registering a new OAuth2Service, so the profile fetch and every later IOAuthServices
		/// lookup use that instance. It returns empty when no profile comes back or the INI
		/// connection id is blank. The attribute list holds ten entries in fixed order: email, an
		/// empty analysis field, six address fields, two name fields.
		/// </summary>
		private string GetLifeYieldSSORequest()
		{
			OAuthVersion = OAuthAPIVersion.OAuthVersion2;

			SignUpRequest userInfo;
			GetUserInfoExternal(out userInfo);

			if (userInfo == null)
			{
				return string.Empty;
			}

			var iniParser = new IniParser(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + TaxOptimizerIniFile);

			// Read INI File
			string connectionId = iniParser.Read(AuthenticationResources.INI_SSOConnectionId, AuthenticationResources.INI_SectionSSO, string.Empty);
			if (string.IsNullOrWhiteSpace(connectionId))
			{
				return string.Empty;
			}

			var lifeyieldSSORequest = new LifeYieldSSORequest
			{
				ConnectionId = connectionId,
				Attributes = new Attributes
				{
					Attribute = new List<NameValuePair>
					{
						new NameValuePair {Name = "userInfo_EmailAddress", Value = CheckForNull(userInfo.EmailDetails.EmailID)},
						new NameValuePair { Name = "locationAnalysisRequestData", Value = "" }
					}
				}
			};

			// Address and name attributes follow the email and analysis entries; values missing
			// from the profile become empty strings rather than dropped entries.
			var listAttributes = new List<NameValuePair>();
			listAttributes.AddRange(GetAddressAttributes(userInfo));
			listAttributes.AddRange(GetNameAttributes(userInfo));

			lifeyieldSSORequest.Attributes.Attribute.AddRange(listAttributes);

			return lifeyieldSSORequest.Serialize();
		}

		/// <summary>
		/// Null, empty, whitespace-only and the exact lower-case text null all become an empty
		/// string; e.g. null gives empty while Null is kept. Anything else is returned unchanged
		/// and untrimmed.
		/// </summary>
		private string CheckForNull(string stringToCheck)
		{
			if (string.IsNullOrWhiteSpace(stringToCheck) || stringToCheck == @"null")
			{
				return string.Empty;
			}

			return stringToCheck;
		}

        /// <summary>
        /// Only the first address entry is read, and each value goes through CheckForNull; a null
        /// AddressDetails gives all six fields as empty strings.
        /// </summary>
        private List<NameValuePair> GetAddressAttributes(SignUpRequest signUpRequest)
        {
            var country = string.Empty;
            var state = string.Empty;
            var city = string.Empty;
            var address1 = string.Empty;
            var address2 = string.Empty;
            var postalCode = string.Empty;

            if (signUpRequest.AddressDetails != null)
            {
                country = CheckForNull(signUpRequest.AddressDetails[0].Country);
                state = CheckForNull(signUpRequest.AddressDetails[0].StateOrProvince);
                city = CheckForNull(signUpRequest.AddressDetails[0].CityOrLocality);
                address1 = CheckForNull(signUpRequest.AddressDetails[0].Address1);
                address2 = CheckForNull(signUpRequest.AddressDetails[0].Address2);
                postalCode = CheckForNull(signUpRequest.AddressDetails[0].PostalCode);
            }

            return new List<NameValuePair>
            {
                new NameValuePair {Name = "billingInfo_Country", Value = country},
                new NameValuePair {Name = "billingInfo_StateProvince", Value = state},
                new NameValuePair {Name = "billingInfo_City", Value = city},
                new NameValuePair {Name = "billingInfo_AddressLine1", Value = address1},
                new NameValuePair {Name = "billingInfo_AddressLine2", Value = address2},
                new NameValuePair {Name = "billingInfo_PostCode", Value = postalCode}
            };
        }

        /// <summary>
        /// Same pattern for names: first entry only, given name and surname, both empty when
        /// FullNameDetails is null.
        /// </summary>
        private List<NameValuePair> GetNameAttributes(SignUpRequest signUpRequest)
        {
            var firstName = string.Empty;
            var lastName = string.Empty;

            if (signUpRequest.FullNameDetails != null)
            {
                firstName = CheckForNull(signUpRequest.FullNameDetails[0].GivenName);
                lastName = CheckForNull(signUpRequest.FullNameDetails[0].SurName);
            }

            return new List<NameValuePair>
            {
                new NameValuePair {Name = "userInfo_FirstName", Value = firstName},
                new NameValuePair {Name = "userInfo_LastName", Value = lastName}
            };
        }
    }
}
