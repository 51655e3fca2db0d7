// Stand-in for the engine's connection log: the lines the managed parts add are kept in order.
using System.Collections.Generic;

namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        private readonly List<string> connLog = new List<string>();

        public List<string> ConnLog
        {
            get { return connLog; }
        }

        public void AddConnLogMsg(string message, short severity, string source)
        {
            lock (connLog)
            {
                connLog.Add(source + " [" + severity + "] " + message);
            }
        }
    }
}
