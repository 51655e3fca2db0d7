using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A request for authorization headers. CallerStruct is the native caller's structure.
    /// </summary>
    public class RequestAuthHeadersEventArgs : EventArgs
    {
        public IntPtr CallerStruct { get; set; }

        public bool IsRequestForManaged { get; set; }

        public bool OpenVault { get; set; }

        public bool bMaintainSession { get; set; }

        public bool ShowUIAlways { get; set; }

        public bool StorePasswordInVault { get; set; }
    }
}
