// Stand-in for the identity service's OAuth authorization server (AuthorizationClient's base URL).
// It registers apps, keeps users and the tokens it issues in memory, and checks the tokens it is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace LocalServices
{
    public partial class IdentityService : ILocalService
    {
        internal const int MaxFailedSignIns = 5;
        internal static readonly TimeSpan LockoutDuration = TimeSpan.FromMinutes(15);
        internal static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);
        internal static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(30);

        internal readonly object Sync = new object();
        internal readonly Dictionary<string, Client> Clients = new Dictionary<string, Client>();
        internal readonly Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Token> Tokens = new Dictionary<string, Token>();

        internal class Client
        {
            public string Id;
            public string Secret;
            public string AppToken;
        }

        internal partial class User
        {
            public string Id;
            public string Username;
            public string Password;
            public int FailedSignIns;
            public DateTime LockedUntil;
        }

        /// <summary>One issued token; the access and refresh tokens of one grant share its Grant id.</summary>
        internal class Token
        {
            public string Value;
            public bool IsRefresh;
            public string Grant;
            public Client Client;
            public User User;
            public DateTime Expires;
            public bool Revoked;
        }

        public void Map(LocalServer server)
        {
            server.Map("POST", null, "/v1/clients", Register);
            server.Map("POST", null, "/v1/tokens", IssueTokens);
            server.Map("POST", null, "/v1/tokens/revoke", Revoke);
            server.Map("GET", null, "/v1/tokens/current", request => FindAccessToken(request) == null ? InvalidToken() : Json(200, "active", true));
            MapUserRoutes(server);
        }

        /// <summary>Routes of the user service, in its own file.</summary>
        partial void MapUserRoutes(LocalServer server);

        internal User AddUser(string username, string password)
        {
            lock (Sync)
            {
                var user = new User { Id = NewId(), Username = username, Password = password };
                Users.Add(username, user);
                return user;
            }
        }

        /// <summary>The valid access token named by the request's Bearer header, or null.</summary>
        internal Token FindAccessToken(LocalRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            lock (Sync)
            {
                Token token;
                return header.StartsWith("Bearer ") && Tokens.TryGetValue(header.Substring(7), out token) && IsValid(token, false) ? token : null;
            }
        }

        internal static LocalResponse InvalidToken()
        {
            var response = Json(401, "error", "invalid_token", "error_description", "The access token is unknown, expired or revoked.");
            response.Headers["WWW-Authenticate"] = "Bearer realm=\"identity\", error=\"invalid_token\", error_description=\"The access token is unknown, expired or revoked.\"";
            return response;
        }

        /// <summary>A JSON object from name/value pairs; strings are quoted, other values written as they are.</summary>
        internal static LocalResponse Json(int status, params object[] namesAndValues)
        {
            var members = new List<string>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                object value = namesAndValues[i + 1];
                string text = value is string ? "\"" + HttpUtility.JavaScriptStringEncode((string)value) + "\"" : value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value);
                members.Add("\"" + namesAndValues[i] + "\":" + text);
            }
            return new LocalResponse(status, "{" + string.Join(",", members) + "}");
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static LocalResponse Error(int status, string error, string description, string reasonDetail = null)
        {
            return reasonDetail == null ? Json(status, "error", error, "error_description", description)
                : Json(status, "error", error, "error_description", description, "x_error_reason_detail", reasonDetail);
        }

        private bool IsValid(Token token, bool isRefresh)
        {
            return token.IsRefresh == isRefresh && !token.Revoked && token.Expires > DateTime.UtcNow;
        }

        private LocalResponse Register(LocalRequest request)
        {
            string appToken = HttpUtility.ParseQueryString(request.Body)["app_token"];
            if (string.IsNullOrEmpty(appToken))
            {
                return Error(400, "invalid_request", "The app token is missing.");
            }
            var client = new Client { Id = NewId(), Secret = NewId(), AppToken = appToken };
            lock (Sync)
            {
                Clients.Add(client.Id, client);
            }
            return Json(200, "client_id", client.Id, "client_secret", client.Secret);
        }

        /// <summary>The client named by the request's Basic header when its secret matches, or null.</summary>
        private Client FindClient(LocalRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic "))
            {
                return null;
            }
            string[] idAndSecret = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            Client client;
            return idAndSecret.Length == 2 && Clients.TryGetValue(idAndSecret[0], out client) && client.Secret == idAndSecret[1] ? client : null;
        }

        private LocalResponse IssueTokens(LocalRequest request)
        {
            var form = HttpUtility.ParseQueryString(request.Body);
            lock (Sync)
            {
                Client client = FindClient(request);
                if (client == null)
                {
                    return Error(401, "invalid_client", "The client is not registered.");
                }
                switch (form["grant_type"])
                {
                    case "client_credentials":
                        return Issue(client, null);
                    case "password":
                        return SignIn(client, form["username"] ?? "", form["password"]);
                    case "refresh_token":
                        Token refresh;
                        if (!Tokens.TryGetValue(form["refresh_token"] ?? "", out refresh) || !IsValid(refresh, true) || refresh.Client != client)
                        {
                            return Error(400, "invalid_grant", "The refresh token is unknown, expired or revoked.");
                        }
                        RevokeGrant(refresh.Grant);
                        return Issue(client, refresh.User);
                    default:
                        return Error(400, "unsupported_grant_type", "The grant type is not supported.");
                }
            }
        }

        /// <summary>A wrong password counts against the user; the last allowed failure locks the account.</summary>
        private LocalResponse SignIn(Client client, string username, string password)
        {
            User user;
            Users.TryGetValue(username, out user);
            DateTime now = DateTime.UtcNow;
            if (user != null && user.Password != password && ++user.FailedSignIns >= MaxFailedSignIns)
            {
                user.FailedSignIns = 0;
                user.LockedUntil = now + LockoutDuration;
            }
            if (user != null && user.LockedUntil > now)
            {
                return Error(400, "account_locked", "The account is locked.", Math.Ceiling((user.LockedUntil - now).TotalSeconds).ToString());
            }
            if (user == null || user.Password != password)
            {
                return Error(400, "invalid_grant", "The user name or password is wrong.");
            }
            user.FailedSignIns = 0;
            return Issue(client, user);
        }

        /// <summary>An access token, and for a user also a refresh token, of one new grant.</summary>
        private LocalResponse Issue(Client client, User user)
        {
            string grant = NewId();
            var access = new Token { Value = NewId(), Grant = grant, Client = client, User = user, Expires = DateTime.UtcNow + AccessTokenLifetime };
            Tokens.Add(access.Value, access);
            if (user == null)
            {
                return Json(200, "access_token", access.Value, "token_type", "bearer", "expires_in", (long)AccessTokenLifetime.TotalSeconds);
            }
            var refresh = new Token { Value = NewId(), IsRefresh = true, Grant = grant, Client = client, User = user, Expires = DateTime.UtcNow + RefreshTokenLifetime };
            Tokens.Add(refresh.Value, refresh);
            return Json(200, "access_token", access.Value, "token_type", "bearer", "expires_in", (long)AccessTokenLifetime.TotalSeconds,
                "refresh_token", refresh.Value, "x_refresh_token_expires_in", (long)RefreshTokenLifetime.TotalSeconds);
        }

        private void RevokeGrant(string grant)
        {
            foreach (Token token in Tokens.Values.Where(t => t.Grant == grant))
            {
                token.Revoked = true;
            }
        }

        /// <summary>Revokes the grant of the token sent; an unknown token is no error.</summary>
        private LocalResponse Revoke(LocalRequest request)
        {
            lock (Sync)
            {
                Client client = FindClient(request);
                if (client == null)
                {
                    return Error(401, "invalid_client", "The client is not registered.");
                }
                Token token;
                if (Tokens.TryGetValue(HttpUtility.ParseQueryString(request.Body)["token"] ?? "", out token) && token.Client == client)
                {
                    RevokeGrant(token.Grant);
                }
                return new LocalResponse(200, "");
            }
        }
    }
}
