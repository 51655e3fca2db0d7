/*
 * Tests cover the WWW-Authenticate header parser, how ApplicationHttpTransaction reacts to error
 * responses, and query-string parsing. Each test gets a user-scoped SecureData with a unique app
 * name, holding the token "token-1" valid for an hour, and Dispose deletes it all. An
 * invalid_token Bearer challenge clears the stored token. An invalid_request, a non-Bearer
 * challenge or an unparsable one raises AuthorizationException but leaves the token in place.
 */
using System;
using System.Net;
using Intuit.Spc.Authorization;
using Intuit.Spc.Authorization.Internal;
using Intuit.Spc.Authorization.Internal.Transactions;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The WWW-Authenticate parser and the transaction that acts on a Bearer challenge.
    /// </summary>
    public class WwwAuthenticateTests : IDisposable
    {
        /// <summary>
        /// The GUID in the app name keeps each test's stored data apart from every other test's.
        /// </summary>
        private readonly SecureData secureData = new SecureData(DataStorageScope.User, "identity.example", "app" + Guid.NewGuid().ToString("N"), 0);

        public WwwAuthenticateTests()
        {
            secureData.AccessToken = "token-1";
            // An expiry an hour ahead makes the token current, so a cleared end time can be told
            // apart from an expired one.
            secureData.AccessTokenValidEndDateTime = DateTime.UtcNow.AddHours(1);
        }

        public void Dispose()
        {
            secureData.DeleteAll();
        }

        private static WebHeaderCollection Challenge(string header)
        {
            // Builds a collection holding a single WWW-Authenticate header with the given value.
            return new WebHeaderCollection { { "WWW-Authenticate", header } };
        }

        [Fact]
        public void QuotedAndUnquotedValuesAreReadUpToTheEndOfTheHeader()
        {
            // Quoted and unquoted values are mixed, and the unquoted error at the end runs to the
            // end of the header.
            var data = WwwAuthenticateHeaderParser.Parse("Bearer realm=\"identity\", error_description=\"Token expired\", error=invalid_token");

            var bearer = Assert.IsType<BearerChallenge>(Assert.Single(data.Challenges));
            Assert.Equal("identity", bearer.Realm);
            Assert.Equal("Token expired", bearer.ErrorDescription);
            Assert.Equal("invalid_token", bearer.Error);
            // A scheme with no parameters still parses to one challenge with that scheme.
            Assert.Equal("Negotiate", Assert.Single(WwwAuthenticateHeaderParser.Parse("Negotiate").Challenges).Scheme);
        }

        [Fact]
        public void InvalidTokenClearsTheStoredAccessTokenEvenWithAnotherChallengeAfterIt()
        {
            var transaction = new ApplicationHttpTransaction(secureData);
            // One header carries a Bearer challenge followed by a Basic one; a 401 with this
            // header counts as an authorization failure.
            var headers = Challenge("Bearer realm=\"identity\", error=invalid_token, Basic realm=\"files\"");
            Assert.True(ApplicationHttpTransaction.HasAuthorizationFailureResponse(HttpStatusCode.Unauthorized, headers));

            var ex = Assert.Throws<AuthorizationException>(() => transaction.HandleResponse(HttpStatusCode.Unauthorized, headers));

            Assert.Equal(AuthorizationServerError.InvalidToken, ex.ServerError);
            Assert.Equal(HttpStatusCode.Unauthorized, ex.HttpStatusCode);
            // Both the token and its end time are cleared, not only the token.
            Assert.False(secureData.HasAccessToken);
            Assert.Null(secureData.AccessTokenValidEndDateTime);
        }

        [Fact]
        public void AnInvalidRequestKeepsTheStoredAccessToken()
        {
            var transaction = new ApplicationHttpTransaction(secureData);

            // A 400 with invalid_request maps to InvalidRequest and throws, but the stored token
            // stays.
            var ex = Assert.Throws<AuthorizationException>(() => transaction.HandleResponse(HttpStatusCode.BadRequest, Challenge("Bearer realm=\"identity\", error=\"invalid_request\"")));

            Assert.Equal(AuthorizationServerError.InvalidRequest, ex.ServerError);
            Assert.Equal("token-1", secureData.AccessToken);
        }

        [Fact]
        public void AChallengeThatIsNoBearerOneOrCannotBeParsedGivesAnAuthorizationException()
        {
            var transaction = new ApplicationHttpTransaction(secureData);

            var notBearer = Assert.Throws<AuthorizationException>(() => transaction.HandleResponse(HttpStatusCode.Unauthorized, Challenge("Basic realm=\"files\"")));
            // The second parameter is a quoted value with no name, so the header cannot be parsed;
            // like the Basic-only header, it throws with 401 in the message and keeps the token.
            var unparsable = Assert.Throws<AuthorizationException>(() => transaction.HandleResponse(HttpStatusCode.Unauthorized, Challenge("Bearer realm=\"identity\", \"x\"")));

            Assert.Contains("401", notBearer.Message);
            Assert.Contains("401", unparsable.Message);
            Assert.Equal("token-1", secureData.AccessToken);
        }

        [Fact]
        public void QueryValuesKeepTheirEqualsSigns()
        {
            // Each pair splits at its first equals sign, so "abc==" keeps its padding, and %20
            // decodes to a space.
            var query = HttpUtilities.ParseQueryString("?code=abc==&state=x%20y");

            Assert.Equal("abc==", query["code"]);
            Assert.Equal("x y", query["state"]);
        }
    }
}
