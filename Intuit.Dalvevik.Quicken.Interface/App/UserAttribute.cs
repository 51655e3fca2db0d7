using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// User attributes of the identity service, each a name and value in a namespace.
    /// </summary>
    [DataContract]
    public class UserAttribute
    {
        [DataContract]
        public struct AttributeStruct
        {
            [DataMember(Name = "namespace", EmitDefaultValue = false)]
            public string Namespace;

            [DataMember(Name = "name", EmitDefaultValue = false)]
            public string Name;

            [DataMember(Name = "value", EmitDefaultValue = false)]
            public string Value;
        }

        [DataMember(Name = "attributes")]
        public AttributeStruct[] Attributes;

        public string Serialize()
        {
            var stream = new MemoryStream();
            new DataContractJsonSerializer(typeof(UserAttribute)).WriteObject(stream, this);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
