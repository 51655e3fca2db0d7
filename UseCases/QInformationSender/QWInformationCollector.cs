/*
 * Gathers application log text and financial-institution info, writes each non-empty piece to a
 * text file in a working folder, zips the files and posts the zip with an XML incident report to
 * an upload endpoint. StartProcessing fills FiInfo from an XML file under the log path.
 * GetLogFileContents or ZipAndSend fill the seven log properties from the app manager, fetching
 * each one only while it is still null or empty. ZipAndSend then trims baseFolder to its parent,
 * builds the zip under a GarmevoLogFiles subfolder and uploads it with an Authorization header
 * from the authentication service. The working folder is removed only after a 200 OK reply.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml.Serialization;
using Ionic.Zip;
using Intuit.Dalvevik.Garmevo.Interfaces;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Services.Authentication;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace QInformationSender
{
	/// <summary>
	/// Instances keep state between calls. IncidentID must be set before ZipAndSend, and
	/// StartProcessing must run before ZipAndSend for FiInfo to be in the zip.
	/// </summary>
	internal class QWInformationCollector
	{
	    public QWInformationCollector()
	    {}

		/// <summary>
		/// Names the zip (IncidentID + ".zip") and fills the incident's reference id, description
		/// and detail. A null value concatenates as empty, giving "[Incident: ]" and a file named
		/// ".zip".
		/// </summary>
		public string IncidentID { get; set; }
        /// <summary>
        /// Each log property doubles as a cache: a non-empty value is never fetched again, and only
        /// non-empty values get a file in the zip.
        /// </summary>
        public string OfxLog { get; set; }
	    public string ConnLog { get; set; }
	    public string OldOfxLog { get; set; }
		public string CloudSyncLog { get; set; }
		public string OldCloudSyncLog { get; set; }
        public string DotNetLoger { get; set; }
        public string OldConnLog { get; set; }
        public string FiInfo { get; set; }

	    /// <summary>
	    /// Shared by StartProcessing and SetZipLocation, and both refill it through
	    /// GetLogFilePath's ref parameter before using it. After SetZipLocation it holds the parent
	    /// folder.
	    /// </summary>
	    private String baseFolder;
		private String zipFileName;
		/// <summary>
		/// Set by ZipFiles and read by UploadLogs and CleanUp, so those two depend on ZipFiles
		/// having run on this instance.
		/// </summary>
		private String zipFilePath;

        public void StartProcessing()
        {
            // The app manager fills baseFolder with the log folder path. The FI info XML is read
            // from the Log subfolder of that path.
            QuickenInteropNS.CQWAppManager.Instance().GetLogFilePath(ref baseFolder);
            var parser = new FIInfoXMLParser();
            var filePath = baseFolder + @"\Log\CCLogToolXML.xml";
            // FiInfo is filled only here. GetAllLogFiles does not fetch it.
            FiInfo = parser.Parse(filePath, false);
        }

        /// <summary>
        /// Collects the log file contents based on the index passed in.
        /// </summary>
        ///<param name="logFileIndex">1->ConnLog, 2->OldConnLog, 3->OFX 4->Old OFX, 5->CloudSyncLog, 6->OldCloudSyncLog, 7->DotNetLogger</param>
        public void GetLogFileContents(int logFileIndex)
        {
            int logFileType = logFileIndex;
            // An index outside 1 to 7 matches no case and changes nothing. For an index in range,
            // the matching property is fetched only while it is null or empty, so repeated calls
            // reuse the first result.
            switch (logFileIndex)
            {
                case 1:
                    if (String.IsNullOrEmpty(ConnLog))
                    {
                        ConnLog = QuickenInteropNS.CQWAppManager.Instance().GetConnLogFileContents();
                    }

                    break;
                case 2:
                    if (String.IsNullOrEmpty(OldConnLog))
                    {
                        OldConnLog = QuickenInteropNS.CQWAppManager.Instance().GetOldConnLogFileContents();
                    }
                    break;
                case 3:
                    if (String.IsNullOrEmpty(OfxLog))
                    {
                        OfxLog = QuickenInteropNS.CQWAppManager.Instance().GetOFXLogFileContents();
                    }
                    break;
                case 4:
                    if (String.IsNullOrEmpty(OldOfxLog))
                    {
                        OldOfxLog = QuickenInteropNS.CQWAppManager.Instance().GetOldOFXLogFileContents();
                    }
                    break;
                case 5:
                    if (String.IsNullOrEmpty(CloudSyncLog))
                    {
                        CloudSyncLog = QuickenInteropNS.CQWAppManager.Instance().GetCloudSyncLogFileContents();
                    }
                    break;
                case 6:
                    if (String.IsNullOrEmpty(OldCloudSyncLog))
                    {
                        OldCloudSyncLog = QuickenInteropNS.CQWAppManager.Instance().GetOldCloudSyncLogFileContents();
                    }
                    break;
                case 7:
                    if (String.IsNullOrEmpty(DotNetLoger))
                    {
                        DotNetLoger = QuickenInteropNS.CQWAppManager.Instance().GetDotNetLogerFileContents();
                    }
                    break;
            }
        }
        /// <summary>
        ///    Gets all log file contents
        /// </summary>
        private void GetAllLogFiles()
        {
            // Applies the same fetch-if-empty rule as GetLogFileContents to all seven logs. FiInfo
            // is not covered here.
            if (String.IsNullOrEmpty(ConnLog))
            {
                ConnLog = QuickenInteropNS.CQWAppManager.Instance().GetConnLogFileContents();
            }
            if (String.IsNullOrEmpty(OldConnLog))
           {
               OldConnLog = QuickenInteropNS.CQWAppManager.Instance().GetOldConnLogFileContents();
           }
            if (String.IsNullOrEmpty(OfxLog))
            {
                OfxLog = QuickenInteropNS.CQWAppManager.Instance().GetOFXLogFileContents();
            }
            if (String.IsNullOrEmpty(OldOfxLog))
            {
                OldOfxLog = QuickenInteropNS.CQWAppManager.Instance().GetOldOFXLogFileContents();
            }
          if (String.IsNullOrEmpty(DotNetLoger))
           {
               DotNetLoger = QuickenInteropNS.CQWAppManager.Instance().GetDotNetLogerFileContents();
           }
          if (String.IsNullOrEmpty(CloudSyncLog))
          {
              CloudSyncLog = QuickenInteropNS.CQWAppManager.Instance().GetCloudSyncLogFileContents();
          }
          if (String.IsNullOrEmpty(OldCloudSyncLog))
          {
              OldCloudSyncLog = QuickenInteropNS.CQWAppManager.Instance().GetOldCloudSyncLogFileContents();
          }
        }

		/// <summary>
		/// Creates a zip file with the log information and uploads it
		/// </summary>
		public bool ZipAndSend()
		{
			// Order matters. The logs must be gathered before ZipFiles writes them, and
			// SetZipLocation must run first because ZipFiles builds its folder from baseFolder.
			GetAllLogFiles();
			SetZipLocation();
            ZipFiles();
			return UploadLogs();
		}

		/// <summary>
		/// Gets the parent folder of the log file path
		/// </summary>
		private void SetZipLocation()
		{
            // The path is fetched again on every call, so each call to ZipAndSend trims only one
            // level. Example: "C:\A\B" has its last backslash at index 4, so Substring(0, 4)
            // leaves "C:\A". A path with no backslash gives index -1, and Substring then throws.
            QuickenInteropNS.CQWAppManager.Instance().GetLogFilePath(ref baseFolder);

            int index = baseFolder.LastIndexOf(@"\");

			baseFolder = baseFolder.Substring(0, index);
		}

		/// <summary>
		/// Creates a zip file with the log files provided
		/// </summary>
		private void ZipFiles()
		{
			zipFileName = IncidentID + ".zip";
			// Working folder beside the log folder. With baseFolder "C:\Data" and IncidentID "123",
			// the zip is saved as "C:\Data\GarmevoLogFiles\123.zip".
			zipFilePath = baseFolder  +  "\\GarmevoLogFiles\\";
			using (ZipFile zip = new ZipFile())
			{
			    ZipEntry fileToAdd = null;
			    // Deleting and recreating the folder drops files left from an earlier run, so the
			    // zip holds only this run's files.
			    if (Directory.Exists(zipFilePath))
			    {
			        Directory.Delete(zipFilePath, true);
			    }
                
                Directory.CreateDirectory(zipFilePath);
			    
			    String zipLog = null;

			    // Each block below follows one pattern. It writes the text (WriteLine adds a
			    // trailing line break) and disposes the writer so the file is flushed. It then
			    // adds the file at the zip root, because the empty directory-in-archive argument
			    // leaves out the working folder path.
			    if (!String.IsNullOrEmpty(ConnLog))
			    {
			        zipLog = System.IO.Path.Combine(zipFilePath, "ConnLog.txt");
			        using (StreamWriter writer = new StreamWriter(zipLog))
			        {
			          
			            writer.WriteLine(ConnLog);
			        }

			        fileToAdd = zip.AddFile(zipLog, "");
			        fileToAdd.Comment = "Added Conn Log File";
			    }

			    if (!String.IsNullOrEmpty(OldConnLog))
			    {
			        zipLog = System.IO.Path.Combine(zipFilePath, "ConnOld.txt");
			        using (StreamWriter writer = new StreamWriter(zipLog))
			        {
			            writer.WriteLine(OldConnLog);
			        }

			        fileToAdd = zip.AddFile(zipLog, "");
			        fileToAdd.Comment = "Added Old Conn Log File";
			    }

                if (!String.IsNullOrEmpty(OfxLog))
                {
                    zipLog = System.IO.Path.Combine(zipFilePath, "OFXLog.txt");
                    using (StreamWriter writer = new StreamWriter(zipLog))
                    {
                        writer.WriteLine(OfxLog);
                    }

                    fileToAdd = zip.AddFile(zipLog, "");
                    fileToAdd.Comment = "Added OFX Log File";
                }

                if (!String.IsNullOrEmpty(OldOfxLog))
                {
                    zipLog = System.IO.Path.Combine(zipFilePath, "OFXOld.txt");
                    using (StreamWriter writer = new StreamWriter(zipLog))
                    {
                        writer.WriteLine(OldOfxLog);
                    }

                    fileToAdd = zip.AddFile(zipLog, "");
                    fileToAdd.Comment = "Added Old OFX Log File";
                }
                if (!String.IsNullOrEmpty(DotNetLoger))
                {
                    zipLog = System.IO.Path.Combine(zipFilePath, "DotNetLoger.log");
                    using (StreamWriter writer = new StreamWriter(zipLog))
                    {
                        writer.WriteLine(DotNetLoger);
                    }

                    fileToAdd= zip.AddFile(zipLog, "");
                    fileToAdd.Comment = "Added DotNetLoger log file";
                }

                if (!String.IsNullOrEmpty(FiInfo))
                {
                    zipLog = System.IO.Path.Combine(zipFilePath, "FiInfo.txt");
                    using (StreamWriter writer = new StreamWriter(zipLog))
                    {
                        writer.WriteLine(FiInfo);
                    }

                    fileToAdd = zip.AddFile(zipLog, "");
                    fileToAdd.Comment = "Added FiInfo text file";
                    // The archive comment is set only when FiInfo, CloudSyncLog or OldCloudSyncLog
                    // is present. With only the other logs, the zip has no comment.
                    zip.Comment = "This zip was created by Garmevo for the purpose of zipping the log files";
                }

                if (!String.IsNullOrEmpty(CloudSyncLog))
                {
                    zipLog = System.IO.Path.Combine(zipFilePath,"CloudSyncLog.txt");
                    using (StreamWriter writer = new StreamWriter(zipLog))
                    {
                        writer.WriteLine(CloudSyncLog);
                    }

                    fileToAdd = zip.AddFile(zipLog, "");
                    fileToAdd.Comment = "Added CloudSyncLog text file";
                    zip.Comment = "This zip was created by Garmevo for the purpose of zipping the log files";
                }

                if (!String.IsNullOrEmpty(OldCloudSyncLog))
                {
                    zipLog = System.IO.Path.Combine(zipFilePath, "OldCloudSyncLog.txt");
                    using (StreamWriter writer = new StreamWriter(zipLog))
                    {
                        writer.WriteLine(OldCloudSyncLog);
                    }

                    fileToAdd = zip.AddFile(zipLog, "");
                    fileToAdd.Comment = "Added OldCloudSyncLog text file";
                    zip.Comment = "This zip was created by Garmevo for the purpose of zipping the log files";
                }
				// Saved in the same working folder as the text files, at the path UploadLogs later
				// rebuilds from zipFilePath and IncidentID.
				zip.Save(zipFilePath + zipFileName);
			}
		}

		/// <summary>
		/// CleanUps after uploading the log files
		/// </summary>
		private void CleanUp()
		{
            // Removes the text files and the zip together, since both sit in zipFilePath.
            if (Directory.Exists(zipFilePath))
            {
                Directory.Delete(zipFilePath, true);
            }
		}

	    /// <summary>
	    /// Uploads the zipped log files with an incident report
	    /// </summary>
	    /// <returns></returns>
	    private bool UploadLogs()
	    {
	        var client = new RestClient();

            // The authentication service is resolved by name on each use. It supplies the upload
            // URL, and its OAuth version is set before the headers are requested.
            string mintLogUploadAPIURL = IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").GetMintLogUploadAPIURL();

	        WebHeaderCollection header;

	        IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;

	        IoC.Resolve<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices").RequestAuthHeadersManaged(out header, false);

	        // A missing header collection or an empty Authorization value returns false before any
	        // request is sent, and the working folder stays in place.
	        if (header == null)
	        {
	            return false;
	        }

	        // The Authorization value alone ("Bearer <token>"), without the line end of the
	        // collection's text form.
	        var token = header[HttpRequestHeader.Authorization];
	        if (string.IsNullOrEmpty(token))
	        {
	            return false;
	        }

	        var request = new RestRequest(mintLogUploadAPIURL, Method.POST);

	        request.AddHeader("Authorization", token);
	        request.AddHeader("Content-type", "multipart/form-data");

	        var incident = new Intuit.Dalvevik.Garmevo.Interfaces.Incident();
	        incident.incidentReferenceId = IncidentID;
	        incident.description = "[Incident: " + IncidentID + "]";
	        incident.detail = "[Incident: " + IncidentID + "]";
	        incident.incidentTime = DateTime.Now;
	        // The Specified flags follow the XmlSerializer convention. Unless they are true, the
	        // matching value-type fields (time, severity, client type, isMobile) are left out of
	        // the XML.
	        incident.incidentTimeSpecified = true;
	        incident.severity = Intuit.Dalvevik.Garmevo.Interfaces.Severity.BUG;
	        incident.severitySpecified = true;

	        incident.context = new Intuit.Dalvevik.Garmevo.Interfaces.Context();
	        incident.context.clientType = Intuit.Dalvevik.Garmevo.Interfaces.ClientType.GARMEVO;
	        incident.context.clientTypeSpecified = true;

	        // Platform is the enum name, and Version.ToString gives the full dotted version.
	        // ServicePack is empty when none is installed, and that becomes "unknown".
	        var platform = Environment.OSVersion.Platform.ToString();
	        var majorVersion = Environment.OSVersion.Version.ToString();
	        var minorVersion = Environment.OSVersion.ServicePack;

	        incident.context.operatingSystem = new Intuit.Dalvevik.Garmevo.Interfaces.OperatingSystem();
	        incident.context.operatingSystem.name = string.IsNullOrEmpty(platform) ? "unknown" : platform;
	        incident.context.operatingSystem.majorVersion = string.IsNullOrEmpty(majorVersion) ? "unknown" : majorVersion;
	        incident.context.operatingSystem.minorVersion = string.IsNullOrEmpty(minorVersion) ? "unknown" : minorVersion;
	        incident.context.operatingSystem.isMobile = false;
	        incident.context.operatingSystem.isMobileSpecified = true;

	        // The incident is serialized to XML text and sent as the form field "incident", next
	        // to the zip sent as the file field "log".
	        var stringWriter = new StringWriter();
	        var ser = new XmlSerializer(incident.GetType());
	        ser.Serialize(stringWriter, incident);

	        request.AddFile("log", zipFilePath + IncidentID + ".zip");
	        request.AddParameter("incident", stringWriter.ToString());

	        IRestResponse response = client.Execute(request);
	        // Only a 200 OK counts as success. Any other status, including a failed connection,
	        // returns false and keeps the zip on disk.
	        if (response.StatusCode == HttpStatusCode.OK)
	        {
	            CleanUp();
	            return true;
	        }

	        return false;
	    }
	}
}
