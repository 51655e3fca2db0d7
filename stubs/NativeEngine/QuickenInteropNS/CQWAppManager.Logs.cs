// Stand-in for the engine's log calls: the logs are the files the engine keeps in the Log folder
// under LogFolder.
using System;
using System.IO;

namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        /// <summary>The engine's data folder, the parent of its Log folder (names joined with '\', as the engine does).</summary>
        public string LogFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Intuit\\Quicken";

        public void GetLogFilePath(ref string path)
        {
            path = this.LogFolder;
        }

        public string GetConnLogFileContents()
        {
            return this.ReadLog("CONNLOG.TXT");
        }

        public string GetOldConnLogFileContents()
        {
            return this.ReadLog("CONNLOG.OLD");
        }

        public string GetOFXLogFileContents()
        {
            return this.ReadLog("OFXLOG.TXT");
        }

        public string GetOldOFXLogFileContents()
        {
            return this.ReadLog("OFXLOG.OLD");
        }

        public string GetCloudSyncLogFileContents()
        {
            return this.ReadLog("CloudSyncLog.txt");
        }

        public string GetOldCloudSyncLogFileContents()
        {
            return this.ReadLog("CloudSyncLog.old");
        }

        public string GetDotNetLogerFileContents()
        {
            return this.ReadLog("DotNetLoger.log");
        }

        private string ReadLog(string name)
        {
            string path = this.LogFolder + "\\Log\\" + name;
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
    }
}
