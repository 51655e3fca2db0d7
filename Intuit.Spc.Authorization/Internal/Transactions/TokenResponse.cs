using System.Runtime.Serialization;

namespace Intuit.Spc.Authorization.Internal.Transactions
{
    /// <summary>
    /// The answers of the authorization server: the client registration of an activation, and the
    /// tokens of a grant. Lifetimes are in seconds; a client grant has no refresh token.
    /// </summary>
    [DataContract]
    class ClientRegistrationResponse
    {
        [DataMember(Name = "client_id")]
        public string ClientId { get; set; }

        [DataMember(Name = "client_secret")]
        public string ClientSecret { get; set; }
    }

    [DataContract]
    class TokenResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "expires_in")]
        public long ExpiresIn { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "x_refresh_token_expires_in")]
        public long RefreshTokenExpiresIn { get; set; }
    }
}
