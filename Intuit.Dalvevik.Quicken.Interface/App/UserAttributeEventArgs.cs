using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A user attribute to store or to read; the handler sets Status.
    /// </summary>
    public class UserAttributeEventArgs : EventArgs
    {
        public object UserAttributeData { get; set; }

        public bool EncryptData { get; set; }

        public string AttributeName { get; set; }

        public bool QDBNotOpen { get; set; }

        public string UserId { get; set; }

        public bool Status { get; set; }

        public SignUpResponse response { get; set; }
    }
}
