/*
 * Runs the log collector against a temporary Data folder that holds three log files, and checks
 * what reaches the local upload service. With a signed-in user that is a zip of renamed logs plus
 * an incident record; without one, nothing is sent. The constructor repoints the app manager's
 * LogFolder there, and Dispose restores it before the base fixture cleans up. The last test checks
 * on its own how error texts from an INI file are added to the bank XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Intuit.Spc.Authorization;
using Ionic.Zip;
using LocalServices;
using QInformationSender;
using QuickenInteropNS;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// Sending the logs as the log-sending dialog does, from the engine stand-in's log folder to the
    /// upload stand-in. The engine joins its paths with '\' (MONO_IOMAP maps them here).
    /// </summary>
    public class LogSendingTests : SignedInServicesFixture
    {
        private readonly string logFolder;
        /// <summary>
        /// Read before the constructor changes it, so Dispose can put it back on the shared app
        /// manager.
        /// </summary>
        private readonly string oldLogFolder = CQWAppManager.Instance().LogFolder;

        public LogSendingTests()
        {
            logFolder = Path.Combine(folder, "Quicken") + "\\Data";
            CQWAppManager.Instance().LogFolder = logFolder;
            Directory.CreateDirectory(logFolder + "\\Log");
            File.WriteAllText(logFolder + "\\Log\\CONNLOG.TXT", "connected to bank");
            File.WriteAllText(logFolder + "\\Log\\OFXLOG.TXT", "<OFX>statement</OFX>");
            // The bank XML carries one bank name and one error code; the zip turns it into
            // FiInfo.txt.
            File.WriteAllText(logFolder + "\\Log\\CCLogToolXML.xml", "<CCLogTool><FI Name=\"Example Bank\" ErrorCode=\"OL-301\" /></CCLogTool>");
        }

        public override void Dispose()
        {
            CQWAppManager.Instance().LogFolder = oldLogFolder;
            base.Dispose();
        }

        [Fact]
        public void TheLogsAreZippedAndUploadedWithTheBearerToken()
        {
            services.SignInUser("pat", SecureStringUtility.ConvertToSecureString(Password));
            var collector = new QWInformationCollector { IncidentID = "INC1234" };

            collector.StartProcessing();
            // StartProcessing comes first, and ZipAndSend returns true once the upload goes
            // through.
            Assert.True(collector.ZipAndSend());

            LogUploadService.Upload upload = server.Service<LogUploadService>().Uploads["INC1234"];
            using (var zip = ZipFile.Read(new MemoryStream(upload.Log)))
            {
                // The entries are renamed: CONNLOG.TXT becomes ConnLog.txt, OFXLOG.TXT becomes
                // OFXLog.txt and the bank XML becomes FiInfo.txt.
                Assert.Equal(new[] { "ConnLog.txt", "FiInfo.txt", "OFXLog.txt" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
                var text = new MemoryStream();
                zip["FiInfo.txt"].Extract(text);
                // FiInfo.txt holds the bank's attributes as Name=value text.
                Assert.Contains("Name=Example Bank", System.Text.Encoding.UTF8.GetString(text.ToArray()));
            }
            // The incident XML's description is the incident ID in brackets.
            Assert.Equal("[Incident: INC1234]", XDocument.Parse(upload.Incident).Root.Element("description").Value);
            // The collector's working folder is gone once sending is done.
            Assert.False(Directory.Exists(Path.Combine(folder, "Quicken") + "\\GarmevoLogFiles\\"));
        }

        [Fact]
        public void WithoutASignedInUserNothingIsUploaded()
        {
            var collector = new QWInformationCollector { IncidentID = "INC1235" };

            collector.StartProcessing();

            // With no signed-in user, ZipAndSend returns false and the upload service records
            // nothing.
            Assert.False(collector.ZipAndSend());
            Assert.Empty(server.Service<LogUploadService>().Uploads);
        }

        [Fact]
        public void TheCCErrorFileGetsTheTextsOfItsErrorCodes()
        {
            string xml = Path.Combine(folder, "CCLogToolXML.xml");
            File.WriteAllText(xml, "<CCLogTool><FI Name=\"Example Bank\" ErrorCode=\"OL-301\" /><FI Name=\"Other Bank\" /></CCLogTool>");
            // Error texts are looked up in the [ErrorCodes] section by each bank's ErrorCode.
            File.WriteAllText(Path.Combine(folder, "CCErrorCodes.ini"), "[ErrorCodes]\nOL-301=The bank's server is not answering.\n");
            var parser = new FIInfoXMLParser();

            parser.UpdateCCErrorFile(xml);
            // A missing file must not throw.
            parser.UpdateCCErrorFile(Path.Combine(folder, "missing.xml"));

            var banks = XDocument.Load(xml).Root.Elements().ToList();
            Assert.Equal("The bank's server is not answering.", (string)banks[0].Attribute("ErrorText"));
            // A bank without an ErrorCode gets no ErrorText attribute.
            Assert.Null(banks[1].Attribute("ErrorText"));
        }
    }
}
