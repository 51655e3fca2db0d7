/*
 * DataContractJsonSerializer turns this contract into the JSON body, using the data-member names.
 * Serialize writes the whole object, nested structs and arrays included, to a memory stream and
 * returns its UTF-8 text. The nested types are structs, so EmailDetails can never be null. It also
 * lacks EmitDefaultValue = false, so it is written even when unset, unlike the arrays.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// An identity-service user in its JSON form: sent to sign up or update a user, and read back
    /// from the profile. Members left null are not sent.
    /// </summary>
    [DataContract]
    public class SignUpRequest
    {
        /// <summary>Security levels; the sign-up names share the values of the profile names.</summary>
        public enum eSecurityLevel
        {
            /// <summary>
            /// Aliases share values: High and Two are both 0, Low and Zero are both 1.
            /// SecurityLevel below is a string, so these names reach the JSON only after the caller
            /// converts them to text.
            /// </summary>
            High,
            Two = High,
            Low,
            Zero = Low
        }

        /// <summary>
        /// MOB and MOBILE are both 0. PhoneStruct.Type is a string, so the enum is not serialized
        /// directly.
        /// </summary>
        public enum ePhoneType
        {
            MOBILE,
            MOB = MOBILE
        }

        [DataContract]
        public struct EmailStruct
        {
            [DataMember(Name = "address", EmitDefaultValue = false)]
            public string EmailID;

            /// <summary>
            /// Without EmitDefaultValue = false, primary is written even when false.
            /// </summary>
            [DataMember(Name = "primary")]
            public bool IsPrimary;

            [DataMember(Name = "status", EmitDefaultValue = false)]
            public string EmailIDStatus;
        }

        [DataContract]
        public struct PhoneStruct
        {
            [DataMember(Name = "id", EmitDefaultValue = false)]
            public string ID;

            [DataMember(Name = "type", EmitDefaultValue = false)]
            public string Type;

            /// <summary>
            /// As with email, primary is written even when false.
            /// </summary>
            [DataMember(Name = "primary")]
            public bool IsPrimary;

            [DataMember(Name = "phoneNumber", EmitDefaultValue = false)]
            public string PhoneNumber;

            [DataMember(Name = "status", EmitDefaultValue = false)]
            public string PhoneStatus;
        }

        [DataContract]
        public struct FullNameStruct
        {
            [DataMember(Name = "givenName", EmitDefaultValue = false)]
            public string GivenName;

            [DataMember(Name = "surName", EmitDefaultValue = false)]
            public string SurName;
        }

        [DataContract]
        public struct AddressStruct
        {
            [DataMember(Name = "id", EmitDefaultValue = false)]
            public string ID;

            [DataMember(Name = "type", EmitDefaultValue = false)]
            public string Type;

            /// <summary>
            /// Written even when false, like the other primary flags.
            /// </summary>
            [DataMember(Name = "primary")]
            public bool IsPrimary;

            [DataMember(Name = "address1", EmitDefaultValue = false)]
            public string Address1;

            [DataMember(Name = "address2", EmitDefaultValue = false)]
            public string Address2;

            [DataMember(Name = "cityOrLocality", EmitDefaultValue = false)]
            public string CityOrLocality;

            [DataMember(Name = "stateOrProvince", EmitDefaultValue = false)]
            public string StateOrProvince;

            [DataMember(Name = "postalCode", EmitDefaultValue = false)]
            public string PostalCode;

            [DataMember(Name = "country", EmitDefaultValue = false)]
            public string Country;

            [DataMember(Name = "recipientName", EmitDefaultValue = false)]
            public string RecipientName;

            [DataMember(Name = "phone", EmitDefaultValue = false)]
            public string Phone;

            /// <summary>
            /// Active, Shared and the two default flags are strings, not booleans, so they
            /// serialize as JSON strings and are dropped only when null.
            /// </summary>
            [DataMember(Name = "active", EmitDefaultValue = false)]
            public string Active;

            [DataMember(Name = "shared", EmitDefaultValue = false)]
            public string Shared;

            [DataMember(Name = "defaultBilling", EmitDefaultValue = false)]
            public string DefaultBilling;

            [DataMember(Name = "defaultShipping", EmitDefaultValue = false)]
            public string DefaultShipping;
        }

        [DataContract]
        public struct ChallengeQuestionAnswerStruct
        {
            [DataMember(Name = "question", EmitDefaultValue = false)]
            public string ChallengeQuestion;

            [DataMember(Name = "answer", EmitDefaultValue = false)]
            public string ChallengeAnswer;
        }

        [DataMember(Name = "userId", EmitDefaultValue = false)]
        public string UserID;

        [DataMember(Name = "username", EmitDefaultValue = false)]
        public string Username;

        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password;

        [DataMember(Name = "securityLevel", EmitDefaultValue = false)]
        public string SecurityLevel;

        /// <summary>
        /// A default EmailStruct still serializes as "email":{"primary":false}, because its null
        /// address and status are omitted but primary is not.
        /// </summary>
        [DataMember(Name = "email")]
        public EmailStruct EmailDetails;

        /// <summary>
        /// Null arrays are left out, but an empty array is written as [].
        /// </summary>
        [DataMember(Name = "phone", EmitDefaultValue = false)]
        public PhoneStruct[] PhoneDetails;

        [DataMember(Name = "fullName", EmitDefaultValue = false)]
        public FullNameStruct[] FullNameDetails;

        [DataMember(Name = "address", EmitDefaultValue = false)]
        public AddressStruct[] AddressDetails;

        [DataMember(Name = "challengeQuestionAnswer", EmitDefaultValue = false)]
        public ChallengeQuestionAnswerStruct[] ChallengeQuestionAnswer;

        public string Serialize()
        {
            var stream = new MemoryStream();
            new DataContractJsonSerializer(typeof(SignUpRequest)).WriteObject(stream, this);
            // ToArray returns only the bytes written, not the stream's spare buffer capacity, so
            // the text has no trailing zero characters.
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
