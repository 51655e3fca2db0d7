using System.Runtime.Serialization;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The result of an identity-service call. An error reply of the service is this contract in
    /// JSON, its code given by name in ResponseCodeString.
    /// </summary>
    [DataContract]
    public class SignUpResponse
    {
        public SignUpResponse()
        {
        }

        public SignUpResponse(SignUpReturnCode responseCode)
        {
            ResponseCodeEnum = responseCode;
        }

        public SignUpReturnCode ResponseCodeEnum { get; set; }

        [DataMember(Name = "code", EmitDefaultValue = false)]
        public string ResponseCodeString { get; set; }

        [DataMember(Name = "message", EmitDefaultValue = false)]
        public string ResponseMessage { get; set; }
    }
}
