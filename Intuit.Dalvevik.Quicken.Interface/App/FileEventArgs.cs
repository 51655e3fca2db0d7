using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A file path handed over by the engine.
    /// </summary>
    public class FileEventArgs : EventArgs
    {
        public string Filepath { get; set; }
    }
}
