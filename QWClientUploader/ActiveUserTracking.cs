using System;
using System.IO;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace QWClientUploader
{
    /// <summary>
    /// Counts the days the user is active, whether or not usage events are recorded: each day
    /// with an event leaves one file, named by its date, in the User folder.
    /// </summary>
    public static class ActiveUserTracking
    {
        public static void HandleEvents(string eventString)
        {
            try
            {
                var userFolder = Constants.GetSpecialFolder(Environment.SpecialFolder.ApplicationData) + @"\Intuit\Quicken\Data\UsageSummary\User\";
                Directory.CreateDirectory(userFolder);
                File.AppendAllText(userFolder + DateTime.Now.ToString("yyyyMMdd") + ".txt", "");
            }
            catch (Exception ex)
            {
                var errorReport = IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport");
                if (errorReport != null)
                {
                    errorReport.LogData(ex.Message, logType.FILE_LOG);
                }
            }
        }
    }
}
