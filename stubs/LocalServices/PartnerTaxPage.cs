// Stand-in for the partner tax page that the tax optimizer panel shows. Its script answers the
// panel's CallLifeYieldAPI calls through window.external, from what this service keeps per user:
// the subscription, the analyses the panel sent, and the identity stand-in's partner sign-on
// (login id and expiry).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace LocalServices
{
    public class PartnerTaxPage : ILocalService
    {
        /// <summary>A share that differs by more than this raises an alert.</summary>
        private const double DriftLimit = 0.05;

        private static readonly string[] AssetClasses = { "Cash", "DomesticBond", "GlobalBonds", "International", "LargeCap", "Others", "SmallCap", "Unclassified" };

        private readonly object sync = new object();
        private readonly Dictionary<string, string[]> subscriptions = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<XElement>> analyses = new Dictionary<string, List<XElement>>(StringComparer.OrdinalIgnoreCase);
        private LocalServer server;

        public void Map(LocalServer server)
        {
            this.server = server;
            server.Map("GET", null, "/lifeyieldto/(?<login>[0-9a-f]+)", request => ShowPage(request.Match.Groups["login"].Value));
            server.Map("POST", null, "/lifeyieldto/(?<login>[0-9a-f]+)/api/(?<name>\\w+)", Answer);
        }

        /// <summary>Sets a user's subscription; a user it was never set for has an inactive trial.</summary>
        public void SetSubscription(string email, string type, string status)
        {
            lock (sync)
            {
                subscriptions[email] = new[] { type, status };
            }
        }

        /// <summary>The analyses the page was sent for a user, oldest first.</summary>
        public IList<XElement> Analyses(string email)
        {
            lock (sync)
            {
                List<XElement> list;
                return analyses.TryGetValue(email, out list) ? list.ToList() : new List<XElement>();
            }
        }

        /// <summary>The user's email for a login id the identity stand-in issued, or null.</summary>
        private string FindUser(string loginId, out bool live)
        {
            var identity = server.Service<IdentityService>();
            lock (identity.Sync)
            {
                var login = identity.PartnerLogins.FirstOrDefault(pair => pair.Value.Id == loginId);
                live = login.Value != null && login.Value.Expires > DateTime.UtcNow;
                return login.Key;
            }
        }

        private string[] Subscription(string email)
        {
            string[] subscription;
            return subscriptions.TryGetValue(email, out subscription) ? subscription : new[] { "Trial", "Inactive" };
        }

        private LocalResponse ShowPage(string loginId)
        {
            bool live;
            string email = FindUser(loginId, out live);
            if (email == null)
            {
                return new LocalResponse(404, "Unknown login.", "text/plain");
            }
            lock (sync)
            {
                string[] subscription = Subscription(email);
                return new LocalResponse(200, string.Format(PageHtml, loginId, HttpUtility.HtmlEncode(subscription[0]),
                    HttpUtility.HtmlEncode(subscription[1]), Analyses(email).Count), "text/html; charset=utf-8");
            }
        }

        /// <summary>Answers one script call, '&amp;'-separated with the result name first.</summary>
        private LocalResponse Answer(LocalRequest request)
        {
            bool live;
            string email = FindUser(request.Match.Groups["login"].Value, out live);
            string name = request.Match.Groups["name"].Value;
            if (name == "GetSessionStatus")
            {
                return Text("Result=OK&Authenticated=" + (email != null && live).ToString().ToLowerInvariant());
            }
            if (email == null || !live)
            {
                return new LocalResponse(401, "Result=NotAuthenticated", "text/plain");
            }
            lock (sync)
            {
                switch (name)
                {
                    case "GetSubscriptionStatus":
                        string[] subscription = Subscription(email);
                        return Text("Result=OK&SubscriptionType=" + subscription[0] + "&SubscriptionStatus=" + subscription[1] + "&Analyses=" + Analyses(email).Count);
                    case "SetLocationAnalysisRequestData":
                        XElement analysis;
                        try
                        {
                            analysis = XElement.Parse(request.Body);
                        }
                        catch (XmlException e)
                        {
                            return new LocalResponse(400, "Result=InvalidData&Message=" + e.Message.Replace("&", " "), "text/plain");
                        }
                        if (!analyses.ContainsKey(email))
                        {
                            analyses[email] = new List<XElement>();
                        }
                        analyses[email].Add(analysis);
                        return Text("Result=OK&AnalysisId=" + analyses[email].Count);
                    case "GetAlertStatus":
                        // Location drift: an actual share moved by more than the limit since the analysis before.
                        var list = Analyses(email);
                        bool location = list.Count > 1 && AssetClasses.Any(c => Math.Abs(Share(list[list.Count - 1], "Actual" + c) - Share(list[list.Count - 2], "Actual" + c)) > DriftLimit);
                        bool allocation = list.Count > 0 && HasAllocationDrift(list[list.Count - 1]);
                        return Text("Result=OK&LocationDriftAlert=" + location.ToString().ToLowerInvariant() + "&AllocationDriftAlert=" + allocation.ToString().ToLowerInvariant());
                    default:
                        return new LocalResponse(404, "Result=UnknownRequest", "text/plain");
                }
            }
        }

        /// <summary>
        /// With a set target (not the current mix, not all unclassified), an actual share is more
        /// than the limit away from its target.
        /// </summary>
        private static bool HasAllocationDrift(XElement analysis)
        {
            var input = analysis.Element("UserInput");
            bool currentAsTarget = input != null && (string)input.Element("UserWantsHisCurrentAsTargetAllocation") == "1";
            return !currentAsTarget && Share(analysis, "TargetUnclassified") < 1
                && AssetClasses.Any(c => Math.Abs(Share(analysis, "Actual" + c) - Share(analysis, "Target" + c)) > DriftLimit);
        }

        private static double Share(XElement analysis, string name)
        {
            var household = analysis.Element("HouseHold");
            double share;
            return household != null && double.TryParse((string)household.Element(name), NumberStyles.Float, CultureInfo.InvariantCulture, out share) ? share : 0;
        }

        private static LocalResponse Text(string answer)
        {
            return new LocalResponse(200, answer, "text/plain");
        }

        private const string PageHtml = @"<!DOCTYPE html>
<html>
<head>
<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"" />
<title>Tax Optimizer</title>
<script type=""text/javascript"">
var api = '/lifeyieldto/{0}/api/';
function CallLifeYieldAPI(name, id, data) {{
    window.setTimeout(function () {{
        var request = new XMLHttpRequest();
        request.open('POST', api + name, true);
        request.onreadystatechange = function () {{
            if (request.readyState == 4 && request.status == 200) {{
                window.external.CallQuickenAPI(name + 'Response', id, request.responseText);
            }}
        }};
        request.send(data == null ? '' : String(data));
    }}, 0);
}}
</script>
</head>
<body>
<h1>Tax Optimizer</h1>
<p>Subscription: {1} ({2})</p>
<p>Analyses received: {3}</p>
<p><a href=""http://Quicken/Wizard"">Back to setup</a></p>
</body>
</html>";
    }
}
