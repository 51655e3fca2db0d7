using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Quicken.Interface.IniReader;

namespace QInformationSender
{
    /// <summary>
    /// Reads the connection log tool's XML (financial institutions and their connection data)
    /// for the support upload, and fills in the texts of its error codes.
    /// </summary>
    public class FIInfoXMLParser
    {
        private const string ErrorCodesIni = "CCErrorCodes.ini";
        private const string ErrorCodesSection = "ErrorCodes";

        /// <summary>
        /// One line per element below the root: its name, attributes and text. Empty when the file
        /// is missing or not XML. The flag's role is not known; the log sender passes false.
        /// </summary>
        public string Parse(string xmlPath, bool flag)
        {
            try
            {
                if (!File.Exists(xmlPath))
                {
                    return string.Empty;
                }
                var lines = XDocument.Load(xmlPath).Root.Descendants().Select(e =>
                    (e.Name.LocalName + ": " + string.Join(", ", e.Attributes().Select(a => a.Name.LocalName + "=" + a.Value))
                    + (e.HasElements ? string.Empty : " " + e.Value)).Trim());
                return string.Join(Environment.NewLine, lines);
            }
            catch (XmlException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets the ErrorText attribute of every element of the XML file that has an ErrorCode,
        /// from the [ErrorCodes] section of CCErrorCodes.ini beside it. Nothing escapes: a failure
        /// is only logged.
        /// </summary>
        public void UpdateCCErrorFile(string xmlPath)
        {
            try
            {
                var document = XDocument.Load(xmlPath);
                var errorCodes = new IniParser(Path.Combine(Path.GetDirectoryName(xmlPath), ErrorCodesIni));
                foreach (var element in document.Descendants().Where(e => e.Attribute("ErrorCode") != null))
                {
                    element.SetAttributeValue("ErrorText", errorCodes.Read(element.Attribute("ErrorCode").Value, ErrorCodesSection, string.Empty));
                }
                document.Save(xmlPath);
            }
            catch (Exception e)
            {
                var errorReport = IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport");
                if (errorReport != null)
                {
                    errorReport.LogData("Error while updating the CC error file: " + e.Message, logType.WARNING);
                }
            }
        }
    }
}
