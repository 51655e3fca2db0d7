using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The data file handle to import into; the handler sets Result.
    /// </summary>
    public class TT_DoImportEventArgs : EventArgs
    {
        public ulong QDBHandle { get; set; }

        public bool Result { get; set; }
    }
}
