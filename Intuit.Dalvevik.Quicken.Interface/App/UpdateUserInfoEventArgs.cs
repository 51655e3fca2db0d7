using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A user name (and password for sign-in); the handler sets bStatus.
    /// </summary>
    public class UpdateUserInfoEventArgs : EventArgs
    {
        public string CurrentUsername { get; set; }

        public string CurrentPassword { get; set; }

        public bool bStatus { get; set; }

        public SignUpResponse response { get; set; }
    }
}
