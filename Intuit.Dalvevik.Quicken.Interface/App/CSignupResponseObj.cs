using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The outcome of a registration dialog, handed back to the native caller named by _userObject.
    /// </summary>
    public class CSignupResponseObj
    {
        public bool _bCancelled;

        public bool _bStatus;

        public IntPtr _userObject;
    }
}
