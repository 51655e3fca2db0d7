/*
 * Declares the data contracts that a user-info JSON reply is read into: UserInfoResponse is the
 * root, and its members hold lists of FullName, Address and Phone entries, one Email object and
 * internal challenge question answers. Each DataMember name is the JSON key its property maps to.
 * Constructors and setters are internal, so code outside the assembly can only read these objects
 * once they are filled in.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intuit.Spc.Authorization.Data
{
    /// <summary>
    /// The JSON keys are lower camel case while the properties are not, so matching rests only on
    /// the DataMember names: renaming a property keeps it working, but changing a Name changes
    /// which key is read.
    /// </summary>
    [DataContract]
    public class UserInfoResponse
    {
        internal UserInfoResponse() { }

        [DataMember(Name = "userId")]
        public string UserId { get; internal set; }
        [DataMember(Name = "username")]
        public string Username { get; internal set; }
        [DataMember(Name = "namespaceId")]
        public string NamespaceId { get; internal set; }
        /// <summary>
        /// SecurityLevel and ChallengeQuestionAnswer are filled from the JSON like the rest but are
        /// internal, so callers outside the assembly never see them.
        /// </summary>
        [DataMember(Name = "securityLevel")]
        internal string SecurityLevel { get; set; }
        [DataMember(Name = "challengeQuestionAnswer")]
        internal List<ChallengeQuestionAnswer> ChallengeQuestionAnswer { get; set; }
        [DataMember(Name = "fullName")]
        public List<FullName> FullNames { get; internal set; }
        /// <summary>
        /// DisplayName is a list of plain strings, unlike FullNames, whose entries hold separate
        /// name parts.
        /// </summary>
        [DataMember(Name = "displayName")] public List<string> DisplayName { get; internal set; }
        [DataMember(Name = "address")]
        public List<Address> Addresses { get; internal set; }
        [DataMember(Name = "phone")]
        public List<Phone> Phones { get; internal set; }
        /// <summary>
        /// Emails holds a single Email object, so the "email" value is read as one JSON object, not
        /// as an array like "address" or "phone".
        /// </summary>
        [DataMember(Name = "email")]
        public Email Emails { get; internal set; }
        [DataMember(Name = "userIdPseudonym")]
        public string UserIdPseudonym { get; internal set; }

    }

    /// <summary>
    /// A key missing from the JSON leaves its property at the type default: null for strings and
    /// false for flags such as Primary, Active, DefaultShipping and DefaultBilling.
    /// </summary>
    [DataContract]
    public class Address
    {
        internal Address() { }

        [DataMember(Name = "id")]
        public string ID { get; internal set; }
        [DataMember(Name = "type")]
        public string Type { get; internal set; }
        [DataMember(Name = "primary")]
        public bool Primary { get; internal set; }
        [DataMember(Name = "address1")]
        public string Address1 { get; internal set; }
        [DataMember(Name = "address2")]
        public string Address2 { get; internal set; }
        [DataMember(Name = "cityOrLocality")]
        public string CityOrLocality { get; internal set; }
        [DataMember(Name = "stateOrProvince")]
        public string StateOrProvince { get; internal set; }
        [DataMember(Name = "postalCode")]
        public string PostalCode { get; internal set; }
        [DataMember(Name = "country")]
        public string Country { get; internal set; }
        [DataMember(Name = "recipientName")]
        public string RecipientName { get; internal set; }
        [DataMember(Name = "shared")]
        internal bool Shared { get; set; }
        [DataMember(Name = "active")]
        public bool Active { get; internal set; }
        [DataMember(Name = "defaultShipping")]
        public bool DefaultShipping { get; internal set; }
        [DataMember(Name = "defaultBilling")]
        public bool DefaultBilling { get; internal set; }

    }

    [DataContract]
    class ChallengeQuestionAnswer
    {
        [DataMember(Name = "question")]
        public string Question { get; set; }
        [DataMember(Name = "answer")]
        public string Answer { get; set; }

    }

    [DataContract]
    public class FullName
    {
        internal FullName() { }

        [DataMember(Name = "salutation")]
        public string Salutation { get; internal set; }
        [DataMember(Name = "givenName")]
        public string GivenName { get; internal set; }
        [DataMember(Name = "middleName")]
        public string MiddleName { get; internal set; }
        [DataMember(Name = "surName")]
        public string Surname { get; internal set; }
        [DataMember(Name = "suffix")]
        public string Suffix { get; internal set; }
    }

    [DataContract]
    public class Phone
    {
        internal Phone() { }

        [DataMember(Name = "type")]
        public string Type { get; internal set; }
        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; internal set; }
        [DataMember(Name = "status")]
        public string Status { get; internal set; }

    }

    [DataContract]
    public class Email
    {
        internal Email() { }

        [DataMember(Name = "primary")]
        public bool Primary { get; internal set; }
        [DataMember(Name = "address")]
        public string Address { get; internal set; }
        [DataMember(Name = "status")]
        public string Status { get; internal set; }
    }
}
