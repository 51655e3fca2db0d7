// Stand-in for the update directory CGI (production and staging hosts): it answers with the OIP
// and Contact sections it holds per host, ending with the NotUsed key the client cuts at.
using System.Collections.Generic;

namespace LocalServices
{
    public class UpdateDirService : ILocalService
    {
        public class Settings
        {
            public bool BlockOIPForDataFileDuringReg { get; set; } = true;
            public bool ShowMessage { get; set; }
            public string Message { get; set; } = "";
        }

        public Dictionary<string, Settings> Hosts { get; } = new Dictionary<string, Settings>
        {
            { "patch.vendor.example", new Settings() },
            { "patchstage.vendor.example", new Settings() }
        };

        public void Map(LocalServer server)
        {
            server.Map("POST", null, "/bin/onld/updatedir4.cgi", this.Answer);
        }

        private LocalResponse Answer(LocalRequest request)
        {
            Settings settings;
            if (!this.Hosts.TryGetValue(request.Host, out settings))
            {
                return new LocalResponse(404, "unknown host", "text/plain");
            }
            if (request.Headers["Content-Type"] != "application/qfn-encoded" || !request.Body.StartsWith("DATA="))
            {
                return new LocalResponse(400, "DATA missing", "text/plain");
            }
            return new LocalResponse(200, "[OIP]\r\nBlockOIPForDataFileDuringReg=" + settings.BlockOIPForDataFileDuringReg.ToString().ToLowerInvariant()
                + "\r\n[Contact]\r\nShowMessage=" + settings.ShowMessage.ToString().ToLowerInvariant() + "\r\nMessage=" + settings.Message
                + "\r\nNotUsed=1\r\n", "text/plain");
        }
    }
}
