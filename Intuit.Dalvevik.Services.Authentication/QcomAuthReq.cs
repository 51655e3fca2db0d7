using System.Xml.Serialization;

using Intuit.Dalvevik.Services.Authentication.Resources.Strings;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// Strongly typed class, to hold QComponents Authentication Request
    /// </summary>
    [XmlRoot("QcomAuthReq", IsNullable=false, ElementName="QcomAuthReq")]
    public class QcomAuthReq
    {
        /// <summary>
        /// QcomAuthReq class constructor
        /// </summary>
        public QcomAuthReq()
        {
            // ProductID comes from resources and the product key from IAuth, which leaves only
            // AuthID for the caller. XmlSerializer needs this parameterless constructor, so
            // deserializing also performs these lookups and requires IAuth to be registered.
            IAuth coreAuthInterface = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");

            ProductID = AuthenticationResources.ProductID;
            IntuMacsPdtCode = coreAuthInterface.GetProductKey();
        }

        /// <summary>
        /// Member to hold ProductID
        /// </summary>
        [XmlElement("ProductID")]
        public string ProductID
        {
            get;
            set;
        }

        /// <summary>
        /// Member to hold AuthID
        /// </summary>
        [XmlElement("AuthID")]
        public string AuthID
        {
            get;
            set;
        }

        /// <summary>
        /// Member to hold IntuMacsPdtCode
        /// </summary>
        [XmlElement("IntuMacsPdtCode")]
        public string IntuMacsPdtCode
        {
            get;
            set;
        }
    }
}
