using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace ObviLio.Tests
{
    /// <summary>The error log the tests register: it drops what it is given.</summary>
    public class NullErrorReport : IErrorReport
    {
        public void LogData(string data, logType type)
        {
        }
    }
}
