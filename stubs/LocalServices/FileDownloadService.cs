// Stand-in for the download server of the engine's patcher: it serves the files it holds under
// /files/<name>.
using System.Collections.Generic;

namespace LocalServices
{
    public class FileDownloadService : ILocalService
    {
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        public void Map(LocalServer server)
        {
            server.Map("GET", null, "/files/(?<name>.+)", request =>
            {
                byte[] content;
                return this.Files.TryGetValue(request.Match.Groups["name"].Value, out content)
                    ? new LocalResponse(200, null, "application/octet-stream") { Body = content }
                    : new LocalResponse(404, "not found", "text/plain");
            });
        }
    }
}
