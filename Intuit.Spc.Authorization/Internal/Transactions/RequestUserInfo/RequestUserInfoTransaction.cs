/*
 * Builds an authorized GET for the current user's profile and turns the reply into a
 * UserInfoResponse. Set AuthorizationHeaderValue before calling GenerateRequestAsync;
 * HandleResponseMessageAsync then either fills UserInfoResponse or throws
 * NetworkCommunicationException.
 */
using Intuit.Spc.Authorization.Data;
using Intuit.Spc.Authorization.Internal.DataStorage;
using Intuit.Spc.Authorization.Internal.Utilities;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Intuit.Spc.Authorization.Internal.Transactions.RequestUserInfo
{
    class RequestUserInfoTransaction
        : HttpTransaction
    {
        public AuthenticationHeaderValue AuthorizationHeaderValue;
        public UserInfoResponse UserInfoResponse;

        public RequestUserInfoTransaction(SecureDataAccessor secureDataAccessor)
            : base(secureDataAccessor)
        {
        }

        public async Task<HttpRequestMessage> GenerateRequestAsync(Uri baseUrl)
        {
            await Task.Yield();

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage();
            // The relative path is resolved against baseUrl by URI rules, so a trailing slash
            // matters: a base ending in /api/ yields .../api/v1/users/me, while one ending in /api
            // yields .../v1/users/me.
            httpRequestMessage.RequestUri = new Uri(baseUrl, "v1/users/me");
            AttachDefaultHeaders(httpRequestMessage);
            httpRequestMessage.Headers.Authorization = AuthorizationHeaderValue;
            httpRequestMessage.Method = HttpMethod.Get;

            return httpRequestMessage;
        }

        public override async Task HandleResponseMessageAsync(HttpResponseMessage httpResponseMessage)
        {
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                throw new NetworkCommunicationException(httpResponseMessage);
            }

            ValidateResponseContentTypeIsJsonUtf8(httpResponseMessage);

            // Status, content type and content are checked in that order before parsing, so a
            // failing status throws before any body check runs.
            await ValidateResponseContentAsync(httpResponseMessage);

            string json = await httpResponseMessage.Content.ReadAsStringAsync();

            try
            {
                UserInfoResponse = SerializationUtilities.Deserialize<UserInfoResponse>(json);
            }
            catch (Exception ex)
            {
                // The raw JSON and the deserializer's error are both passed on, and this replaces
                // whatever exception the deserializer raised.
                throw NetworkCommunicationException.CreateUnexpectedContentException(json, ex);
            }
        }
    }
}
