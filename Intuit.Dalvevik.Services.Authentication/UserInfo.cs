using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Intuit.Dalvevik.Quicken.Interface.App;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// A profile update: the changed user details and the current password that allows them.
    /// </summary>
    [DataContract]
    public class UserInfo
    {
        [DataMember(Name = "userDetails")]
        public SignUpRequest UserDetails { get; set; }

        [DataMember(Name = "currentPassword", EmitDefaultValue = false)]
        public string CurrentPassword { get; set; }

        public string Serialize()
        {
            var stream = new MemoryStream();
            new DataContractJsonSerializer(typeof(UserInfo)).WriteObject(stream, this);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
