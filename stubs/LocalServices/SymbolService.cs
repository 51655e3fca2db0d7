// Stand-in for the security symbol search service (simple search and search by issue type): it
// searches the securities it holds by symbol prefix or name, case ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace LocalServices
{
    public class SymbolService : ILocalService
    {
        private const string Host = "investing.finance.example";
        private const int SimpleLimit = 10;
        private static readonly string[] IssueTypes = { "EQ", "MF", "ETF", "IN" };
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public class Security
        {
            public string Symbol { get; set; }
            public string Name { get; set; }
            public string Exchange { get; set; }
            public string IssueType { get; set; }
            public string Country { get; set; }
        }

        public List<Security> Securities { get; } = new List<Security>
        {
            new Security { Symbol = "EXMP", Name = "Example Industries Inc", Exchange = "NYSE", IssueType = "EQ", Country = "US" },
            new Security { Symbol = "EXMF", Name = "Example Growth Fund", Exchange = "MUTUAL", IssueType = "MF", Country = "US" },
            new Security { Symbol = "EXET", Name = "Example Total Market ETF", Exchange = "NYSE", IssueType = "ETF", Country = "US" },
            new Security { Symbol = "TSE:MPLE", Name = "Maple Leaf Example Ltd", Exchange = "TSE", IssueType = "EQ", Country = "CA" },
            new Security { Symbol = "EXIDX", Name = "Example 500 Index", Exchange = "INDEX", IssueType = "IN", Country = "US" }
        };

        public void Map(LocalServer server)
        {
            server.Map("GET", Host, "/public/resources/asp/getSymbols.asp", this.SimpleSearch);
            server.Map("GET", Host, "/public/resources/buffer/SymbolLookup.load.2.asp", this.SearchByType);
        }

        private List<Security> Find(string text)
        {
            lock (this.Securities)
            {
                return this.Securities.Where(s => s.Symbol.StartsWith(text, StringComparison.OrdinalIgnoreCase)
                    || s.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
        }

        private LocalResponse SimpleSearch(LocalRequest request)
        {
            var inputs = this.json.Deserialize<Dictionary<string, string>>(request.Query["inputs"] ?? "{}");
            string text;
            if (!inputs.TryGetValue("q", out text) || string.IsNullOrEmpty(text))
            {
                return new LocalResponse(400, "q missing", "text/plain");
            }
            var found = this.Find(text);
            var data = found.Take(SimpleLimit).Select((s, i) => new { s = s.Symbol, d = s.Exchange, ft = 0, n = s.Name, c = s.Country, f = s.IssueType, id = i + 1 }).ToList();
            return new LocalResponse(200, this.json.Serialize(new { query = text, data = new[] { data }, showMoreLink = found.Count > SimpleLimit }));
        }

        private LocalResponse SearchByType(LocalRequest request)
        {
            var inputs = this.json.Deserialize<Dictionary<string, string>>(request.Query["inputs"] ?? "{}");
            string text, issueType, numRows;
            int rows;
            if (!inputs.TryGetValue("searchStr", out text) || !inputs.TryGetValue("issueType", out issueType) || !IssueTypes.Contains(issueType)
                || !inputs.TryGetValue("numRows", out numRows) || !int.TryParse(numRows, out rows))
            {
                return new LocalResponse(400, "searchStr, issueType or numRows missing", "text/plain");
            }
            var found = this.Find(text);
            var counts = IssueTypes.ToDictionary(t => t, t => (object)found.Count(s => s.IssueType == t));
            counts["total"] = found.Count;
            var list = found.Where(s => s.IssueType == issueType).Take(rows).ToList();
            return new LocalResponse(200, this.json.Serialize(new { resultList = list, issueCount = counts, status = "OK" }));
        }
    }
}
