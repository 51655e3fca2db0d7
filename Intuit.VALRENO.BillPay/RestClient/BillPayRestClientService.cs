/*
 * Wraps the bill-pay REST calls. Each public method builds an endpoint URL from BillPayEndPoints,
 * sends it through MakeHttpsRequest, and passes the WebResult to CheckResponseCode, which returns
 * a success flag, sets an error detail and writes a log entry; the method then parses the body.
 * Constructing the service sets the authentication layer to OAuth version 2 and requests auth
 * headers; MakeHttpsRequest later reads those headers through IOAuthServices. The static-biller
 * methods fill the shared BillPayHelper.Instance.StaticBillerItemList instead of returning data,
 * so each call replaces what an earlier call left there. Account calls wrap the result in
 * BillerAccountResponse, which reads JSON or XML depending on the kind of request.
 */
namespace Intuit.VALRENO.BillPay.RestClient
{
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Xml;
  using System.Xml.XPath;
  using Helper;
  using Intuit.VALRENO.BillPay.RestClient.RequestObjects;
  using Intuit.VALRENO.BillPay.RestClient.ResponseObjects;
  using Models;
  using Newtonsoft.Json;
  using Intuit.Dalvevik.Quicken.Interface;
  using Intuit.Dalvevik.Quicken.Interface.App;
  using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
  using Intuit.Dalvevik.Quicken.Interface.Net;
  using Resource;
  using Intuit.Dalvevik.Services.Authentication;

    /// <summary>
    /// Http Request for Bill Pay services
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal class BillPayRestClientService
    {

        /// <summary>
        /// Initializes a new instance of the BillPayRestClientService class
        /// </summary>
        public BillPayRestClientService()
        {
            // Services are resolved from the IoC container by their full interface name;
            // MakeHttpsRequest resolves the same key again on each call rather than keeping this
            // instance.
            IAuthenticationServices auth = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices");
            // The OAuth version is set before RequestAuthHeaders so the headers are requested
            // under version 2.
            auth.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            // A managed request: the headers come back here rather than going to a native caller.
            RequestAuthHeadersEventArgs eventArgs = new RequestAuthHeadersEventArgs() { ShowUIAlways = true, IsRequestForManaged = true };
            // Nothing from this call is kept; each later request checks IsSessionValid and fails
            // with AuthHeaderMissing when there is no valid session.
            auth.RequestAuthHeaders(eventArgs);
        }

        #region Http Response Processor
        /// <summary>
        /// Checks Rest Client Response status code
        /// </summary>
        /// <param name="result">Web Request result</param>
        /// <param name="strBpsRequest">Request string to be logged</param>
        /// <param name="strErrorDetail">Error detail received (if any)</param>
        /// <param name="strHttpsMethod">Https Method GET/POST</param>
        /// <returns>true if success</returns>
        private bool CheckResponseCode(WebResult result, string strBpsRequest, out string strErrorDetail, string strHttpsMethod = "GET")
        {
            // The same StatusCode value is read here as an HttpResponseCode to judge success, and
            // below as a WebExceptionStatus to spot connection failures; both readings appear in
            // the log line.
            HttpResponseCode statusCode = (HttpResponseCode)result.StatusCode;

            strErrorDetail = string.Empty;
            // Only Success and CreatedSuccess count as success; every other code yields false.
            bool success = statusCode == HttpResponseCode.Success || statusCode == HttpResponseCode.CreatedSuccess;
            string strResponse = "No Response Details";
            // The error detail is overwritten in order: missing auth header, then connect failure,
            // then the BPS-0057 check, so the last match wins. A missing auth header forces
            // failure whatever the status code says.
            if (result.AuthHeaderMissing)
            {
                strErrorDetail = "IntuitIdTokenNotAvailable";
                success = false;
            }

            if (result.StatusCode == WebExceptionStatus.ConnectFailure)
            {
                // ToString on the enum gives its name, so the detail becomes "ConnectFailure".
                strErrorDetail = result.StatusCode.ToString ();
            }

            if (!string.IsNullOrEmpty(result.Response))
            {
                strResponse = result.Response;
                // Failure bodies are parsed only to look for error code BPS-0057 with a non-blank
                // message; other error codes leave the detail as set above.
                if (!success)
                {
                    try
                    {
                        ErrorInfo errorTempCheck = Utility.Utility.ParseFailureResponse(strResponse);
                        if (errorTempCheck != null && errorTempCheck.Code == "BPS-0057"
                            && !string.IsNullOrWhiteSpace(errorTempCheck.Message))
                        {
                            strErrorDetail = "BPS0057_ERROR_CODE_ERROR";
                        }
                    }
                    catch (Exception ex)
                    {
                        //skipping errors if the response is not a proper xml.
                        Utility.Utility.TrackEvent("Failed/CheckResponseCode");
                        // A body that cannot be parsed is tracked and logged and otherwise
                        // ignored, so the method still returns false with the earlier detail.
                        IErrorReport errorReport = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
                        errorReport.LogData("Exception in BillerAccountResponse " + ex.Message, Intuit.Dalvevik.Quicken.Interface.ErrorReport.logType.Error);
                    }
                }
            }

            IErrorReport errorLogging = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
            logType typeLog = success ? logType.Success : logType.Error;
            // Masks passwords in both XML and JSON bodies before logging. For example,
            // <password>abc</password> becomes <password>***</password> and "password": "abc"
            // becomes "password": "***". The groups of the other alternative are empty, so only
            // the matched pair's delimiters are kept.
            string strLogResponse = Regex.Replace(strResponse, "(<password>)[^<]*(</password>)|(\"password\"\\s*:\\s*\")[^\"]*(\")", "$1$3***$2$4", RegexOptions.IgnoreCase);
            // Every call is logged, as Success or Error, with the method, the request URL, both
            // readings of the status code and the masked body.
            errorLogging.LogData(strHttpsMethod + " " + strBpsRequest + " StatusCode: " + statusCode + " " + result.StatusCode + " : " + strLogResponse, typeLog);
            return success;
        }
        #endregion

        #region Helper Method
        /// <summary>
        /// makes HTTPS Get or Post request
        /// </summary>
        /// <param name="strEndPoint">End point with query string</param>
        /// <param name="httpMethod">GET, POST, PUT or DELETE</param>
        /// <param name="payLoadContent">POST - payload</param>
        /// <returns>Web Service Request Result</returns>
        private WebResult MakeHttpsRequest(string strEndPoint, HttpsMethod httpMethod = HttpsMethod.Get, string payLoadContent = null)
        {
            // Early exits return a fresh WebResult with only one marker set, which
            // CheckResponseCode turns into "ConnectFailure" or "IntuitIdTokenNotAvailable".
            WebResult result = new WebResult();
            // Connectivity is checked before the session, so when offline no session check or
            // auth-header call is made.
            if (!IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").IsConnectedToInternet())
            {
                result.StatusCode = WebExceptionStatus.ConnectFailure;
                return result;
            }
            IOAuthServices authService = IoC.Resolve<IOAuthServices>("Intuit.Dalvevik.Services.Authentication.IOAuthServices");
            if (!authService.IsSessionValid())
            {
                result.AuthHeaderMissing = true;
                return result;
            }
            // Every request is sent as JSON with a 30-second timeout. The enum name is
            // upper-cased, so HttpsMethod.Get becomes "GET" and Delete becomes "DELETE".
            Endpoint endPoint = new Endpoint
            {
                Address = strEndPoint,
                BasicHttpBinding = new BasicHttpBindingType
                {
                    Method = httpMethod.ToString().ToUpper(),
                    Timeout = 30000, /*30 secs*/
                    Headers = new BasicHttpBindingTypeHeaders { ContentType = "application/json", Accept = "*/*" }
                }
            };

            WebHeaderCollection token = authService.GetAuthHeaderToken();

            // WebHeaderCollection.ToString renders all auth headers as one text block of "Name:
            // value" lines, which is passed as the single custom header entry.
            endPoint.BasicHttpBinding.CustomHeaders = new[] { token.ToString() };
            IWebResponse webRequest = IoC.Resolve<IWebResponse>(typeof(IWebResponse).ToString());

            // GET and DELETE go through GetResponse with no body; PUT and POST go through
            // GetPostResponse with the payload encoded as UTF-8.
            switch (httpMethod)
            {
                case HttpsMethod.Get:
                case HttpsMethod.Delete:
                    {
                        result = webRequest.GetResponse(endPoint);
                        // A ProtocolError is logged as a 504 gateway timeout and the request is
                        // sent a second time. The second result is returned whatever it is, so at
                        // most two attempts are made.
                        if (result.StatusCode == WebExceptionStatus.ProtocolError)
                        {
                            Utility.Utility.TrackEvent("Failed/GatewayTimeout");
                            IErrorReport errorLogging = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
                            errorLogging.LogData(httpMethod + " " + strEndPoint + "  StatusCode:504 GatewayTimeout ", logType.Error);
                            result = webRequest.GetResponse(endPoint);
                        }
                    }
                    break;
                case HttpsMethod.Put:
                case HttpsMethod.Post:
                    {
                        result = webRequest.GetPostResponse(endPoint, payLoadContent, Encoding.UTF8);
                        // POST and PUT are logged the same way but not resent: the server may
                        // already have created or updated the account.
                        if (result.StatusCode == WebExceptionStatus.ProtocolError)
                        {
                            Utility.Utility.TrackEvent("Failed/GatewayTimeout");
                            IErrorReport errorLogging = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
                            errorLogging.LogData(httpMethod + " " + strEndPoint + "  StatusCode:504 GatewayTimeout ", logType.Error);
                        }
                    }
                    break;
            }

            // An HttpsMethod value outside the four cases returns the empty WebResult created at
            // the top.
            return result;
        }
        #endregion

        #region Public Methods Static Biller
        /// <summary>
        /// Gets StaticBiller List For Search
        /// </summary>
        /// <param name="strErrorDetail">error Code</param>
        /// <returns>True on success</returns>
        public bool PopulateStaticBillersList(out string strErrorDetail)
        {
            // The shared list is cleared before the request, so a failed call leaves it empty
            // rather than holding the previous results.
            BillPayHelper.Instance.StaticBillerItemList.Clear();
            WebResult result = MakeHttpsRequest(BillPayEndPoints.Instance.StaticBillerEndPoint);
            strErrorDetail = string.Empty;
            if (result != null && this.CheckResponseCode(result, BillPayEndPoints.Instance.StaticBillerEndPoint, out strErrorDetail, "GET")
            && !string.IsNullOrWhiteSpace(result.Response))
            {
                BillPayXmlParserHelper.ParseStaticBillerXmlResponse(result.Response, BillPayHelper.Instance.StaticBillerItemList);
            }

            // Success is judged by the list count, not by the response code: a successful reply
            // with no billers returns false with an empty error detail.
            return (BillPayHelper.Instance.StaticBillerItemList.Count > 0);
        }

        /// <summary>
        /// Search for StaticBiller
        /// </summary>
        /// <param name="searchBiller">searchBiller</param>
        /// <param name="strErrorDetail">error Code</param>
        /// <returns>True on success</returns>
        public bool SearchForStaticBiller(string searchBiller, out string strErrorDetail)
        {
            BillPayHelper.Instance.StaticBillerItemList.Clear();
            // The search text is percent-encoded so it cannot split the query string; for example
            // "AT&T" becomes "AT%26T".
            string strStaticBillerRequest = BillPayEndPoints.Instance.StaticBillerEndPoint + "?searchPattern=" + Uri.EscapeDataString(searchBiller);

            WebResult result = MakeHttpsRequest(strStaticBillerRequest);
            strErrorDetail = string.Empty;

            // Unlike PopulateStaticBillersList, this method passes the body to the parser without
            // checking it for blank text.
            if (result != null && this.CheckResponseCode(result, strStaticBillerRequest, out strErrorDetail, "GET"))
            {
                BillPayXmlParserHelper.ParseStaticBillerXmlResponse(result.Response, BillPayHelper.Instance.StaticBillerItemList);
            }

            return (BillPayHelper.Instance.StaticBillerItemList.Count > 0);
        }
        #endregion

        #region Public Methods - Biller
        /// <summary>
        /// Gets Biller List
        /// </summary>
        /// <param name="strErrorDetail">error Code</param>
        /// <returns>Biller List</returns>
        public List<BillerDetails> GetBillers(out string strErrorDetail)
        {
            // The list starts empty, so a failed call returns an empty list, not null.
            List<BillerDetails> billers = new List<BillerDetails>();
            WebResult result = MakeHttpsRequest(BillPayEndPoints.Instance.BillersEndPoint);
            strErrorDetail = string.Empty;
            if (result != null && this.CheckResponseCode(result, BillPayEndPoints.Instance.BillersEndPoint, out strErrorDetail, "GET")
            && !string.IsNullOrEmpty(result.Response))
            {
                billers = BillPayXmlParserHelper.ParseBillerXmlResponse(result.Response, true);
            }

            return billers;
        }

        /// <summary>
        /// Gets Biller List
        /// </summary>
        /// <param name="strBillerId">Biller Id</param>
        /// <param name="strErrorDetail">error Code</param>
        /// <returns>Biller List</returns>
        public List<BillerDetails> GetBillerById(string strBillerId, out string strErrorDetail)
        {
            // Unlike GetBillers, a failed or empty reply returns null here, so callers must check
            // for null.
            List<BillerDetails> billers = null;

            // For example, the id "123" gives BillersEndPoint + "/123".
            string strEndPoint = BillPayEndPoints.Instance.BillersEndPoint + "/" + strBillerId;

            WebResult result = MakeHttpsRequest(strEndPoint);
            strErrorDetail = string.Empty;
            if (result != null && this.CheckResponseCode(result, strEndPoint, out strErrorDetail, "GET") && !string.IsNullOrEmpty(result.Response))
            {
                billers = BillPayXmlParserHelper.ParseBillerXmlResponse(result.Response, false);
            }

            return billers;
        }
        #endregion

        #region "Accounts"
        /// <summary>
        /// Silence Mode - Password Only Accounts
        /// Create a Biller A/C
        /// </summary>
        /// <param name="billerAccountRequest">Biller account</param>
        /// <param name="strErrorDetail">error Code</param>
        /// <returns>Biller account Response</returns>
        public BillerAccountResponse PostBillerAccount(BillerAccountRequest billerAccountRequest, out string strErrorDetail)
        {
            return CreateOrUpdateBillerAccount(billerAccountRequest, out strErrorDetail, true);
        }
        /// <summary>
        /// Silence Mode - Password Only Accounts
        /// Update a Biller A/C
        /// </summary>
        /// <param name="billerAccountRequest">Biller account Request</param>
        /// <param name="strErrorDetail">error Code</param>
        /// <returns>Biller account Response</returns>
        public BillerAccountResponse PutBillerAccount(BillerAccountRequest billerAccountRequest, out string strErrorDetail)
        {
            return CreateOrUpdateBillerAccount(billerAccountRequest, out strErrorDetail, false);
        }

        /// <summary>
        /// Silence Mode - Password Only Accounts
        /// Create/Update a Biller A/C
        /// </summary>
        /// <param name="billerAccountRequest">Request</param>
        /// <param name="strErrorDetail">error Code</param>
        /// <param name="isPost">Post Or Put</param>
        /// <returns>returns biller response</returns>
        public BillerAccountResponse CreateOrUpdateBillerAccount(BillerAccountRequest billerAccountRequest, out string strErrorDetail, bool isPost = true)
        {
            // POST and PUT go to the same endpoint with the same indented JSON body; only the HTTP
            // verb differs.
            WebResult result = MakeHttpsRequest(BillPayEndPoints.Instance.BillerAccountsEndPoint, isPost ? HttpsMethod.Post : HttpsMethod.Put, JsonConvert.SerializeObject(billerAccountRequest, Newtonsoft.Json.Formatting.Indented));

            strErrorDetail = string.Empty;
            if (result != null)
            {
                // CheckResponseCode runs as the first argument, so the out detail is filled before
                // the response object is built. isAnOpenGetRequest is left false, so the body is
                // parsed as XML.
                return new BillerAccountResponse(this.CheckResponseCode(result, BillPayEndPoints.Instance.BillerAccountsEndPoint, out strErrorDetail, isPost ? "POST" : "PUT"), result.StatusCode, result.Response);
            }

            return null;
        }

        /// <summary>
        /// Gets Biller Account List or Get Biller Account by Id
        /// </summary>
        /// <param name="strErrorDetail">error Code</param>
        /// <param name="accountId">accountId</param>
        /// <returns>List</returns>
        public BillerAccountResponse GetBillerAccount(out string strErrorDetail, string accountId = null)
        {
            // With no id the whole collection is fetched; with an id such as "A1" the URL becomes
            // BillerAccountsEndPoint + "/A1".
            string strEndPoint = BillPayEndPoints.Instance.BillerAccountsEndPoint + (string.IsNullOrEmpty(accountId) ? string.Empty : "/" + accountId);
            WebResult result = MakeHttpsRequest(strEndPoint);

            strErrorDetail = string.Empty;
            if (result != null)
            {
                // The last argument is true only for the collection request, which makes
                // BillerAccountResponse parse JSON; a single account is parsed as XML.
                return new BillerAccountResponse(this.CheckResponseCode(result, strEndPoint, out strErrorDetail, "GET"),
                    result.StatusCode,
                    result.Response,
                    string.IsNullOrEmpty(accountId));
            }

            return null;
        }

        /// <summary>
        /// Deletes Biller Account
        /// </summary>
        /// <param name="accountId">accountId</param>
        /// <param name="strErrorDetail">error Code</param>
        /// <returns>true on success</returns>
        public bool DeleteBillerAccount(string accountId, ref string strErrorDetail)
        {
            string url = BillPayEndPoints.Instance.BillerAccountsEndPoint + "/" + accountId;
            WebResult result = MakeHttpsRequest(url, HttpsMethod.Delete);

            // If result is null, CheckResponseCode is not reached and strErrorDetail keeps the
            // caller's value, because it is passed by ref.
            return result != null && this.CheckResponseCode(result, url, out strErrorDetail, "DELETE");
        }
        #endregion
    }
}
