using System.Xml.Serialization;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// Strongly typed struct, to hold the canada registration response
    /// </summary>
    [XmlRoot("response", IsNullable = false, ElementName = "response")]
    public class RegistrationResponse
    {
        /// <summary>
        /// Member to hold Regsitration identifier
        /// </summary>
        [XmlElement("reg-id")]
        public string RegID { get; set; }

        /// <summary>
        /// Member to hold status
        /// </summary>
        [XmlElement("status")]
        public StatusStruct status { get; set; }

        /// <summary>
        /// Strongly typed struct to hold status
        /// </summary>
        public struct StatusStruct
        {
            /// <summary>
            /// Status message
            /// </summary>
            [XmlElement("status-message")]
            public string StatusMessage { get; set; }

            /// <summary>
            /// Error detail
            /// </summary>
            [XmlElement("error-detail")]
            public string ErrorDetail { get; set; }
        }
    }
}
