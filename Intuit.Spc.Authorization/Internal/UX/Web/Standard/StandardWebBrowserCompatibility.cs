/*
 * Gathers settings helpers for the embedded browser: reading and writing the per-process
 * FEATURE_BROWSER_EMULATION value under the current user's registry hive, and reading or
 * overriding the urlmon user agent string. ConfigureAsNeeded and RestorePreviousConfiguration are
 * what StandardWebBrowser calls, on construction and on dispose; both have empty bodies, so the
 * registry and the user agent are left as they are.
 */
using Intuit.Spc.Authorization.Internal.Native;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text;

namespace Intuit.Spc.Authorization.Internal.UX.Web.Standard
{
    internal class StandardWebBrowserCompatibility
    {
        // https://blogs.msdn.microsoft.com/patricka/2015/01/12/controlling-webbrowser-control-compatibility/
        // https://stackoverflow.com/questions/7562427/manage-webbrowser-com-featurecontrol-via-a-net-application
        // https://blogs.msdn.microsoft.com/ie/2013/08/01/use-modes-and-skins-to-optimize-your-websites-for-ie11/

        private const string featureBrowserEmulationSubKey = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        internal static void ConfigureAsNeeded()
        {
            // No action necessary
        }

        internal static void RestorePreviousConfiguration()
        {
            // No action necessary
        }

        private static int? RetrieveFeatureBrowserEmulationModeForCurrentProcess()
        {
            // The key is opened read-only under HKEY_CURRENT_USER, so the setting is per user and
            // is keyed by executable name.
            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(featureBrowserEmulationSubKey, false))
            {
                // https://blogs.msdn.microsoft.com/patricka/2015/01/12/controlling-webbrowser-control-compatibility/
                // https://msdn.microsoft.com/en-us/library/ee330729.aspx#browser_emulation

                string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe";

                // The value name is the process name plus .exe, so process MyApp reads the value
                // MyApp.exe; a missing value, or one not stored as a 32-bit integer, yields null.
                return subKey.GetValue(processName) as int?;
            }
        }

        private static void SaveFeatureBrowserEmulationModeForCurrentProcess(int newValue = 11001)
        {
            // The key is opened writable, and SetValue stores newValue as a DWORD under the same
            // process-name-plus-.exe value name that the read helper uses.
            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(featureBrowserEmulationSubKey, true))
            {
                // https://blogs.msdn.microsoft.com/patricka/2015/01/12/controlling-webbrowser-control-compatibility/
                // https://msdn.microsoft.com/en-us/library/ee330729.aspx#browser_emulation

                string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe";

                subKey.SetValue(processName, newValue, RegistryValueKind.DWord);
            }
        }

        private static string GetInternetExplorerUserAgent()
        {
            // https://msdn.microsoft.com/en-us/library/ms537503(v=vs.85).aspx#retrieving

            StringBuilder stringBuilder = new StringBuilder(5000);
            // cbSize starts at the 5000-character buffer capacity and is passed by reference, so
            // the native call can report back the length it used.
            int cbSize = stringBuilder.Capacity;
            UrlmonNativeMethods.ObtainUserAgentString(0, stringBuilder, ref cbSize);
            return stringBuilder.ToString();
        }

        private static string GetInternetExplorerUserAgentForSession()
        {
            // https://msdn.microsoft.com/en-us/library/ms775070(v=vs.85).aspx
            // https://msdn.microsoft.com/en-us/library/ms537503(v=vs.85).aspx#obtaining_for

            int requiredBufferSize = 0;
            // The first call passes no buffer and serves only to put the needed size in
            // requiredBufferSize; the second call passes a buffer of that size to receive the
            // string.
            UrlmonNativeMethods.UrlMkGetSessionOption(UrlmonNativeMethods.URLMON_OPTION_USERAGENT, null, 0, ref requiredBufferSize, 0);

            StringBuilder stringBuilder = new StringBuilder(requiredBufferSize);
            UrlmonNativeMethods.UrlMkGetSessionOption(UrlmonNativeMethods.URLMON_OPTION_USERAGENT, stringBuilder, stringBuilder.Capacity, ref requiredBufferSize, 0);
            return stringBuilder.ToString();
        }

        private static void SetInternetExplorerUserAgentForSession(string userAgent)
        {
            // https://msdn.microsoft.com/en-us/library/ms775070(v=vs.85).aspx
            // https://msdn.microsoft.com/en-us/library/ms537503(v=vs.85).aspx#overriding

            UrlmonNativeMethods.UrlMkSetSessionOption(UrlmonNativeMethods.URLMON_OPTION_USERAGENT_REFRESH, null, 0, 0);
            // The refresh option, with no buffer, is sent first and the new user agent second; a
            // null userAgent throws on .Length only after the refresh call has already run.
            UrlmonNativeMethods.UrlMkSetSessionOption(UrlmonNativeMethods.URLMON_OPTION_USERAGENT, userAgent, userAgent.Length, 0);
        }
    }
}
