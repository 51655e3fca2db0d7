namespace Intuit.Dalvevik.Quicken.Interface.ErrorReport
{
    public static class ErrorReportExtensions
    {
        /// <summary>
        /// A log entry without a kind: its callers log what went wrong, so it is an error entry.
        /// </summary>
        public static void LogData(this IErrorReport errorReport, string data)
        {
            errorReport.LogData(data, logType.ERROR);
        }
    }
}
