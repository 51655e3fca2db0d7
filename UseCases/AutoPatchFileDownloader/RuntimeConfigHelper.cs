/*
 * Builds the runtime configuration lazily, once, and caches it in a static field. On the first
 * call it downloads support content into a new temp file through
 * AutoPatchFileDownloader.DownloadContents. It then reads the Contact and OIP INI sections from
 * that file into a RuntimeConfigData. Later calls return the cached object without downloading
 * again.
 */
using System.IO;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Quicken.Interface.IniReader;

namespace UseCases.AutoPatchFileDownloader
{
    public static class RuntimeConfigHelper
    {
        const string ShowMessage = "ShowMessage";
        const string Contact = "Contact";
        const string Message = "Message";
        const string OIP = "OIP";
        const string BlockOIPDuringReg = "BlockOIPForDataFileDuringReg";

        /// <summary>
        /// This field is null only until the first call; after that every call returns this
        /// instance.
        /// </summary>
        private static RuntimeConfigData runtimeConfigData = null;
        private static string runtimeConfigINIFilePath;

        public static RuntimeConfigData GetRuntimeConfigData()
        {
            if (runtimeConfigData == null)
            {
                // The object is assigned before the try, so a failed download still caches the
                // defaults and later calls make no retry.
                runtimeConfigData = new RuntimeConfigData();
                try
                {
                    runtimeConfigINIFilePath = Path.GetTempFileName();
                    AutoPatchFileDownloaderArgs eventArgs = new AutoPatchFileDownloaderArgs()
                    {
                        FileStorePath = runtimeConfigINIFilePath
                    };
                    AutoPatchFileDownloader.DownloadContents(eventArgs);
                    if (File.Exists(runtimeConfigINIFilePath))
                    {
                        IniParser iniParser = new IniParser(runtimeConfigINIFilePath);
                        bool bValue = false;
                        // A missing or unparsable value leaves bValue false, so ShowMessage must
                        // parse as a boolean, such as "True", to turn the message on.
                        bool.TryParse(iniParser.Read(ShowMessage, Contact, string.Empty), out bValue);
                        runtimeConfigData.ShouldShowSupportMessage = bValue;
                        if (runtimeConfigData.ShouldShowSupportMessage)
                        {
                            // The message is read only when the flag is set; otherwise it stays
                            // empty.
                            runtimeConfigData.SupportMessage = iniParser.Read(Message, Contact, string.Empty);
                        }
                        // The file exists even when the download failed (GetTempFileName creates it), so
                        // the default stays unless the answer holds a value.
                        if (bool.TryParse(iniParser.Read(BlockOIPDuringReg, OIP, string.Empty), out bValue))
                        {
                            runtimeConfigData.BlockOIPDuringReg = bValue;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Error while reading support info: " + e.ToString(), logType.Log);
                }
            }
            return runtimeConfigData;
        }
    }
}
