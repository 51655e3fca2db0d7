namespace Intuit.Dalvevik.Quicken.Interface.ErrorReport
{
    /// <summary>
    /// Kinds of log entry. Names that the parts use for the same kind share one value.
    /// </summary>
    public enum logType
    {
        INFORMATION = 0,
        logTYPE_INFO = INFORMATION,
        Log = INFORMATION,
        ERROR = 1,
        Error = ERROR,
        error = ERROR,
        logError = ERROR,
        logTYPE_ERROR = ERROR,
        LOG_TYPE_ERROR = ERROR,
        WARNING = 2,
        Critical = 3,
        Success = 4,
        Trace = 5,
        FILE_LOG = 6,
        RemoteLog = 7,
        NoLogWindow = 8,
        LogTypeQW = 9
    }

    /// <summary>
    /// The program's error and diagnostics log, served under the key
    /// "Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport".
    /// </summary>
    public interface IErrorReport
    {
        void LogData(string data, logType type = logType.INFORMATION);
    }
}
