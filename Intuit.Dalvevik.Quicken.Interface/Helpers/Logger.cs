using System.Diagnostics;

namespace Intuit.Dalvevik.Quicken.Interface.Helpers
{
    /// <summary>
    /// The shared trace source of the managed parts.
    /// </summary>
    public static class Logger
    {
        private static readonly TraceSource traceSource = new TraceSource("Intuit.Dalvevik.Quicken");

        public static SourceLevels TraceSourceLevels
        {
            get { return traceSource.Switch.Level; }
            set { traceSource.Switch.Level = value; }
        }
    }
}
