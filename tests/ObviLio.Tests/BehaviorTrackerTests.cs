/*
 * Tests BehaviorTracker's event files by reaching into its instance through reflection. The
 * constructor points XDG_CONFIG_HOME at a temp folder, registers a do-nothing error log, fetches
 * the instance, reads its data folder and empties the Behavior and User subfolders. Events are
 * written on a pool thread, so tests poll with WaitForEvents, which reads each file as
 * BinaryFormatter records one after another. Some tests set private fields to steer the tracker:
 * the current file, the file limit or the page-loaded flag. Dispose puts the file limit back so
 * later tests do not inherit a lowered one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using QWClientUploader;
using Xunit;

namespace ObviLio.Tests
{
    /// <summary>
    /// The usage tracker's event store. Its user folder follows XDG_CONFIG_HOME under Mono and is
    /// fixed when the tracker is first used; no usage INI exists, so instrumentation is off and
    /// only behaviour-group events are recorded. Without a display the hidden browser cannot be
    /// made, so uploading is followed by reading the files as the upload does.
    /// </summary>
    public class BehaviorTrackerTests : IDisposable
    {
        private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly object tracker;
        private readonly string behaviorFolder;
        private readonly string userFolder;

        public BehaviorTrackerTests()
        {
            // Set before the instance is fetched, since the user folder is fixed at first use.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "ObviLioTests"));
            IoC.Register<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport", new NullErrorReport());
            // Instance is private and static, so it is invoked with no target and no arguments.
            tracker = typeof(BehaviorTracker).GetMethod("Instance", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var dataFolder = (string)Field("dataFolderPath").GetValue(tracker);
            // The subfolder names are joined with '\' as the tracker does, so this relies on the
            // data folder path already ending in a separator.
            behaviorFolder = dataFolder + @"Behavior\";
            userFolder = dataFolder + @"User\";
            // Both folders are emptied so each test counts only the files it makes. GetFiles
            // throws if a folder does not exist.
            foreach (var file in Directory.GetFiles(behaviorFolder).Concat(Directory.GetFiles(userFolder)))
            {
                File.Delete(file);
            }
        }

        public void Dispose()
        {
            ((BehaviorTracker)tracker).maximumNumberOfFiles = 30;
            // Restores the variable, which may have been unset; setting it to null removes it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfigHome);
        }

        private static FieldInfo Field(string name)
        {
            return typeof(BehaviorTracker).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// Waits for the pool thread to write, then reads every event back as the upload does.
        /// </summary>
        private List<BehaviorEvents> WaitForEvents(int count, string skippedFile = null)
        {
            var events = new List<BehaviorEvents>();
            // Up to 100 tries, 100 ms apart, so about 10 seconds. It stops early once count events
            // are read; otherwise it returns what it has and the caller's assertion fails.
            for (int tries = 0; tries < 100 && events.Count < count; tries++)
            {
                Thread.Sleep(100);
                // A file still being written can be locked or end mid-record, so a failed read is
                // just retried on the next try.
                try
                {
                    // skippedFile leaves out a file that holds no events; its bytes would make the
                    // whole read fail.
                    events = Directory.GetFiles(behaviorFolder, "*.txt").Where(x => Path.GetFileName(x) != skippedFile).SelectMany(ReadEvents).ToList();
                }
                catch (Exception)
                {
                }
            }
            return events;
        }

        private static IEnumerable<BehaviorEvents> ReadEvents(string file)
        {
            var events = new List<BehaviorEvents>();
            using (var stream = File.Open(file, FileMode.Open))
            {
                // A file is a run of records back to back, and reading stops at its end, so an
                // empty file gives no events.
                while (stream.Position < stream.Length)
                {
                    // as yields null for a record of another type rather than throwing.
                    events.Add(new BinaryFormatter().Deserialize(stream) as BehaviorEvents);
                }
            }
            return events;
        }

        [Fact]
        public void EventIsRecordedInADatedFileAndReadBackWithGroupCategoryActionAndSegments()
        {
            // The text before the first ';' gives the category and action, and each later
            // key=value part becomes a segment.
            BehaviorTracker.TrackBehavior(this, "Banking/Reconcile;accounts=2;mode=auto", enumEventGroup.enumEventBehaviour);

            var recorded = WaitForEvents(1).Single();
            Assert.Equal(enumEventGroup.enumEventBehaviour, recorded.EventGroup);
            // With the action "Reconcile", the category keeps "Banking/" including the slash.
            Assert.Equal("Banking/Reconcile", recorded.Category + recorded.EventAction);
            Assert.Equal("Reconcile", recorded.EventAction);
            Assert.Equal(new Dictionary<string, string> { { "accounts", "2" }, { "mode", "auto" } }, recorded.Segments);
            // The one file's name starts with today's date as yyyyMMdd.
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), Path.GetFileName(Directory.GetFiles(behaviorFolder).Single()));
        }

        [Fact]
        public void FullFileRollsOverToANewOne()
        {
            var fullFile = behaviorFolder + "20200101000000.txt";
            // One byte over 1024*1024, which the tracker has to treat as full.
            File.WriteAllBytes(fullFile, new byte[1024 * 1024 + 1]);
            // Makes the oversized file the tracker's current one, so the next event has to go
            // elsewhere.
            Field("behaviorEnvironmentPath").SetValue(tracker, fullFile);

            BehaviorTracker.TrackBehavior(this, "Reports/Open", enumEventGroup.enumEventBehaviour);

            // The full file is skipped because its zero bytes are not a valid record.
            Assert.Equal("Reports/Open", WaitForEvents(1, "20200101000000.txt").Select(x => x.Category + x.EventAction).Single());
            Assert.Equal(2, Directory.GetFiles(behaviorFolder).Length);
            // The full file is left as it was, not appended to.
            Assert.Equal(1024 * 1024 + 1, new FileInfo(fullFile).Length);
        }

        [Fact]
        public void OldestFilesArePrunedToTheLimitBeforeRecording()
        {
            ((BehaviorTracker)tracker).maximumNumberOfFiles = 3;
            // Five empty files, old1 one day old through old5 five days old, so old4 and old5 are
            // the oldest.
            for (int day = 1; day <= 5; day++)
            {
                var file = behaviorFolder + "old" + day + ".txt";
                File.WriteAllBytes(file, new byte[0]);
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddDays(-day));
            }

            BehaviorTracker.TrackBehavior(this, "Reports/Open", enumEventGroup.enumEventBehaviour);

            Assert.Single(WaitForEvents(1));
            var left = Directory.GetFiles(behaviorFolder).Select(Path.GetFileName).ToList();
            // With a limit of 3, the two oldest go before recording, which leaves old1 to old3
            // plus the new event file: 4 files in all.
            Assert.Equal(new[] { "old1.txt", "old2.txt", "old3.txt" }, left.Where(x => x.StartsWith("old")).OrderBy(x => x));
            Assert.Equal(4, left.Count);
        }

        [Fact]
        public void ATruncatedEventFileIsDroppedByTheUpload()
        {
            var truncated = behaviorFolder + "20200101000000.txt";
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, new BehaviorEvents(enumEventGroup.enumEventBehaviour, "Reports/Open"));
                // Keeps only the first half of the record's bytes, so deserializing it fails.
                File.WriteAllBytes(truncated, stream.ToArray().Take((int)stream.Length / 2).ToArray());
            }
            // Marks the upload page as loaded, since no hidden browser can load it here.
            Field("IsWebPageLoaded").SetValue(tracker, true);

            BehaviorTracker.UploadEvents();

            // Polls for up to about 10 seconds for the upload to delete the unreadable file.
            for (int tries = 0; tries < 100 && File.Exists(truncated); tries++)
            {
                Thread.Sleep(100);
            }
            Assert.False(File.Exists(truncated));
        }

        [Fact]
        public void InstrumentationOffRecordsNothingButCountsTheActiveDay()
        {
            // Feature-usage events are not in the behaviour group, so with instrumentation off
            // neither one is written.
            BehaviorTracker.TrackBehavior(this, "TaxOptimizer/Dashboard", enumEventGroup.EG_FEATURE_USAGE);
            BehaviorTracker.TrackBehavior(this, "TaxOptimizer/Active", enumEventGroup.EG_FEATURE_USAGE);

            // A fixed wait, since there is no file to poll for when nothing should be written.
            Thread.Sleep(300);
            Assert.Empty(Directory.GetFiles(behaviorFolder));
            // The user folder still gets one file named for today, yyyyMMdd.txt.
            Assert.Equal(new[] { DateTime.Now.ToString("yyyyMMdd") + ".txt" }, Directory.GetFiles(userFolder).Select(Path.GetFileName));
        }
    }
}
