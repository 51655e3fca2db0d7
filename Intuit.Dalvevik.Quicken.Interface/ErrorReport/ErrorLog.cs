using System;
using System.IO;

namespace Intuit.Dalvevik.Quicken.Interface.ErrorReport
{
    /// <summary>
    /// The program's log: each entry is appended to one text file as a line with its time and kind.
    /// </summary>
    public class ErrorLog : IErrorReport
    {
        private readonly string path;

        public ErrorLog(string path)
        {
            this.path = path;
        }

        public void LogData(string data, logType type)
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, type, data, Environment.NewLine));
            }
        }
    }
}
