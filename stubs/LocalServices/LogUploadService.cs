// Stand-in for the support log upload service: it takes a zip of logs (part "log") and an
// incident record (field "incident") from a caller holding an access token of the identity
// stand-in, and keeps both under the incident's reference id.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace LocalServices
{
    public class LogUploadService : ILocalService
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private LocalServer server;

        public class Upload
        {
            public byte[] Log { get; set; }
            public string Incident { get; set; }
        }

        public Dictionary<string, Upload> Uploads { get; } = new Dictionary<string, Upload>();

        public void Map(LocalServer server)
        {
            this.server = server;
            server.Map("POST", null, "/upload", this.Receive);
        }

        private LocalResponse Receive(LocalRequest request)
        {
            if (this.server.Service<IdentityService>().FindAccessToken(request) == null)
            {
                return IdentityService.InvalidToken();
            }
            var parts = Parts(request);
            string log, incident;
            if (!parts.TryGetValue("log", out log) || !parts.TryGetValue("incident", out incident))
            {
                return new LocalResponse(400, "log or incident missing", "text/plain");
            }
            incident = Encoding.UTF8.GetString(Latin1.GetBytes(incident));
            string id = XDocument.Parse(incident).Root.Elements().Where(e => e.Name.LocalName == "incidentReferenceId").Select(e => e.Value).FirstOrDefault();
            if (string.IsNullOrEmpty(id))
            {
                return new LocalResponse(400, "incidentReferenceId missing", "text/plain");
            }
            lock (this.Uploads)
            {
                this.Uploads[id] = new Upload { Log = Latin1.GetBytes(log), Incident = incident };
            }
            return new LocalResponse(200, "{\"incidentReferenceId\":\"" + id + "\"}");
        }

        /// <summary>The parts of a multipart/form-data body by name, each as one char per byte.</summary>
        private static Dictionary<string, string> Parts(LocalRequest request)
        {
            var parts = new Dictionary<string, string>();
            var boundary = Regex.Match(request.Headers["Content-Type"] ?? "", "boundary=\"?([^\";]+)");
            if (!boundary.Success)
            {
                return parts;
            }
            foreach (string part in Latin1.GetString(request.BodyBytes).Split(new[] { "--" + boundary.Groups[1].Value }, System.StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                var name = Regex.Match(headerEnd < 0 ? "" : part.Substring(0, headerEnd), "name=\"([^\"]*)\"");
                if (name.Success && part.EndsWith("\r\n"))
                {
                    parts[name.Groups[1].Value] = part.Substring(headerEnd + 4, part.Length - headerEnd - 6);
                }
            }
            return parts;
        }
    }
}
