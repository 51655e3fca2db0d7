using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A remote file and the local path to store it at.
    /// </summary>
    public class AutoPatchFileDownloaderArgs : EventArgs
    {
        public string FileURL { get; set; }

        public string FileStorePath { get; set; }
    }
}
