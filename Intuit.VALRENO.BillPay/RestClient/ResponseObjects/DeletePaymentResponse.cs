/*
 * Reads the reply to a payment cancellation. The constructor sends the body to the success parser
 * or the failure parser according to the flag it is given. A successful XML reply rooted at
 * cancelPaymentResult fills the error code, description, reference id, status text and the
 * retry-after-rejection flag. A failed reply is turned into ErrorInformation and ErrorMessage.
 * Parsing problems never escape the constructor.
 */
namespace Intuit.VALRENO.BillPay.RestClient.ResponseObjects
{
  using System;
  using System.IO;
  using System.Text;
  using System.Xml;
  using System.Xml.XPath;
  using Intuit.Dalvevik.Quicken.Interface;
  using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
  using Resource;

    /// <summary>
    /// Delete payment response
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal class DeletePaymentResponse
    {
        /// <summary>
        /// Initializes a new instance of the DeletePaymentResponse class.
        /// Parses the Success And Failure Response
        /// </summary>
        /// <param name="success">Success</param>
        /// <param name="responseData">Response</param>
        public DeletePaymentResponse(bool success, string responseData)
        {
            // Unlike BillerAccountResponse, the body is not stored; it is passed straight to the
            // parser.
            this.ResultsAvailable = success;
            if (this.ResultsAvailable)
            {
                this.ParseSuccessfullResponse(responseData);
            }
            else
            {
                this.ParseFailureResponse(responseData);
            }
        }

        /// <summary>
        /// Gets or sets ResultsAvailable
        /// </summary>
        public bool ResultsAvailable { get; set; }

        /// <summary>
        /// Gets or sets tryCancelAfterCancelRejected
        /// </summary>
        public bool TryCancelAfterCancelRejected { get; set; }

        /// <summary>
        /// Gets or sets errorCode
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets errorDescription
        /// </summary>
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Gets or sets referenceId
        /// </summary>
        public string ReferenceId { get; set; }

        /// <summary>
        /// Gets or sets statusAsString
        /// </summary>
        public string StatusAsString { get; set; }

        /// <summary>
        /// Gets or sets ErrorInformation
        /// </summary>
        public ErrorInfo ErrorInformation { get; set; }

        /// <summary>
        /// Gets or sets ErrorMessage
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Parses Failure response
        /// </summary>
        /// <param name="responseData">Failure Response</param>
        private void ParseFailureResponse(string responseData)
        {
            try
            {
                // Any exception, including one from a failure body that cannot be parsed, falls
                // back to the generic unknown-error text and is neither logged nor tracked.
                this.ErrorInformation = Utility.Utility.ParseFailureResponse(responseData);
                this.ErrorMessage = this.ErrorInformation.Message;
            }
            catch(Exception )
            {
                this.ErrorMessage = BillPayResource.UnknownErrorMessageMessage;
            }
        }

        /// <summary>
        /// Parses Success response
        /// </summary>
        /// <param name="responseData">Success Response</param>
        private void ParseSuccessfullResponse(string responseData)
        {
            try
            {
                // A blank success body sets the unknown-error message while ResultsAvailable stays
                // true.
                if (!string.IsNullOrWhiteSpace(responseData))
                {
                    // DTDs are ignored and no resolver is set, so the reply is read without
                    // loading outside content.
                    XPathDocument xpathDocument = new XPathDocument(XmlReader.Create(new StringReader(responseData), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    XPathNavigator xpathNav = xpathDocument.CreateNavigator();
                    xpathNav.MoveToRoot();
                    xpathNav.MoveToFirstChild();

                    // Only a root named cancelPaymentResult with child nodes is read; another root
                    // leaves every field unset.
                    if (xpathNav.NodeType == XPathNodeType.Element && xpathNav.HasChildren && xpathNav.Name == "cancelPaymentResult")
                    {
                        // childNav is the same navigator object as xpathNav, so walking the
                        // children moves both; MoveToParent after the loop returns the navigator
                        // to the root element.
                        XPathNavigator childNav = xpathNav;
                        childNav.MoveToFirstChild();
                        do
                        {
                            if (childNav.Name == "errorCode")
                            {
                                this.ErrorCode = childNav.Value;
                            }
                            else if (childNav.Name == "errorDescription")
                            {
                                this.ErrorDescription = childNav.Value;
                            }
                            else if (childNav.Name == "referenceID")
                            {
                                this.ReferenceId = childNav.Value;
                            }
                            else if (childNav.Name == "statusAsString")
                            {
                                this.StatusAsString = childNav.Value;
                            }
                            else if (childNav.Name == "tryCancelAfterCancelRejected")
                            {
                                // Only the exact lower-case text "true" gives true; "True" or "1"
                                // give false.
                                this.TryCancelAfterCancelRejected = childNav.Value == "true";
                            }

                        } while (childNav.MoveToNext());
                        xpathNav.MoveToParent();
                    }
                }
                else
                {
                    this.ErrorMessage = BillPayResource.UnknownErrorMessageMessage;
                }
            }
            catch (Exception ex)
            {
                // A malformed success body is tracked and logged. Fields read before the error
                // keep their values, and ErrorMessage is not set.
                Utility.Utility.TrackEvent("Failed/DeletePaymentParseSuccessfullResponse");
                IErrorReport errorReport = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
                errorReport.LogData("Exception in ParseCreateStaticBillerResponse " + ex.Message, logType.Error);
            }
        }


    }
}
