/*
 * Turns a biller-account reply into typed fields. The constructor stores the raw body, then runs
 * the success or failure parser according to the flag it receives from CheckResponseCode.
 * Successful replies to a collection request are read as JSON into BillerAccounts. Replies for one
 * account, or for a create or update, are read as XML into BillerAccount, ListSecurityAnswers and
 * SiteErrorMessage. Failure replies are turned into ErrorInformation and ErrorMessage. Parsing
 * errors are caught, tracked and logged, and their message is left in ErrorMessage instead of
 * being thrown to the caller.
 */
namespace Intuit.VALRENO.BillPay.RestClient.ResponseObjects
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Net;
  using System.Text;
  using System.Xml;
  using System.Xml.XPath;
  using Intuit.VALRENO.BillPay.RestClient.RequestObjects;
  using Newtonsoft.Json;
  using Intuit.Dalvevik.Quicken.Interface;
  using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
  using Resource;

    /// <summary>
    /// Account Response
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal class BillerAccountResponse
    {
        /// <summary>
        /// Raw reply body, kept for the parse methods, which read it instead of taking it as a
        /// parameter.
        /// </summary>
        private readonly string responseData;

        /// <summary>
        /// Initializes a new instance of the BillerAccountResponse class.
        /// Parses the Success And Failure Response
        /// </summary>
        /// <param name="success">Success</param>
        /// <param name="statusCode">Status code</param>
        /// <param name="responseData">Response</param>
        /// <param name="isAnOpenGetRequest">Get request for all accounts</param>
        public BillerAccountResponse(bool success, WebExceptionStatus statusCode, string responseData, bool isAnOpenGetRequest = false)
        {
            // Both containers are created before parsing because the parsers write into them; on a
            // failed or empty reply they stay empty rather than null.
            this.BillerAccount = new BillerAccount { };
            this.BillerAccounts = new BillerAccounts { };
            // The body and the request kind must be set before the parse call below, since
            // ParseSuccessfullResponse reads both.
            this.responseData = responseData;
            this.IsAnOpenGetRequest = isAnOpenGetRequest;
            this.WebExceptionStatusCode = statusCode;
            this.ResultsAvailable = success;
            this.IsMfaAccount = false;
            // The branch follows only the success flag; the body of a failed reply is never read
            // as account data.
            if (this.ResultsAvailable)
            {
                this.ParseSuccessfullResponse();
            }
            else
            {
                this.ParseFailureResponse();
            }
        }

        /// <summary>
        /// Gets or sets ErrorInformation
        /// </summary>
        public ErrorInfo ErrorInformation { get; set; }

        /// <summary>
        /// Gets or sets IsAnGetRequest
        /// </summary>
        public bool IsAnOpenGetRequest { get; set; }

        /// <summary>
        /// Gets or sets BillerAccounts
        /// </summary>
        public BillerAccounts BillerAccounts { get; set; }

        /// <summary>
        /// Gets or sets BillerAccount
        /// </summary>
        public BillerAccount BillerAccount { get; set; }

        /// <summary>
        /// Gets or sets ResultsAvailable
        /// </summary>
        public bool ResultsAvailable { get; set; }

        /// <summary>
        /// Gets or sets ErrorMessage
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets SiteErrorMessage
        /// </summary>
        public string SiteErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets Model
        /// </summary>
        public string Model { get; set; }
                
        /// <summary>
        /// Gets or sets list of security question, answers
        /// </summary>
        public List<SecurityAnswers> ListSecurityAnswers { get; set; }

        /// <summary>
        /// Gets or sets ISMfaAccount
        /// </summary>
        public bool IsMfaAccount { get; set; }

        /// <summary>
        /// Gets or sets WebExceptionStatusCode
        /// </summary>
        public WebExceptionStatus WebExceptionStatusCode { get; set; }

        /// <summary>
        /// Parses Failure response
        /// </summary>
        private void ParseFailureResponse()
        {
            try
            {
                // A blank failure body has nothing to parse, so the generic unknown-error text
                // from the resources is used.
                if (!string.IsNullOrWhiteSpace(this.responseData))
                {
                    this.ErrorInformation = Utility.Utility.ParseFailureResponse(this.responseData);
                    // Any exception here, including one from reading Message, goes to the catch,
                    // which puts the exception text into ErrorMessage.
                    this.ErrorMessage = this.ErrorInformation.Message;
                }
                else
                {
                    this.ErrorMessage = BillPayResource.UnknownErrorMessageMessage;
                }
            }
            catch (Exception ex)
            {
                //skipping errors if the response is not a proper xml.
                Utility.Utility.TrackEvent("Failed/ParseFailureResponse");
                this.ErrorMessage = ex.Message;
                IErrorReport errorReport = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
                errorReport.LogData("Exception in BillerAccountResponse " + ex.Message, logType.Error);
            }
        }

        /// <summary>
        /// Parses Success response
        /// </summary>
        private void ParseSuccessfullResponse()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.responseData))
                {
                    // Only the open collection GET is JSON; single-account GETs and the POST and
                    // PUT replies are XML.
                    if (this.IsAnOpenGetRequest)
                    {
                        this.ParseJsonResponse();
                    }
                    else
                    {
                        //Old Get,POST,PUT -- XML requests
                        this.ParseXmlResponse();
                    }
                }
                else
                {
                    // A success with a blank body keeps ResultsAvailable true but still sets the
                    // unknown-error message, so callers may see both.
                    this.ErrorMessage = BillPayResource.UnknownErrorMessageMessage;
                }
            }
            catch (Exception ex)
            {
                // A malformed body keeps whatever fields were filled before the error, and the
                // exception message is recorded.
                this.ErrorMessage = ex.Message;
                //skipping errors if the response is not a proper xml.
                Utility.Utility.TrackEvent("Failed/ParseSuccessfullResponse");
                IErrorReport errorReport = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
                errorReport.LogData("Exception in BillerAccountResponse " + ex.Message, logType.Error);
            }
        }

        /// <summary>
        /// Parses Json Response
        /// </summary>
        private void ParseJsonResponse()
        {
            try
            {
                // First tries to read billAccount as an array of accounts.
                BillerAccountsParser userBillerAccounts = JsonConvert.DeserializeObject<BillerAccountsParser>(this.responseData);
                foreach (BillerAccount account in userBillerAccounts.BillerAccount)
                {
                    // The collection is keyed by AccountId, and adding a second item with the same
                    // key would throw, so repeated ids are skipped and the first occurrence is
                    // kept.
                    if (!this.BillerAccounts.BillerAccount.Contains(account.AccountId))
                    {
                        this.BillerAccounts.BillerAccount.Add(account);
                    }
                }
            }
            catch (JsonSerializationException)
            {
                //if deserialization fails means the response is for loner collections.
                BillerAccountsLoner accountLaoner = JsonConvert.DeserializeObject<BillerAccountsLoner>(this.responseData);
                
                // When billAccount holds a single object rather than an array, the list
                // deserialization throws JsonSerializationException, and the reply is read again
                // as one account that becomes a one-item collection. Other exceptions go up to
                // ParseSuccessfullResponse.
                if (accountLaoner != null && accountLaoner.BillerAccount != null)
                {
                    this.BillerAccounts = new BillerAccounts
                    {
                        BillerAccount = new BillerAccountsCollection { accountLaoner.BillerAccount }
                    };
                }
            }
        }        
        
        /// <summary>
        /// Parses Xml Response
        /// </summary>
        private void ParseXmlResponse()
        {
            // The text is read as it is. DTDs are ignored and no resolver is used, so no outside
            // content is loaded.
            XPathDocument xpathDocument = new XPathDocument(XmlReader.Create(new StringReader(this.responseData), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
            XPathNavigator xpathNav = xpathDocument.CreateNavigator();
            xpathNav.MoveToRoot();
            // Positions the navigator on the document element, the first child of the root.
            xpathNav.MoveToFirstChild();

            // Only a root named billerAccount with child nodes is read; any other root leaves
            // BillerAccount empty without setting an error.
            if (xpathNav.NodeType == XPathNodeType.Element && xpathNav.HasChildren && xpathNav.Name == "billerAccount")
            {
                // XPathNavigator is a reference type, so childNav is the same object as xpathNav,
                // and moving one moves the other. That is why each nested block below moves back
                // to its parent before the outer loop calls MoveToNext.
                XPathNavigator childNav = xpathNav;
                childNav.MoveToFirstChild();
                do
                {
                    // Element names are compared exactly, case included; unrecognised children are
                    // skipped.
                    if (childNav.Name == "accountID")
                    {
                        this.BillerAccount.AccountId = childNav.Value;
                    }
                    else if (childNav.Name == "accountStatus")
                    {
                        this.BillerAccount.AccountStatus = childNav.Value;
                    }
                    else if (childNav.Name == "credentialFields")
                    {
                        XPathNavigator credentialNav = childNav;
                        credentialNav.MoveToFirstChild();
                        this.BillerAccount.CredentialFields = new CredentialFields { };
                        do
                        {
                            if (credentialNav.Name == "customField1")
                            {
                                this.BillerAccount.CredentialFields.CustomField1 = credentialNav.Value;
                            }
                            else if (credentialNav.Name == "customField2")
                            {
                                this.BillerAccount.CredentialFields.CustomField2 = credentialNav.Value;
                            }
                            else if (credentialNav.Name == "password")
                            {
                                this.BillerAccount.CredentialFields.Password = credentialNav.Value;
                            }
                            else if (credentialNav.Name == "userName")
                            {
                                this.BillerAccount.CredentialFields.UserName = credentialNav.Value;
                            }
                        } while (credentialNav.MoveToNext());
                        // Returns to credentialFields so the outer loop resumes with that
                        // element's next sibling.
                        credentialNav.MoveToParent();
                    }
                    else if (childNav.Name == "securityQuestions")
                    {
                        XPathNavigator xpathNavSecurityQue = childNav;                        
                        
                        // The list is created once and shared by every securityQuestions element,
                        // and each element adds at most one entry.
                        if (this.ListSecurityAnswers == null)
                        {
                            this.ListSecurityAnswers = new List<SecurityAnswers>();
                        }
                        xpathNavSecurityQue.MoveToFirstChild();
                        // One SecurityAnswers is built per securityQuestions element from its
                        // question, answer and optionList children.
                        SecurityAnswers securQue = new SecurityAnswers();                        
                        do
                        {
                            if (xpathNavSecurityQue.Name == "question")
                            {
                                securQue.Question = xpathNavSecurityQue.Value;
                            }
                            else if (xpathNavSecurityQue.Name == "answer")
                            {
                                securQue.Answer = xpathNavSecurityQue.Value;
                            } 
                            else if (xpathNavSecurityQue.Name == "optionList")
                            {
                                XPathNavigator xpathNavOptionList = xpathNavSecurityQue;
                                if (securQue.ListSecurityQueOptions == null)
                                {
                                    securQue.ListSecurityQueOptions = new List<string>();
                                }
                                xpathNavOptionList.MoveToFirstChild();
                                // Steps to the first child and then to its next sibling, so only
                                // the second child of optionList is read, and only when it is
                                // named value. For children (x, value) the trimmed value text is
                                // added; blank text is dropped.
                                xpathNavOptionList.MoveToNext();
                                if (xpathNavOptionList.Name == "value")
                                {
                                    string strQue = xpathNavOptionList.Value.Trim();
                                    if (!string.IsNullOrWhiteSpace(strQue))
                                    {
                                        securQue.ListSecurityQueOptions.Add(strQue);
                                    }
                                }
                                // Returns to optionList so the question loop continues with that
                                // element's next sibling.
                                xpathNavOptionList.MoveToParent();
                            }
                        } while (xpathNavSecurityQue.MoveToNext());

                        // Entries without a question are dropped, even if they carry an answer or
                        // options.
                        if (!string.IsNullOrWhiteSpace(securQue.Question))
                        {
                            this.ListSecurityAnswers.Add(securQue);
                        }
                        xpathNavSecurityQue.MoveToParent();
                    }
                    else if (childNav.Name == "displayName")
                    {
                        this.BillerAccount.DisplayName = childNav.Value;
                    }
                    else if (childNav.Name == "resultStatus")
                    {
                        this.BillerAccount.ResultStatus = childNav.Value;
                    }
                    else if (childNav.Name == "runningStatus")
                    {
                        this.BillerAccount.RunningStatus = childNav.Value;
                    }
                    else if (childNav.Name == "staticBillerID")
                    {
                        this.BillerAccount.StaticId = childNav.Value;
                    }
                    else if (childNav.Name == "lastUpdateTime")
                    {
                        DateTime lastUpdateTime;
                        // An unreadable timestamp falls back to the current local time, and the
                        // stored text uses the current culture's format, so it varies with the
                        // user's locale settings.
                        if (!DateTime.TryParse(childNav.Value, out lastUpdateTime))
                        {
                            lastUpdateTime = DateTime.Now;
                        }

                        this.BillerAccount.LastUpdateTime = lastUpdateTime.ToString(CultureInfo.CurrentCulture);
                    }
                    else if (childNav.Name == "siteErrorMessage")
                    {
                        // The site error message is stored on the response itself, not on
                        // BillerAccount.
                        this.SiteErrorMessage = childNav.Value;
                    }
                } while (childNav.MoveToNext());
                // Brings the shared navigator back to the document element after the last child.
                xpathNav.MoveToParent();
            }
        }

        /// <summary>
        /// Biller account list parser
        /// </summary>
        private class BillerAccountsParser
        {
            /// <summary>
            /// Gets or sets billerAccount
            /// </summary>
            [JsonProperty("billAccount")]
            public List<BillerAccount> BillerAccount { get; set; }
        }
    }
}
