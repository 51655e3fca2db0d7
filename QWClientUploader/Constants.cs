/*
 * Turns an Environment.SpecialFolder value into its folder path on this machine.
 */
using System;

namespace QWClientUploader
{
    public static class Constants
    {
        public static string GetSpecialFolder(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }
    }
}
