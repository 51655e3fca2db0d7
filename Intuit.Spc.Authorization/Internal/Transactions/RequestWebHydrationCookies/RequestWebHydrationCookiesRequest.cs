/*
 * Is the JSON body for the hydration ticket request; with EmitDefaultValue set to false, a null
 * RealmId is left out of the serialized output.
 */
using System.Runtime.Serialization;

namespace Intuit.Spc.Authorization.Internal.Transactions.RequestWebHydrationCookies
{
    [DataContract]
    class RequestWebHydrationCookiesRequest
    {
        [DataMember(Name = "realmId", EmitDefaultValue = false)]
        public string RealmId { get; set; }
    }
}
