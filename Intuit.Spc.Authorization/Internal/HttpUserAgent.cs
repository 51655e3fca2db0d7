/*
 * Builds a User-Agent string once, when the shared instance is created. The string is made from
 * this assembly's name and version, the host process's main module name and file version, the .NET
 * runtime version, and the OS edition and version. Names have their whitespace removed so each
 * product token stays one word.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Intuit.Spc.Authorization.Internal
{
    internal class HttpUserAgent
    {
        private HttpUserAgent()
        {
            Text = GenerateUserAgentText();
        }

        public static HttpUserAgent Instance
        {
            get { return sHttpUserAgent; }
        }

        public String Text
        {
            get;
            private set;
        }

        private static String GenerateUserAgentText()
        {
            Assembly authorizationLibraryAssembly = Assembly.GetExecutingAssembly();
            AssemblyName authorizationLibraryAssemblyName = authorizationLibraryAssembly.GetName();

            Process currentProcess = Process.GetCurrentProcess();

            // Produces space-separated Name/Version tokens and ends with the OS version string in
            // parentheses. Inside the parentheses the numeric version text is removed and the rest
            // trimmed.
            return
                authorizationLibraryAssemblyName.Name.RemoveWhitespace() + "/" + authorizationLibraryAssembly.GetName().Version + " " +
                currentProcess.MainModule.ModuleName.RemoveWhitespace() + "/" + currentProcess.MainModule.FileVersionInfo.FileVersion + " " +
                ".Net/" + Environment.Version + " " +
                EnvironmentInfo.Instance.WindowsDisplayName.RemoveWhitespace() + "/" + Environment.OSVersion.Version + " " +
                "(" + Environment.OSVersion.VersionString.Replace(Environment.OSVersion.Version.ToString(), "").Trim() + ")";
        }

        private static readonly HttpUserAgent sHttpUserAgent = new HttpUserAgent();
    }
}
