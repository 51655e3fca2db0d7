/*
 * Records instrumentation events as binary-serialized objects appended to rolling files under the
 * user's application-data folder, and later replays them to a hosted browser. The public static
 * TrackBehavior and UploadEvents create a single instance on first use through Instance. Instance
 * calls init, which reads settings, creates the Behavior, User and Common folders and shows and
 * hides a browser container. Tracking queues a thread-pool item that appends one event under
 * fileLock. Uploading queues an item that waits for the browser's PageLoaded signal, then, under
 * the same lock, deserializes each file, builds a JSON-like string per event, sends it and deletes
 * the file. Because both items take fileLock, appends and uploads never run at the same time.
 */
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Quicken.Interface.IniReader;
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace QWClientUploader
{
    /// <summary>
    /// Picks which data subfolder UploadAllFilesToServer reads; the shown code only ever passes
    /// Behavior.
    /// </summary>
    public enum EventType
    {
        Behavior,
        User,
        Common
    }
    /// <summary>
    /// Single instance, reachable only through the private constructor and Instance.
    /// </summary>
    public class BehaviorTracker
    {
        /// <summary>
        /// constructor
        /// </summary>
        private BehaviorTracker() { }

        private static IniParser iniParser = null;
        /// <summary>
        /// Static and shared, so both init and IsInstrumentationON use it to choose the settings
        /// file.
        /// </summary>
        private static InsideQuicken.QMenu _qMenu = new InsideQuicken.QMenu();
        /// <summary>
        /// Initialises variables required.
        /// Called when the single instance is created.
        /// </summary>
        private void init()
        {
            try
            {
                
                if (!_qMenu.Country_CA())
                {
                    iniParser = new IniParser(Constants.GetSpecialFolder(Environment.SpecialFolder.CommonApplicationData) + @"\Intuit\Quicken\Inet\Common\Localweb\Bullseye\BullseyeSettings.ini");
                }
                else //For Canada, no access to Common Data App folder  
                {
                    iniParser = new IniParser(Constants.GetSpecialFolder(Environment.SpecialFolder.CommonApplicationData) + @"\Intuit\Quicken\Inet\Common\Localweb\UpdateSummary\UsageSettings.ini");
                }
                // dataFolderPath must be set first because it prefixes behaviorEnvironmentPath.
                dataFolderPath = Constants.GetSpecialFolder(Environment.SpecialFolder.ApplicationData) + @"\Intuit\Quicken\Data\UsageSummary\";
                behaviorEnvironmentPath = dataFolderPath + @"Behavior\" + CreateNewFileName();

                // CreateDirectory does nothing for a folder that already exists, so these calls
                // also work when the folders are already there.
                System.IO.Directory.CreateDirectory(dataFolderPath);
                System.IO.Directory.CreateDirectory(dataFolderPath + @"Behavior\");
                System.IO.Directory.CreateDirectory(dataFolderPath + @"User\");
                System.IO.Directory.CreateDirectory(dataFolderPath + @"Common\");

                // Uses 30 when the key is absent; a non-numeric value throws into the catch below
                // and skips the remaining setup.
                maximumNumberOfFiles = Convert.ToInt32(iniParser.Read("MaxNoOfFiles", "Instrumentation", "30"));
                bformatter = new BinaryFormatter();

                browser = new BrowserContainer();
                browser.PageLoaded += new EventHandler<EventArgs>(browser_PageLoaded);
                browser.Show();

                // Captures the context of the thread that first called Instance; this is null when
                // that thread has no synchronization context.
                mainThreadContext = SynchronizationContext.Current;
                browser.Hide();
            }
            catch (Exception ex)
            {
                // Errors are only logged, and Instance still returns the object with whichever
                // fields were set before the failure.
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.FILE_LOG);
            }
        }

        void browser_PageLoaded(object sender, EventArgs e)
        {
            // The flag is set before signalling, so a waiter woken by the event finds it true and
            // leaves its loop.
            IsWebPageLoaded = true;
            pageLoadedEvent.Set();
        }

        /// <summary>
        /// Processes the serialized eventObj and writes to a file in user local appdata directory.
        /// Called when ThreadpoolCallback is invoked.
        /// </summary>
        /// <param name="EventObj">The event that needs to be tracked</param>
        private void TrackBehaviorEvent(BehaviorEvents EventObj)
        {
            // Starts as Stream.Null so the catch block can close it even if File.Open never ran;
            // closing Stream.Null has no effect.
            Stream ostream = System.IO.Stream.Null  ;
            try
            {
                if (!System.IO.Directory.Exists(dataFolderPath + @"Behavior\"))
                {
                    System.IO.Directory.CreateDirectory(dataFolderPath + @"Behavior\");
                }
                // The limit is 1024 * 1024 = 1,048,576 bytes. The event that crosses it is still
                // written to the old file, so later events go to a new timestamped file and files
                // can end slightly above 1 MB.
                if (Commons.GetCurrentSizeinBytes(behaviorEnvironmentPath) > (1024 * 1024))//If maximum file size reached(1MB), create a new file
                {
                    behaviorEnvironmentPath = dataFolderPath + @"Behavior\" + CreateNewFileName();
                }
                // Append creates a missing file and writes at its end, so records lie back to
                // back, which the upload loop depends on.
                ostream = System.IO.File.Open(behaviorEnvironmentPath, System.IO.FileMode.Append);
                bformatter.Serialize(ostream, EventObj);
                ostream.Close();
            }
            catch (Exception ex)
            {
                if (ostream != null)
                {
                    ostream.Close();
                }
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.FILE_LOG);
            }
        }

        /// <summary>
        /// This method is called back when threadpool thread is spawned to handle event tracking
        /// </summary>
        /// <param name="context"></param>
        private void ThreadpoolCallback(object context)
        {
            bool lockWasTaken = false;
            var temp = fileLock;
            try
            {
                // This overload sets lockWasTaken only once the lock is held, so finally releases
                // it only in that case.
                System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                // The cast yields null for anything that is not a BehaviorEvents; OnEventRecieved
                // always passes one.
                TrackBehaviorEvent(context as BehaviorEvents);
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(temp);
            }
        }

        /// <summary>
        /// This method is called back when threadpool thread is spawned to handle event uploading
        /// </summary>
        /// <param name="context"></param>
        private void ThreadpoolUploaderCallback(object context)
        {
            // The ManualResetEvent is never reset in this code, so once the page has loaded every
            // later upload passes straight through.
            while (!IsWebPageLoaded)
            {
                //Wait till page gets loaded
                pageLoadedEvent.WaitOne();
            }
            bool lockWasTaken = false;
            var temp = fileLock;
            try
            {
                System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                UploadAllFilesToServer(EventType.Behavior);
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(temp);
            }
        }
        /// <summary>
        /// Generate new file name.
        /// Called when maximum file size is reached.
        /// </summary>
        /// <returns></returns>
        private string CreateNewFileName()
        {
            // Gives fifteen digits (year, month, day, hour, minute, second, tenths of a second).
            // Two files made in the same tenth of a second share a name, and Append then keeps
            // writing to the same file.
            return DateTime.Now.ToString("yyyyMMddHHmmssf") + ".txt";
        }

        /// <summary>
        /// Uploads all files residing in the respective directory.
        /// Each event object is handed over to the browser
        /// after reading from file.
        /// </summary>
        /// <param name="evType"></param>
        private void UploadAllFilesToServer(EventType evType)
        {
            string folderPath=string.Empty;
            Stream istream = System.IO.Stream.Null;
            


            // Any other value leaves folderPath empty; Directory.Exists returns false for an empty
            // path, so nothing is uploaded.
            switch (evType)
            {
                case EventType.Behavior:
                    folderPath = dataFolderPath + @"Behavior\";
                    break;
                case EventType.Common:
                    folderPath = dataFolderPath + @"Common\";
                    break;
                case EventType.User:
                    folderPath = dataFolderPath + @"User\";
                    break;
            }
            try
            {
                if (System.IO.Directory.Exists(folderPath))
                {
                    foreach (string txtfile in
                            System.IO.Directory.EnumerateFiles(folderPath, "*.txt"))
                    {
                        istream = System.IO.File.Open(txtfile, FileMode.Open);
                        // Each Deserialize call consumes one record, so the loop reads records
                        // until the stream ends.
                        while (istream.Position < istream.Length)
                        {
                            BehaviorEvents be;
                            try
                            {
                                be = bformatter.Deserialize(istream) as BehaviorEvents;
                            }
                            catch (System.Runtime.Serialization.SerializationException ex)
                            {
                                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.FILE_LOG);
                                // A corrupt record ends reading of this file; the file is still
                                // closed and deleted below, so its remaining records are dropped.
                                break;
                            }
                            if (be != null)
                            {
                                {
                                    // For segments a=1 and b=2 the loop builds 'a': '1','b': '2',
                                    // with commas between pairs but not after the last one.
                                    string[] dictKeys = be.Segments.Keys.ToArray();
                                    string segmentString = string.Empty;
                                    for (int index = 0; index < be.Segments.Count; index++)
                                    {
                                        segmentString += "'" + dictKeys[index] + "': '" + be.Segments[dictKeys[index]] + "'";
                                        if (index < (be.Segments.Count - 1))
                                        {
                                            segmentString += ",";
                                        }
                                    }
                                    // Category and EventAction are joined with no separator, and
                                    // values are inserted without escaping, e.g. {category: 'XY',
                                    // segments:{'a': '1'}}.
                                    browser.JSon = "{category: '" + be.Category.ToString() + be.EventAction.ToString() + "', segments:{" + segmentString + "}}";
                                }
                                browser.SendData(browser.JSon);
                            }
                        }
                        istream.Close();
                        // A file is deleted only after all its records are read; an exception
                        // before this point leaves it for a later upload.
                        System.IO.File.Delete(txtfile);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the failure came after an earlier file was closed, this closes that
                // already-closed stream again.
                if (istream !=null)
                {
                    istream.Close();
                }
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData(ex.Message, logType.FILE_LOG);
            }
            
        }
        /// <summary>
        /// Event recieved callback.
        /// Writes serialized event object to a file.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event group and event data</param>
        private void OnEventRecieved(object sender, InstrumentationEventArgs e)
        {
            // Trims the Behavior folder to maximumNumberOfFiles on the caller's thread, before the
            // write is queued.
            Commons.DeleteOldestFile(dataFolderPath + @"Behavior\", maximumNumberOfFiles);
            // The write happens later on a pool thread, and the thread pool does not guarantee
            // that queued items run in the order they were queued.
            System.Threading.ThreadPool.QueueUserWorkItem(ThreadpoolCallback, new BehaviorEvents(e.EventGroup, e.EventData));
        }

        private void OnUploadEvents()
        {
            // Returns at once; the wait for page load happens on the pool thread.
            System.Threading.ThreadPool.QueueUserWorkItem(ThreadpoolUploaderCallback);
        }

        private BrowserContainer browser;
        BinaryFormatter bformatter;
        public int maximumNumberOfFiles;
        private static BehaviorTracker m_singleUploader = null;
        private string behaviorEnvironmentPath;
        public static SynchronizationContext mainThreadContext;
        /// <summary>
        /// Volatile so pool threads see the write made by the PageLoaded handler.
        /// </summary>
        private volatile bool IsWebPageLoaded;
        private readonly ManualResetEvent pageLoadedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Shared by both thread-pool callbacks so writing and uploading do not overlap.
        /// </summary>
        private readonly object fileLock = new object();
        private string dataFolderPath = "";
        /// <summary>
        /// Lazy creation without locking; the first caller runs init, which creates the browser on
        /// that caller's thread.
        /// </summary>
        private static BehaviorTracker Instance()
        {
            if (m_singleUploader == null)
            {
                m_singleUploader = new BehaviorTracker();
                m_singleUploader.init();
            }
            return m_singleUploader;
        }
        public static void TrackBehavior(object sender, String EventString, enumEventGroup evGroup)
        {
            // Behaviour-group events are recorded even with instrumentation off; other groups need
            // both settings checked in IsInstrumentationON.
            if (IsInstrumentationON() || evGroup == enumEventGroup.enumEventBehaviour)
            {
                InstrumentationEventArgs evArg = new InstrumentationEventArgs() { EventData = EventString, EventGroup = evGroup };
                BehaviorTracker.Instance().OnEventRecieved(sender, evArg);
            }
            // Runs for every event, whether or not it was recorded.
            ActiveUserTracking.HandleEvents(EventString);
        }
        
        public static void UploadEvents()
        {
            BehaviorTracker.Instance().OnUploadEvents();
        }

        /// <summary>
        /// Reads the settings file again on every call rather than using the static iniParser
        /// field.
        /// </summary>
        private static bool IsInstrumentationON()
        {
            IniParser iniParser;
            if (!_qMenu.Country_CA())
            {
                iniParser = new IniParser(Constants.GetSpecialFolder(Environment.SpecialFolder.CommonApplicationData) + @"\Intuit\Quicken\Inet\Common\Localweb\Bullseye\BullseyeSettings.ini");
            }
            else //For Canada, no access to Common Data App folder  
            {
                iniParser = new IniParser(Constants.GetSpecialFolder(Environment.SpecialFolder.CommonApplicationData) + @"\Intuit\Quicken\Inet\Common\Localweb\UpdateSummary\UsageSettings.ini");
            }
            // Convert.ToBoolean accepts "true" or "false" in any letter case and throws for other
            // text; the default is "false".
            bool IsInstrumentationEnabled = Convert.ToBoolean(iniParser.Read("Enable", "Instrumentation", "false"));

            bool isAppInstrumentationEnabled = QuickenInteropNS.CQWAppManager.Instance().IsInstrumentationEnabled();

            return (IsInstrumentationEnabled && isAppInstrumentationEnabled);

        }
    }
}
