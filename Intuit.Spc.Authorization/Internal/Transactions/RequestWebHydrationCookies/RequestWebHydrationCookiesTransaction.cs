/*
 * Posts to v2/hydration_ticket with the caller's authorization, risk profiling headers and an
 * optional realm ID, and records whether the reply asks for a captcha. Set
 * AuthorizationHeaderValue, and CaptchaToken when retrying after a captcha, before
 * GenerateRequestAsync; read CaptchaRequired after HandleResponseMessageAsync.
 */
using Intuit.Spc.Authorization.Internal.DataStorage;
using Intuit.Spc.Authorization.Internal.Utilities;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Intuit.Spc.Authorization.Internal.Transactions.RequestWebHydrationCookies
{
    class RequestWebHydrationCookiesTransaction
        : HttpTransaction
    {
        public AuthenticationHeaderValue AuthorizationHeaderValue;
        public string CaptchaToken;
        public bool CaptchaRequired;

        public RequestWebHydrationCookiesTransaction(SecureDataAccessor secureDataAccessor)
            : base(secureDataAccessor)
        {
        }

        public async Task<HttpRequestMessage> GenerateRequestAsync(Uri baseUrl, string realmId)
        {
            await Task.Yield();

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage();
            httpRequestMessage.RequestUri = new Uri(baseUrl, "v2/hydration_ticket");
            AttachDefaultHeaders(httpRequestMessage);
            httpRequestMessage.Headers.Add("Accept", "application/json");
            AttachRiskProfilingHeaders(httpRequestMessage);
            httpRequestMessage.Headers.Authorization = AuthorizationHeaderValue;
            // Every request says it accepts captcha challenges, but the captcha response header is
            // added only when CaptchaToken is non-null, so a first attempt carries none.
            httpRequestMessage.Headers.Add("intuit_accept_authchallenge", "captcha care");
            if (CaptchaToken != null) httpRequestMessage.Headers.Add("intuit_captcha_response", CaptchaToken);
            httpRequestMessage.Method = HttpMethod.Post;

            RequestWebHydrationCookiesRequest request = new RequestWebHydrationCookiesRequest();
            // A null or empty realmId leaves RealmId null, so the realmId key is absent from the
            // body rather than sent as null or empty.
            if (!string.IsNullOrEmpty(realmId)) request.RealmId = realmId;

            string json = SerializationUtilities.Serialize(request);
            httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");

            return httpRequestMessage;
        }

        public override async Task HandleResponseMessageAsync(HttpResponseMessage httpResponseMessage)
        {
            // If the unsuccessful-response handler returns instead of throwing, the captcha check
            // below still runs on the same response.
            if (!httpResponseMessage.IsSuccessStatusCode) await HandleUnsuccessfulAccessResponseMessageAsync(httpResponseMessage);

            // CaptchaRequired is only ever set to true here and never reset, so it stays true for
            // any later response handled by the same instance.
            if (IsCaptchaRequired(httpResponseMessage)) CaptchaRequired = true;
        }
    }
}
