// Stand-in for the usage-analytics page the usage tracker's hidden browser loads (UsagePageUrl
// setting = BaseUrl + "/usage"): the page's trackEvent function posts each event back here, and
// the service keeps them in the order received.
using System.Collections.Generic;
using System.Linq;

namespace LocalServices
{
    public class UsageService : ILocalService
    {
        private const string Page = "<html><head><script>function trackEvent(data) { var request = new XMLHttpRequest(); request.open('POST', '/usage/events', false); request.send(data); }</script></head><body></body></html>";

        private readonly List<string> events = new List<string>();

        public IList<string> Events
        {
            get { lock (events) { return events.ToList(); } }
        }

        public void Map(LocalServer server)
        {
            server.Map("GET", null, "/usage/?", request => new LocalResponse(200, Page, "text/html"));
            server.Map("POST", null, "/usage/events", request =>
            {
                lock (events)
                {
                    events.Add(request.Body);
                }
                return new LocalResponse(204, "");
            });
        }
    }
}
