/*
 * Declares P/Invoke entry points into urlmon.dll, marshalled as ANSI, for reading the system user
 * agent string and for getting or setting a urlmon session option.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Intuit.Spc.Authorization.Internal.Native
{
    internal static class UrlmonNativeMethods
    {
        /// <summary>
        /// Option ids passed as dwOption to the session-option calls below.
        /// </summary>
        public const int URLMON_OPTION_USERAGENT = 0x10000001;
        public const int URLMON_OPTION_USERAGENT_REFRESH = 0x10000002;

        /// <summary>
        /// Fills the StringBuilder; cbSize goes in as the buffer size and comes back as the length
        /// written.
        /// </summary>
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        public static extern int ObtainUserAgentString(int dwOption, StringBuilder pcszUAOut, ref int cbSize);

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        public static extern int UrlMkGetSessionOption(int dwOption, StringBuilder pBuffer, int dwBufferLength, ref int pdwBufferLengthOut, int dwReserved);

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        public static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);
    }
}
