using System;
using System.Net;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The authorization headers handed back to the native caller named by _userObject.
    /// </summary>
    public class CAuthHeadersResponseObj
    {
        public WebHeaderCollection _webHeaders;

        public IntPtr _userObject;

        public bool _bSuccess;
    }
}
