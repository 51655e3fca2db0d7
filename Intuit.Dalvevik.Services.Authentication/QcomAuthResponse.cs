using System.Xml.Serialization;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// Strongly typed class, to hold QComponents Authentication Response
    /// </summary>
    [XmlRoot("QcomAuthResp", IsNullable=false, ElementName="QcomAuthResp")]
    public class QcomAuthResponse
    {
        /// <summary>
        /// QcomAuthResponse class constructor
        /// </summary>
        public QcomAuthResponse()
        {
        }

        /// <summary>
        /// Member to hold Error code
        /// </summary>
        [XmlElement("ErrorCode")]
        public int ErrorCode
        {
            // If the element is absent, the value stays 0 after deserialization. A non-numeric
            // value makes XmlSerializer throw.
            get;
            set;
        }

        /// <summary>
        /// Member to hold customer registration indicator
        /// </summary>
        [XmlElement("CustRegInd")]
        public string CustRegInd
        {
            // Kept as the raw string, and null when the element is absent.
            get;
            set;
        }

        /// <summary>
        /// Member to hold registration ticket id
        /// </summary>
        [XmlElement("RegTicketID")]
        public string RegTicketID
        {
            get;
            set;
        }
    }
}
