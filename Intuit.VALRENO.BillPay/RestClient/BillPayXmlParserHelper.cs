/*
 * Turns server XML responses into bill-pay model objects. Static billers go through Json.NET: the
 * XML is converted to JSON and read as a list first, then as a single item if that fails, and the
 * results are appended to a list the caller owns. Billers are walked with an XPathNavigator.
 * ParseBillerXmlResponse steps along the biller elements and passes the same navigator to
 * ParseBiller, which moves it in place and leaves it where the caller's MoveToParent and
 * MoveToNext reach the next biller. Both public methods catch all exceptions, record a tracking
 * event, log the message through the IErrorReport resolved from IoC, and report failure as -1 or
 * null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Utility;
using Newtonsoft.Json;
using Intuit.VALRENO.BillPay.Helper;

namespace Intuit.VALRENO.BillPay.RestClient
{
    internal static class BillPayXmlParserHelper
    {
        /// <summary>
        /// This method will parse the Xml response returned from server for StaticBiller.Converts Xml to object of type StaticBillersList    
        /// </summary>
        /// <param name="staticBillerXmlData">Reponse from server</param>
        /// <returns>Number of StaticBillersItem read from Xml string</returns>
        public static int ParseStaticBillerXmlResponse(string staticBillerXmlData, List<StaticBillerDetail> staticBillerItemList)
        {
            // Stays -1 unless a parse adds at least one item. On success it holds the whole list
            // count, including items already there: 3 existing plus 2 parsed returns 5.
            int staticBillersRead = -1;

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // No external resources are resolved while the text loads.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(staticBillerXmlData);
                // Serializing the document element makes its element name the single top-level
                // JSON property, which the root wrapper types are read against.
                string jsonText = JsonConvert.SerializeXmlNode(xmldoc.DocumentElement, Newtonsoft.Json.Formatting.Indented);

                try
                {
                    // Json.NET writes repeated elements as a JSON array but a lone element as an
                    // object. A response with one detail can therefore fail this list shape and
                    // fall through to the catch below.
                    StaticBillersListRoot list = JsonConvert.DeserializeObject<StaticBillersListRoot>(jsonText);
                    // An empty or missing list leaves the result at -1 and does not try the
                    // single-item shape.
                    if (list != null && list.StaticBillersList != null && list.StaticBillersList.StaticBillerDetail != null && list.StaticBillersList.StaticBillerDetail.Count > 0)
                    {
                        staticBillerItemList.AddRange(list.StaticBillersList.StaticBillerDetail);
                        staticBillersRead = staticBillerItemList.Count;
                    }

                }
                catch (JsonSerializationException)
                {
                    //Static biller details + TPP Only.
                    StaticBillersRoot root = JsonConvert.DeserializeObject<StaticBillersRoot>(jsonText);
                    // Exceptions from this fallback are not caught by the inner handler. They
                    // reach the outer catch, which returns -1.
                    if (root != null && root.StaticBillers != null && root.StaticBillers.StaticBillerDetail != null)
                    {
                        staticBillerItemList.Add(root.StaticBillers.StaticBillerDetail);
                        staticBillersRead = staticBillerItemList.Count;
                    }

                }

            }
            catch (Exception ex)
            {
                // Any failure, including malformed XML, is recorded and logged, and no items are
                // added.
                Utility.Utility.TrackEvent("Failed/ParseStaticBillerXmlResponse");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in ParseStaticBillerResponse " + ex.Message);
                staticBillersRead = -1;
            }

            return staticBillersRead;
        }

        /// <summary>
        /// This method will parse the Xml response returned from server for Billers.Converts Xml to a list of BillerDetails    
        /// </summary>
        /// <param name="xmlResponse">Reponse from server</param>
        /// <returns>List of BillerDetails read from Xml string, null if none was read</returns>
        internal static List<BillerDetails> ParseBillerXmlResponse(string xmlResponse, bool bIsBillersTagAvailable = true)
        {
            List<BillerDetails> biller_list = new List<BillerDetails>();

            try
            {
                // Null, empty or whitespace input skips parsing, and the method returns null.
                if (!string.IsNullOrWhiteSpace(xmlResponse))
                {
                    // The text is read as it is. DTDs are ignored and no resolver is used.
                    XPathDocument xmlDoc = new XPathDocument(XmlReader.Create(new StringReader(xmlResponse),
                        new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    var navigator = xmlDoc.CreateNavigator();
                    navigator.MoveToRoot();
                    // Moves from the document root onto the document element.
                    navigator.MoveToFirstChild();

                    if (navigator.NodeType == XPathNodeType.Element)
                    {
                        // With the flag set, the scan starts at the wrapper's first child, so the
                        // siblings walked are the biller elements. Without it, the document
                        // element itself is checked as the biller.
                        if (bIsBillersTagAvailable)
                            navigator.MoveToFirstChild();
                        {
                            do
                            {
                                // Siblings with other names are stepped over.
                                if (navigator.Name == "biller")
                                {
                                    var bill = ParseBiller(navigator);
                                    if (bill != null)
                                        biller_list.Add(bill);
                                    // ParseBiller leaves the shared navigator on a child of this
                                    // biller. Moving back to the parent is what lets MoveToNext
                                    // reach the next sibling.
                                    navigator.MoveToParent();
                                }
                            } while (navigator.MoveToNext());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Billers parsed before the exception stay in the list and are still returned.
                Utility.Utility.TrackEvent("Failed/ParseBillerXmlResponse");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in ParseBillerXmlResponse " + ex.Message);
            }

            // An empty result becomes null, so callers must test for null rather than for an empty
            // list.
            return biller_list.Count == 0 ? null : biller_list;
        }

        /// <summary>
        /// Reads one biller element's children into a BillerDetails. Unknown child names are
        /// ignored, and any exception drops the whole biller.
        /// </summary>
        private static BillerDetails ParseBiller(XPathNavigator navBiller)
        {
            BillerDetails biller;
            // Keeps the starting position, because nav below is the caller's own navigator and is
            // moved in place.
            XPathNavigator billerElement = navBiller.Clone();
            try
            {
                biller = new BillerDetails();

                //Read childrens
                XPathNavigator nav = navBiller;
                // nav and navBiller are the same object, so every move here also moves the
                // caller's navigator.
                nav.MoveToFirstChild();

                do
                {
                    if (nav.Name == "billPresentment")
                    {
                        // A fresh BillPresentment is made each time the element appears. Values
                        // missing from the XML keep their defaults.
                        biller.BillPresentment = new BillPresentment();
                        nav.MoveToFirstChild();
                        do
                        {
                            //Add BillPresentment based on if autopay or not
                            if (nav.Name == "amountDue")
                            {
                                // Invariant culture makes "12.50" read as 12.5 under any user
                                // locale. A non-numeric value throws, and the biller is returned
                                // as null.
                                biller.BillPresentment.AmountDue = Convert.ToDouble(nav.Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (nav.Name == "autoPay")
                            {
                                // Only the exact lowercase text true sets the flag; "True" or "1"
                                // read as false.
                                biller.BillPresentment.AutoPay = nav.Value == "true";
                            }
                            else if (nav.Name == "currencySymbol")
                            {
                                biller.BillPresentment.CurrencySymbol = nav.Value;
                            }
                            else if (nav.Name == "dueDate")
                            {
                                biller.BillPresentment.DueDate = nav.Value;
                            }
                            else if (nav.Name == "minimumPaymentDue")
                            {
                                biller.BillPresentment.MinimumPaymentDue = Convert.ToDouble(nav.Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (nav.Name == "paidStatus")
                            {
                                // These four values count as still due and FULL counts as done.
                                // Any other value leaves PaidStatus at its default.
                                if (nav.Value == "NOT_PAID"
                                    || nav.Value == "PARTIAL"
                                    || nav.Value == "MINIMUM"
                                    || nav.Value == "UNKNOWN")
                                {
                                    biller.BillPresentment.PaidStatus = BillerStatus.DueSoon;
                                }
                                else if (nav.Value == "FULL")
                                {
                                    biller.BillPresentment.PaidStatus = BillerStatus.Done;
                                }

                            }
                        }
                        while (nav.MoveToNext());

                        // Returns to the billPresentment element so the outer loop continues among
                        // the biller's direct children.
                        nav.MoveToParent();
                    }
                    else if (nav.Name == "billerConfiguration")
                    {
                        nav.MoveToFirstChild();
                        do
                        {
                            if (nav.Name == "achEnabled")
                            {
                                biller.AchEnabled = nav.Value == "true";
                            }
                            else if (nav.Name == "creditCardEnabled")
                            {
                                biller.CreditCardEnabled = nav.Value == "true";
                            }
                            else if (nav.Name == "lastDigits")
                            {
                                biller.LastDigits = nav.Value;
                            }
                        }
                        while (nav.MoveToNext());

                        // Same return step as for billPresentment, so the next sibling of
                        // billerConfiguration is read.
                        nav.MoveToParent();
                    }
                    else if (nav.Name == "billerID")
                    {
                        biller.BillerId = nav.Value;
                    }
                    else if (nav.Name == "externalID1")
                    {
                        biller.ExternalId1 = nav.Value;
                    }
                    else if (nav.Name == "externalID2")
                    {
                        biller.ExternalId2 = nav.Value;
                    }
                    else if (nav.Name == "staticBiller")
                    {
                        nav.MoveToFirstChild();
                        do
                        {
                            if (nav.Name == "displayName")
                            {
                                biller.DisplayName = nav.Value;
                            }
                            else if (nav.Name == "model")
                            {
                                biller.Model = nav.Value;
                            }
                            else if (nav.Name == "staticBillerID")
                            {
                                biller.StaticBillerId = nav.Value;
                            }
                        }
                        while (nav.MoveToNext());

                        // Same return step for the staticBiller group.
                        nav.MoveToParent();
                    }
                }
                while (navBiller.MoveToNext());

            }
            catch (Exception)
            {
                // The failure may come inside a nested group: the navigator is put back on a child
                // of the biller, as on success, so the caller still reaches the next biller.
                navBiller.MoveTo(billerElement);
                navBiller.MoveToFirstChild();
                // A null result makes the caller skip this biller and carry on with the next one.
                biller = null;
            }

            return biller;
        }
    }
}
