/*
 * Tests AuthorizationClient against a local identity service run by LocalServer: sign-in with the
 * right and the wrong password, lockout, refused and refreshed tokens, signing out, deleting
 * stored data, and the client-credentials grant. NewClient binds every client to the same
 * per-instance app token, so a client made later in a test reads the state an earlier one stored.
 * The constructor registers the user before any client reaches the server. Dispose wipes the data
 * for both grant types before it stops the server.
 */
using System;
using System.Linq;
using System.Net;
using Intuit.Spc.Authorization;
using LocalServices;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// AuthorizationClient against the identity stand-in. Each test has its own app token, so its
    /// stored data is its own, and deletes it at the end.
    /// </summary>
    public class AuthorizationClientTests : IDisposable
    {
        /// <summary>
        /// The one user's password. SignIn uses it by default, and the lockout test passes it after
        /// the wrong ones to show that the lock holds even for it.
        /// </summary>
        private const string Password = "Secret#1";
        private readonly LocalServer server = new LocalServer();
        private readonly IdentityService identity;
        /// <summary>
        /// A new value for each test instance ("app" plus 32 hex digits), so stored authorization
        /// data never carries over between tests that share the per-user local store.
        /// </summary>
        private readonly string appToken = "app" + Guid.NewGuid().ToString("N");
        private readonly AuthorizationClient client;

        public AuthorizationClientTests()
        {
            identity = server.Service<IdentityService>();
            // The user must exist on the server before any sign-in. Later asserts check tokens
            // against the server's Users and Tokens maps.
            identity.AddUser("pat", Password);
            client = NewClient(AuthorizationGrantType.Password);
        }

        public void Dispose()
        {
            // Both grant types are cleared because the client-credentials grant keeps its token
            // apart from the password grant's, so clearing one would leave the other behind.
            NewClient(AuthorizationGrantType.Password).DeleteAllData();
            NewClient(AuthorizationGrantType.ImplicitCredentials).DeleteAllData();
            server.Dispose();
        }

        private AuthorizationClient NewClient(AuthorizationGrantType grantType)
        {
            // Every client built here shares the scope and the app token, which is what lets a
            // second client see the first one's stored state.
            return new AuthorizationClient(DataStorageScope.PerUserLocalSystem, new Uri(server.BaseUrl + "/"), appToken, grantType);
        }

        private void SignIn(string password = Password)
        {
            // Activate comes first; the first test shows that a new client starts in
            // QWNotActivated.
            client.Activate();
            client.SignIn("pat", password.ConvertToSecureString());
        }

        private static string BearerToken(AuthorizationClient authorizationClient)
        {
            // Strips the 7-character "Bearer " prefix, so "Bearer abc" gives "abc", the key the
            // server's Tokens map uses. With no Authorization header the indexer gives null and
            // Substring throws.
            return authorizationClient.WebRequestAuthorizationHeaders[HttpRequestHeader.Authorization].Substring("Bearer ".Length);
        }

        [Fact]
        public void SignInWithTheRightPasswordGivesSignedInAndTheHeaders()
        {
            Assert.Equal(AuthorizationState.QWNotActivated, client.AuthorizationState);

            SignIn();

            // A new client on the same store sees the same state.
            AuthorizationClient again = NewClient(AuthorizationGrantType.Password);
            Assert.Equal(AuthorizationState.SignedIn, again.AuthorizationState);
            Assert.Equal("pat", again.Username);
            WebHeaderCollection headers;
            // CheckAuthorization both returns the state and hands out the headers to send.
            Assert.Equal(AuthorizationState.SignedIn, again.CheckAuthorization(out headers));
            Assert.StartsWith("Bearer ", headers[HttpRequestHeader.Authorization]);
            // The token must map on the server to the very user object registered in the
            // constructor.
            Assert.Same(identity.Users["pat"], identity.Tokens[BearerToken(again)].User);
        }

        [Fact]
        public void SignInWithAWrongPasswordThrowsInvalidSignIn()
        {
            var ex = Assert.Throws<InvalidSignInException>(() => SignIn("wrong"));

            Assert.Equal("Your User ID or password was entered incorrectly. Please try again.", ex.Message);
            Assert.Equal(AuthorizationServerError.InvalidGrant, ex.ServerError);
            // A failed sign-in leaves the client signed out rather than unactivated, since
            // Activate ran, and stores no user name.
            Assert.Equal(AuthorizationState.SignedOut, client.AuthorizationState);
            Assert.False(client.HasUsername);
        }

        [Fact]
        public void RepeatedWrongPasswordsLockTheAccountEvenForTheRightOne()
        {
            client.Activate();
            // Runs MaxFailedSignIns - 1 times. With a limit of 5, attempts 1 to 4 are plain
            // invalid sign-ins and the fifth wrong one trips the lock.
            for (int i = 1; i < IdentityService.MaxFailedSignIns; i++)
            {
                Assert.Throws<InvalidSignInException>(() => client.SignIn("pat", "wrong".ConvertToSecureString()));
            }

            Assert.Throws<AccountLockoutException>(() => client.SignIn("pat", "wrong".ConvertToSecureString()));
            // Once the account is locked, even the right password is refused with the lockout
            // error.
            var ex = Assert.Throws<AccountLockoutException>(() => client.SignIn("pat", Password.ConvertToSecureString()));
            Assert.Equal("This account has been temporarily locked out. Please try again in 15 minutes.", ex.Message);
            Assert.Equal(AuthorizationServerError.AccountLocked, ex.ServerError);
        }

        [Fact]
        public void ARefusedAccessTokenIsClearedAndRefreshed()
        {
            SignIn();
            string refused = BearerToken(client);
            // The token is revoked on the server side only; the client learns of it from its next
            // CheckAuthorization.
            identity.Tokens[refused].Revoked = true;

            WebHeaderCollection headers;
            // A refused access token gives AccessTokenRefreshRequired with no headers, and the
            // client also drops its stored Authorization header.
            Assert.Equal(AuthorizationState.AccessTokenRefreshRequired, client.CheckAuthorization(out headers));
            Assert.Null(headers);
            Assert.Null(client.WebRequestAuthorizationHeaders[HttpRequestHeader.Authorization]);

            client.RefreshAccessToken();

            Assert.Equal(AuthorizationState.SignedIn, client.CheckAuthorization(out headers));
            // The refresh must bring a different token, not the revoked one.
            Assert.NotEqual(refused, BearerToken(client));
        }

        [Fact]
        public void ARefusedRefreshSignsOut()
        {
            SignIn();
            // Revokes every token, the refresh token included, so the refresh itself is refused.
            foreach (var token in identity.Tokens.Values)
            {
                token.Revoked = true;
            }
            WebHeaderCollection headers;
            Assert.Equal(AuthorizationState.AccessTokenRefreshRequired, client.CheckAuthorization(out headers));

            var ex = Assert.Throws<AuthorizationException>(() => client.RefreshAccessToken());

            Assert.Equal(AuthorizationServerError.InvalidGrant, ex.ServerError);
            // A refused refresh leaves the client signed out.
            Assert.Equal(AuthorizationState.SignedOut, client.AuthorizationState);
        }

        [Fact]
        public void SignOutRevokesTheTokensAndKeepsTheUserName()
        {
            // Signing out before any sign-in must not throw, since an exception here fails the
            // test.
            client.SignOut();
            SignIn();
            string token = BearerToken(client);

            client.SignOut();

            Assert.Equal(AuthorizationState.SignedOut, client.AuthorizationState);
            Assert.Equal("pat", client.Username);
            // Tokens with a null User come from the client-credentials grant, so only user tokens
            // are checked.
            Assert.True(identity.Tokens.Values.Where(t => t.User != null).All(t => t.Revoked));
            Assert.True(identity.Tokens[token].Revoked);
        }

        [Fact]
        public void DeleteAllDataForgetsTheActivationAndTheUser()
        {
            SignIn();

            client.DeleteAllData();

            Assert.Equal(AuthorizationState.QWNotActivated, client.AuthorizationState);
            Assert.False(client.HasUsername);
            // Every header is gone, not just Authorization.
            Assert.Equal(0, client.WebRequestAuthorizationHeaders.Count);
        }

        [Fact]
        public void TheClientGrantKeepsItsTokenInItsOwnSlot()
        {
            AuthorizationClient credentials = NewClient(AuthorizationGrantType.ImplicitCredentials);
            credentials.Activate();

            // This grant signs in with no user name or password.
            credentials.SignIn();

            Assert.Equal(AuthorizationState.SignedIn, credentials.AuthorizationState);
            // Its token is tied to no user on the server.
            Assert.Null(identity.Tokens[BearerToken(credentials)].User);
            // The password-grant client on the same app token is untouched and still unactivated.
            Assert.Equal(AuthorizationState.QWNotActivated, client.AuthorizationState);
        }
    }
}
