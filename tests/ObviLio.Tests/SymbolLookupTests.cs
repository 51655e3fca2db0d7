using System;
using System.Linq;
using System.Net;
using LocalServices;
using Newtonsoft.Json;
using UseCases.SymbolLookup;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// SymbolLookupViewModel holds WPF command types and cannot load under Mono, so these send its two
    /// queries as it builds them and read the answers into its own result types.
    /// </summary>
    public class SymbolLookupTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();

        public void Dispose()
        {
            server.Dispose();
        }

        private T Query<T>(string url, string inputs)
        {
            var builder = new UriBuilder(url) { Query = "inputs=" + inputs };
            using (var client = new WebClient { Proxy = server.Proxy })
            {
                return JsonConvert.DeserializeObject<T>(client.DownloadString(builder.Uri));
            }
        }

        private MarkitRootObject SimpleQuery(string text)
        {
            return Query<MarkitRootObject>("http://investing.finance.example/public/resources/asp/getSymbols.asp",
                string.Format("{{\"q\":{0}}}", Uri.EscapeDataString(JsonConvert.ToString(text))));
        }

        [Fact]
        public void ASearchReturnsTheMatchingSymbols()
        {
            Assert.Equal(new[] { "EXMF" }, SimpleQuery("growth FUND").data.SelectMany(d => d).Select(r => r.s));

            CompleteRootObject byType = Query<CompleteRootObject>("http://investing.finance.example/public/resources/buffer/SymbolLookup.load.2.asp?",
                string.Format("{{\"searchStr\":{0},\"issueType\":\"{1}\",\"numRows\":\"10\"}}", Uri.EscapeDataString(JsonConvert.ToString("ex")), "EQ"));
            Assert.Equal(new[] { "EXMP", "TSE:MPLE" }, byType.resultList.Select(r => r.Symbol));
            Assert.Equal(5, byType.issueCount.total);
            Assert.Equal(1, byType.issueCount.MF);
        }

        [Fact]
        public void NoMatchLeavesTheListEmpty()
        {
            MarkitRootObject result = SimpleQuery("no such security");

            Assert.Empty(result.data.SelectMany(d => d));
            Assert.False(result.showMoreLink);
        }
    }
}
