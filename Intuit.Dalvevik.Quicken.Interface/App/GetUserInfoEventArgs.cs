using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A request for the signed-in user's details; the handler sets bStatus.
    /// </summary>
    public class GetUserInfoEventArgs : EventArgs
    {
        public bool bMaintainSession { get; set; }

        public bool bStatus { get; set; }

        public SignUpResponse response { get; set; }

        public SignUpRequest UserInfoData { get; set; }
    }
}
