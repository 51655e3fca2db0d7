/*
 * Fetches remote files and content over HTTP and saves them to a path the caller supplies.
 * DownloadFile copies a URL straight to disk and lets any error reach the caller. DownloadContents
 * first reads a version-specific key from a local INI file under the common application data
 * folder, and that key picks one of two hosts and request bodies. It then posts the request, trims
 * the reply to the INI sections it needs and writes that text to eventArgs.FileStorePath, logging
 * rather than throwing on failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.IniReader;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using System.IO;

namespace UseCases.AutoPatchFileDownloader
{
    public class AutoPatchFileDownloader
    {
        const string QuickenINIPath = "\\Intuit\\Quicken\\Config\\Quicken.ini";
        const string OIPSection = "[OIP]";
        const string ContactSection = "[Contact]";
        const string NotUsedKey = "NotUsed";
        /// <summary>
        /// This function downloads a remote file to local hard drive using specified URL and stores with a local path
        /// </summary>
        public static void DownloadFile(AutoPatchFileDownloaderArgs eventArgs)
        {
            // The client is disposed after the call, and exceptions from a bad URL or path are not
            // caught here.
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(eventArgs.FileURL, eventArgs.FileStorePath);
            }
        }

        /// <summary>
        /// This function downloads remote info and stores on local hard drive.
        /// </summary>
        public static void DownloadContents(AutoPatchFileDownloaderArgs eventArgs)
        {
            try
            {
                string sVersion = "";
                // When no IAuth resolves, the version stays empty, so the INI key read next is
                // just UpdateDirCgi.
                IAuth auth = IoC.Resolve<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth");
                if (auth != null)
                {
                    sVersion = auth.GetApplicationVersion();
                }
                IniParser parser = new IniParser(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + QuickenINIPath);

                // Any non-blank value of this key in the Internet section picks the staging host
                // and body below; for a version string V the key is UpdateDirCgiV.
                string sAutoPatchStage = parser.Read("UpdateDirCgi" + sVersion, "Internet", "");

                HttpWebRequest request;
                if (String.IsNullOrWhiteSpace(sAutoPatchStage))
                    request = (HttpWebRequest)HttpWebRequest.Create("http://patch.vendor.example/bin/onld/updatedir4.cgi");
                else
                    request = (HttpWebRequest)HttpWebRequest.Create("http://patchstage.vendor.example/bin/onld/updatedir4.cgi");
                
                request.Method = "POST";
                request.ContentType = "application/qfn-encoded";
                string postdatastr = String.IsNullOrWhiteSpace(sAutoPatchStage) ? "DATA=YOUR_PRODUCTION_REQUEST_DATA" : "DATA=YOUR_STAGING_REQUEST_DATA";

                UTF8Encoding encoding = new UTF8Encoding();
                byte[] postData = encoding.GetBytes(postdatastr);
                // ContentLength has to be set to the byte count before the request stream is
                // opened and written.
                request.ContentLength = postData.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(postData, 0, postData.Length);
                }
                WebResponse response = request.GetResponse();

                String content;
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    content = reader.ReadToEnd();
                }
                
                // Keeps the text from the [OIP] header, or from [Contact] when there is no [OIP],
                // up to but not including the first NotUsed; for example "x[OIP]a=1\nNotUsed=0"
                // becomes "[OIP]a=1\n".
                int startIndex = content.IndexOf(OIPSection, 0);
                if (startIndex == -1)
                {
                    startIndex = content.IndexOf(ContactSection, 0);
                }
                content = content.Remove(0, startIndex);
                int endIndex = content.IndexOf(NotUsedKey, 0);
                content = content.Remove(endIndex);
                // FileMode.Create truncates an existing file, such as the temp file the caller
                // creates.
                using (FileStream fs = new FileStream(eventArgs.FileStorePath, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        writer.Write(content);
                    }
                }
            }
            catch (Exception e)
            {
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Error while downloading support info: " + e.ToString(), logType.Log);
            }
        }
    }
}
