// Stand-in for the identity service's user routes (sign-up, name check, profile, attributes,
// grants, partner sign-on). It keeps what it is sent per user and answers from that.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace LocalServices
{
    public partial class IdentityService
    {
        internal static readonly TimeSpan PartnerLoginLifetime = TimeSpan.FromMinutes(30);
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

        /// <summary>Partner logins by the user's email; the partner page finds a login by its Id.</summary>
        internal readonly Dictionary<string, PartnerLogin> PartnerLogins = new Dictionary<string, PartnerLogin>(StringComparer.OrdinalIgnoreCase);
        private LocalServer server;

        /// <summary>The partner provider and connection that sign-on accepts.</summary>
        public string PartnerProviderId { get; set; }

        public string PartnerConnectionId { get; set; }

        internal partial class User
        {
            public Dictionary<string, object> Profile = new Dictionary<string, object>();
            public readonly List<string> ProfileUpdateQueries = new List<string>();
            public readonly Dictionary<string, List<Dictionary<string, object>>> Attributes = new Dictionary<string, List<Dictionary<string, object>>>();
            public readonly List<Dictionary<string, object>> Grants = new List<Dictionary<string, object>>();
        }

        internal class PartnerLogin
        {
            public string Id;
            public User User;
            public Dictionary<string, string> Attributes;
            public DateTime Expires;
        }

        partial void MapUserRoutes(LocalServer server)
        {
            this.server = server;
            server.Map("POST", null, "/v1/users", SignUp);
            server.Map("GET", null, "/v1/users", request => Guarded(request, false, token => Users.ContainsKey(request.Query["username"] ?? "")
                ? Json(200, "username", request.Query["username"]) : Refuse(404, "ErrorConditionUsernameAvailable", "No user has this name.")));
            server.Map("GET", null, "/v1/users/(?<id>[^/]+)(/(?<part>[^/]+))?", ReadUser);
            server.Map("PUT", null, "/v1/users/me(/(?<store>[^/]+))?", request => Guarded(request, true, token => request.Match.Groups["store"].Success
                ? WriteAttributes(token.User, request.Match.Groups["store"].Value, request.Body) : UpdateProfile(token.User, request)));
            server.Map("POST", null, "/v1/grants", request => Guarded(request, true, token => CreateGrant(token.User, request.Body)));
            server.Map("POST", null, "/v1/providers/(?<provider>[^/]+)/sso", request => Guarded(request, true, token => SignOnPartner(token.User, request)));
        }

        internal static LocalResponse Refuse(int status, string code, string message)
        {
            return Json(status, "code", code, "message", message);
        }

        /// <summary>Runs the handler for a valid token; a user route refuses a client-only token.</summary>
        private LocalResponse Guarded(LocalRequest request, bool needsUser, Func<Token, LocalResponse> handler)
        {
            lock (Sync)
            {
                Token token = FindAccessToken(request);
                if (token == null)
                {
                    return InvalidToken();
                }
                return needsUser && token.User == null ? Refuse(403, "AUTH_FAIL_ACCESS_DENIED", "A user token is needed.") : handler(token);
            }
        }

        private static Dictionary<string, object> Parse(string json)
        {
            return Serializer.DeserializeObject(json) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        private static LocalResponse JsonBody(object value)
        {
            return new LocalResponse(200, Serializer.Serialize(value));
        }

        /// <summary>The user as the service shows it: no password and no challenge answers.</summary>
        private static Dictionary<string, object> Shown(User user)
        {
            var shown = new Dictionary<string, object>(user.Profile);
            shown["userId"] = user.Id;
            shown["username"] = user.Username;
            object[] challenges = shown.ContainsKey("challengeQuestionAnswer") ? shown["challengeQuestionAnswer"] as object[] : null;
            if (challenges != null)
            {
                shown["challengeQuestionAnswer"] = challenges.OfType<Dictionary<string, object>>().Select(c => c.Where(p => p.Key != "answer").ToDictionary(p => p.Key, p => p.Value)).ToArray();
            }
            return shown;
        }

        private LocalResponse SignUp(LocalRequest request)
        {
            return Guarded(request, false, token =>
            {
                Dictionary<string, object> profile = Parse(request.Body);
                string username = profile.ContainsKey("username") ? profile["username"] as string : null;
                string password = profile.ContainsKey("password") ? profile["password"] as string : null;
                if (string.IsNullOrEmpty(username))
                {
                    return Refuse(400, "ErrUSERNAME_VALIDATIONFAILED", "A user name is needed.");
                }
                if (string.IsNullOrEmpty(password))
                {
                    return Refuse(400, "ErrPASSWORD_VALIDATIONFAILED", "A password is needed.");
                }
                if (Users.ContainsKey(username))
                {
                    return Refuse(400, "ErrUSERNAME_UNAVAILABLE", "The user name is taken.");
                }
                User user = AddUser(username, password);
                profile.Remove("password");
                profile.Remove("userId");
                user.Profile = profile;
                return JsonBody(Shown(user));
            });
        }

        /// <summary>GET of a user ("me" or an id), of a user's grants, or of attributes (asked by namespace).</summary>
        private LocalResponse ReadUser(LocalRequest request)
        {
            string id = request.Match.Groups["id"].Value;
            string part = request.Match.Groups["part"].Value;
            if (request.Query["attr_namespace"] != null)
            {
                return Guarded(request, true, token => ReadAttributes(token.User, part.Length > 0 ? id : null, part.Length > 0 ? part : id, request));
            }
            if (part == "grants")
            {
                return Guarded(request, true, token => token.User.Id != id ? Refuse(403, "AUTH_FAIL_ACCESS_DENIED", "Another user's grants.")
                    : JsonBody(new Dictionary<string, object> { { "grant", token.User.Grants.Where(g => Matches(g, "offeringId", request.Query["offeringId"]) && Matches(g, "status", request.Query["status"])).ToArray() } }));
            }
            return Guarded(request, id == "me", token =>
            {
                User user = id == "me" ? token.User : Users.Values.FirstOrDefault(u => u.Id == id);
                return part.Length > 0 || user == null ? Refuse(404, "ErrorConditionMissingUserId", "No such user.") : JsonBody(Shown(user));
            });
        }

        private static bool Matches(Dictionary<string, object> item, string key, string wanted)
        {
            return wanted == null || (item.ContainsKey(key) && Equals(item[key], wanted));
        }

        /// <summary>Applies the changed details once the current password is confirmed; keeps the query the update came with.</summary>
        private LocalResponse UpdateProfile(User user, LocalRequest request)
        {
            Dictionary<string, object> update = Parse(request.Body);
            if (!update.ContainsKey("currentPassword") || (update["currentPassword"] as string) != user.Password)
            {
                return Refuse(400, "ErrPASSWORD_INVALID", "The current password is wrong.");
            }
            var details = update.ContainsKey("userDetails") ? update["userDetails"] as Dictionary<string, object> : null;
            details = details ?? new Dictionary<string, object>();
            string username = details.ContainsKey("username") ? details["username"] as string : null;
            if (!string.IsNullOrEmpty(username) && !string.Equals(username, user.Username, StringComparison.OrdinalIgnoreCase) && Users.ContainsKey(username))
            {
                return Refuse(400, "ErrUSERNAME_UNAVAILABLE", "The user name is taken.");
            }
            if (!string.IsNullOrEmpty(username))
            {
                Users.Remove(user.Username);
                user.Username = username;
                Users.Add(username, user);
            }
            if (details.ContainsKey("password") && !string.IsNullOrEmpty(details["password"] as string))
            {
                user.Password = (string)details["password"];
            }
            foreach (string key in new[] { "username", "password", "userId" })
            {
                details.Remove(key);
            }
            Merge(user.Profile, details);
            user.ProfileUpdateQueries.Add(request.Query.ToString());
            return new LocalResponse(204, "");
        }

        /// <summary>Objects are merged member by member; any other value replaces the stored one.</summary>
        private static void Merge(Dictionary<string, object> stored, Dictionary<string, object> changes)
        {
            foreach (KeyValuePair<string, object> change in changes)
            {
                var storedObject = stored.ContainsKey(change.Key) ? stored[change.Key] as Dictionary<string, object> : null;
                var changedObject = change.Value as Dictionary<string, object>;
                if (storedObject != null && changedObject != null)
                {
                    Merge(storedObject, changedObject);
                }
                else
                {
                    stored[change.Key] = change.Value;
                }
            }
        }

        /// <summary>Keeps each attribute as sent (values of the encrypted store too), one per namespace and name.</summary>
        private LocalResponse WriteAttributes(User user, string store, string body)
        {
            List<Dictionary<string, object>> attributes;
            if (!user.Attributes.TryGetValue(store, out attributes))
            {
                user.Attributes[store] = attributes = new List<Dictionary<string, object>>();
            }
            object[] sent = Parse(body).ContainsKey("attributes") ? Parse(body)["attributes"] as object[] : null;
            foreach (Dictionary<string, object> attribute in (sent ?? new object[0]).OfType<Dictionary<string, object>>())
            {
                attributes.RemoveAll(a => Matches(a, "namespace", attribute.ContainsKey("namespace") ? attribute["namespace"] as string : null)
                    && Matches(a, "name", attribute.ContainsKey("name") ? attribute["name"] as string : null));
                attributes.Add(attribute);
            }
            return new LocalResponse(204, "");
        }

        private LocalResponse ReadAttributes(User user, string id, string store, LocalRequest request)
        {
            if (id != null && id != user.Id)
            {
                return Refuse(403, "AUTH_FAIL_ACCESS_DENIED", "Another user's attributes.");
            }
            List<Dictionary<string, object>> attributes;
            user.Attributes.TryGetValue(store, out attributes);
            return JsonBody(new Dictionary<string, object> { { "attributes", (attributes ?? new List<Dictionary<string, object>>())
                .Where(a => Matches(a, "namespace", request.Query["attr_namespace"]) && Matches(a, "name", request.Query["attr_name"])).ToArray() } });
        }

        private LocalResponse CreateGrant(User user, string body)
        {
            Dictionary<string, object> grant = Parse(body);
            if (!Matches(grant, "authId", user.Id))
            {
                return Refuse(403, "AUTH_FAIL_ACCESS_DENIED", "A grant for another user.");
            }
            grant["grantId"] = Guid.NewGuid().ToString("N");
            grant["status"] = "ACTIVE";
            user.Grants.Add(grant);
            return JsonBody(grant);
        }

        /// <summary>A new login on the partner page for the user's email, answered with its URL.</summary>
        private LocalResponse SignOnPartner(User user, LocalRequest request)
        {
            Dictionary<string, object> sso = Parse(request.Body);
            if (request.Match.Groups["provider"].Value != PartnerProviderId)
            {
                return Refuse(404, "AUTH_FAIL_INVALID_APP", "Unknown provider.");
            }
            if (!Matches(sso, "ConnectionId", PartnerConnectionId))
            {
                return Refuse(403, "AUTH_FAIL_ACCESS_DENIED", "Unknown connection.");
            }
            var attributesObject = sso.ContainsKey("Attributes") ? sso["Attributes"] as Dictionary<string, object> : null;
            object[] sent = attributesObject != null && attributesObject.ContainsKey("Attribute") ? attributesObject["Attribute"] as object[] : null;
            var attributes = (sent ?? new object[0]).OfType<Dictionary<string, object>>().Where(a => a.ContainsKey("Name"))
                .GroupBy(a => (string)a["Name"]).ToDictionary(g => g.Key, g => g.Last().ContainsKey("Value") ? g.Last()["Value"] as string : null);
            string email;
            if (!attributes.TryGetValue("userInfo_EmailAddress", out email) || string.IsNullOrEmpty(email))
            {
                return Refuse(400, "InvalidData", "The user has no email.");
            }
            var login = new PartnerLogin { Id = Guid.NewGuid().ToString("N"), User = user, Attributes = attributes, Expires = DateTime.UtcNow + PartnerLoginLifetime };
            PartnerLogins[email] = login;
            return Json(200, "URL", server.BaseUrl + "/lifeyieldto/" + login.Id);
        }
    }
}
