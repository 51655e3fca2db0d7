using System;

namespace Intuit.Dalvevik.Garmevo.Interfaces
{
    /// <summary>
    /// The incident record sent with the log upload, written by XmlSerializer; a value with a
    /// *Specified flag is written only when its flag is set.
    /// </summary>
    public class Incident
    {
        public string incidentReferenceId { get; set; }
        public string description { get; set; }
        public string detail { get; set; }
        public DateTime incidentTime { get; set; }
        public bool incidentTimeSpecified { get; set; }
        public Severity severity { get; set; }
        public bool severitySpecified { get; set; }
        public Context context { get; set; }
    }

    public enum Severity
    {
        BUG
    }

    public class Context
    {
        public ClientType clientType { get; set; }
        public bool clientTypeSpecified { get; set; }
        public OperatingSystem operatingSystem { get; set; }
    }

    public enum ClientType
    {
        GARMEVO
    }

    public class OperatingSystem
    {
        public string name { get; set; }
        public string majorVersion { get; set; }
        public string minorVersion { get; set; }
        public bool isMobile { get; set; }
        public bool isMobileSpecified { get; set; }
    }
}
