// Runs the stand-in services as a program: `LocalServices.exe [port]` serves every service on this
// machine until Enter or Ctrl+C, with what the tests seed in code read from LocalServices.json
// beside it (the survey, the partner sign-on, the biller catalogue, the update-directory settings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;

namespace LocalServices
{
    public static class Program
    {
        public const int DefaultPort = 8480;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : DefaultPort;
            using (var server = new LocalServer(port))
            {
                Seed(server, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalServices.json")));
                Console.WriteLine("Serving on " + server.BaseUrl + "; press Enter or Ctrl+C to stop.");
                if (Console.ReadLine() == null)
                {
                    // No console to read (started in the background): serve until the process ends.
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }

        private static void Seed(LocalServer server, string json)
        {
            var serializer = new JavaScriptSerializer();
            var data = (Dictionary<string, object>)serializer.DeserializeObject(json);
            var survey = (Dictionary<string, object>)data["survey"];
            server.Service<SurveyService>().ApiKey = (string)survey["apiKey"];
            server.Service<SurveyService>().AddSurvey((string)survey["id"], serializer.Serialize(survey["questionnaire"]));
            var partner = (Dictionary<string, object>)data["partner"];
            server.Service<IdentityService>().PartnerProviderId = (string)partner["providerId"];
            server.Service<IdentityService>().PartnerConnectionId = (string)partner["connectionId"];
            foreach (object biller in (IEnumerable)data["billers"])
            {
                server.Service<BillPayService>().AddStaticBiller(serializer.ConvertToType<BillPayService.StaticBiller>(biller));
            }
            foreach (var host in (Dictionary<string, object>)data["updateDirectory"])
            {
                server.Service<UpdateDirService>().Hosts[host.Key] = serializer.ConvertToType<UpdateDirService.Settings>(host.Value);
            }
        }
    }
}
