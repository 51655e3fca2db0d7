using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;

using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface;

namespace Intuit.Dalvevik.Services.Authentication
{
    /// <summary>
    /// HelpSimple model to track authentication requests and responses
    /// All grant calls returns PQC Grant Resource in Response
    /// </summary>
    [DataContract]
    public class GrantResource
    {
        /// <summary>
        /// Even though there are 4 status definations 
        /// mark 0 only for 2 grant status NULL, ACTIVE and 1 for REVOKED, EXPIRED, DROPPED 
        /// </summary>
        public enum eGrantStatus
        {
            /// <summary>
            /// User requests to get authorization for entitlements
            /// </summary>
            NULL,
            /// <summary>
            /// User requests to get authorization for entitlements
            /// </summary>
            ACTIVE = NULL,     // [ACTIVE] The grant is current and can undergo further activity (e.g., downloading) based on [Grant_Type]. An [External_IDString] should always be passed with grants marked as ACTIVE.
            /// <summary>
            /// Status change by server
            /// The grant has been set to the decrement count of the grant activation/download count OR
            /// the grant has exceeded the grants expiration date OR
            /// if the status is revoked, expired or dropped due to entitlements, protected downloads,....
            /// </summary>
            CANCELLED,
        }

        /// <summary>
        /// Response Grant type
        /// </summary>
        public enum eGrantType
        {
            /// <summary>
            /// Not defined, generic grant for offering
            /// </summary>
            NULL,
            /// <summary>
            /// Server marks Grant as Offering Application to Grant as described in PQ MPCP Wave 1
            /// </summary>
            OFFERING_APP_GRANT = NULL, // [OFFERING_APP_GRANT] The grant is for an offering application can only be one per type,sku.
            /// <summary>
            /// Server marks Grant as limited Offering Application Grant described in MPCP Wave 2
            /// </summary>
            OFFERING_APP_GRANT_LIMITED_SEATS  // [OFFERING_APP_GRANT_LIMITED_SEATS] The grant is for an offering application and has a finite amount of seats.
        }

        // added to send Grant application through http headers
        [DataMemberAttribute(EmitDefaultValue = false, Name = "authId")]
        public string AuthID;
        /// <summary>
        /// Each construction resolves both interfaces. It also switches the shared authentication
        /// service to OAuth version 2 as a side effect.
        /// </summary>
        public GrantResource()
        {
            IAuth coreAuthInterface = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
            IAuthenticationServices coreAuthServicesInterface = IoC.Resolve<IAuthenticationServices>(IAuthenticationServices_Field.name);

            // This changes state on the resolved service object, not on this grant, so it affects
            // every later user of that service.
            coreAuthServicesInterface.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;

            OfferingID = coreAuthServicesInterface.GetOfferingID();
            Flavor = coreAuthInterface.GetSkuName() ; // if the grant is limited in region due to authentication/authorisation 
            VersionNumber = coreAuthInterface.GetApplicationVersion() ; // if the grant is for particular version of application 

            // The array needs at least three elements, and only index 2 is used here. For example,
            // a release element of 4 gives ReleaseNumber "R4".
            int[] qwVersionArr = coreAuthInterface.GetQWVersion();

            ReleaseNumber = "R" + qwVersionArr[2]; // Return the product version
        }
        
        /// <summary>
        /// Grant Identifier (returned with all grants via the response parser)
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "grantId")]
        public string GrantID { get; set; }

        /// <summary>
        /// Offering identifier
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "offeringId")]
        public string OfferingID { get; set; }

        /// <summary>
        /// User identifier
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "realmId")]
        public string RealmID { get; set; }

        /// <summary>
        /// Grant Status represented as string
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "status")]
        public string GrantStatusString { get; set; }

        /// <summary>
        /// Grant Type represented as string
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "grantType")]
        public string GrantTypeString { get; set; }

        /// <summary>
        /// Grant Version
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "versionNumber")]
        public string VersionNumber { get; set; }

        /// <summary>
        /// Grant Release
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "releaseNumber")]
        public string ReleaseNumber { get; set; }

        /// <summary>
        /// Grant Region
        /// Example - Grant Product as per Country
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue = false, Name = "flavor")]
        public string Flavor { get; set; }


        /// <summary>
        /// Serializes the object into JSON
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // EmitDefaultValue=false omits null members, so unset fields such as GrantID, RealmID
            // or AuthID are absent from the JSON rather than written as null. The enums are not
            // data members, so only the status and type strings are sent.
            MemoryStream memoryStream = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(GrantResource));
            ser.WriteObject(memoryStream, this);
            byte[] byteArray = memoryStream.ToArray();
            memoryStream.Close();

            // The JSON serializer writes UTF-8 by default, so the bytes are decoded with the same
            // encoding.
            return System.Text.Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
        }


    }

    /// <summary>
    /// Wrapper for a JSON object whose "grant" member is an array of grants. A null list is omitted
    /// when written.
    /// </summary>
    [DataContract]
    public class GrantResourceRoot
    {
        [DataMemberAttribute(EmitDefaultValue = false, Name = "grant")]
        public List<GrantResource> grant { get; set; }
    }

}
