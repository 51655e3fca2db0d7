/*
 * Checks the patch file download and the runtime settings fetched from the update directory CGI,
 * both served by a local server. The constructor sends web requests that use the default proxy
 * through the server's proxy and registers the auth and error-log services through IoC. It also
 * clears RuntimeConfigHelper's private static settings field. Dispose clears that field again,
 * puts the old proxy back and deletes the temp file, so neither settings nor routing carry into
 * other tests.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using LocalServices;
using QuickenInteropNS;
using UseCases.AutoPatchFileDownloader;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The engine's patcher downloads and the runtime settings read from the update directory CGI,
    /// as the shell's handlers call them; the fixed CGI host is reached through the stand-in.
    /// </summary>
    public class PatchDownloadTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        private readonly string file = Path.GetTempFileName();
        /// <summary>
        /// The private static field the tests null out, so each GetRuntimeConfigData call starts
        /// with no held data.
        /// </summary>
        private readonly FieldInfo cache = typeof(RuntimeConfigHelper).GetField("runtimeConfigData", BindingFlags.NonPublic | BindingFlags.Static);

        public PatchDownloadTests()
        {
            WebRequest.DefaultWebProxy = server.Proxy;
            IoC.Register<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth", new EngineAuth());
            IoC.Register<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport", new NullErrorReport());
            cache.SetValue(null, null);
        }

        public void Dispose()
        {
            cache.SetValue(null, null);
            WebRequest.DefaultWebProxy = proxy;
            server.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void ThePatchFileIsSavedWhereTheEngineAsked()
        {
            server.Service<FileDownloadService>().Files["qw27r3.exe"] = Encoding.ASCII.GetBytes("patch bytes");

            // The URL names the file the server serves, and the download writes it to
            // FileStorePath, the temp file deleted in Dispose.
            AutoPatchFileDownloader.DownloadFile(new AutoPatchFileDownloaderArgs { FileURL = server.BaseUrl + "/files/qw27r3.exe", FileStorePath = file });

            Assert.Equal("patch bytes", File.ReadAllText(file));
        }

        [Fact]
        public void TheSupportMessageAndOIPSettingComeFromTheCgiAnswer()
        {
            // The entry for the fixed CGI host; what is set here is what the CGI answer carries.
            UpdateDirService.Settings settings = server.Service<UpdateDirService>().Hosts["patch.vendor.example"];
            settings.ShowMessage = true;
            settings.Message = "Call support at 555-0100";
            settings.BlockOIPForDataFileDuringReg = false;

            RuntimeConfigData data = RuntimeConfigHelper.GetRuntimeConfigData();

            Assert.True(data.ShouldShowSupportMessage);
            Assert.Equal("Call support at 555-0100", data.SupportMessage);
            Assert.False(data.BlockOIPDuringReg);
        }

        [Fact]
        public void AFailedDownloadKeepsTheDefaults()
        {
            // Removing the host makes the CGI request fail.
            server.Service<UpdateDirService>().Hosts.Remove("patch.vendor.example");

            RuntimeConfigData data = RuntimeConfigHelper.GetRuntimeConfigData();

            // The defaults: no support message, and OIP blocked during registration.
            Assert.False(data.ShouldShowSupportMessage);
            Assert.True(data.BlockOIPDuringReg);
        }
    }
}
