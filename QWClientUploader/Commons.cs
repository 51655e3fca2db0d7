using System.IO;
using System.Linq;

namespace QWClientUploader
{
    /// <summary>
    /// File helpers of the event store. They run outside the tracker's error handling, so they
    /// throw nothing.
    /// </summary>
    public static class Commons
    {
        /// <summary>
        /// The size of the file, 0 while it does not exist.
        /// </summary>
        public static long GetCurrentSizeinBytes(string filePath)
        {
            try
            {
                return File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
            }
            catch (IOException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes the oldest files of the folder, by last write, until at most maxFiles remain.
        /// </summary>
        public static void DeleteOldestFile(string folder, int maxFiles)
        {
            try
            {
                var files = Directory.GetFiles(folder).OrderBy(File.GetLastWriteTimeUtc).ThenBy(x => x).ToList();
                foreach (var file in files.Take(files.Count - maxFiles))
                {
                    File.Delete(file);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
