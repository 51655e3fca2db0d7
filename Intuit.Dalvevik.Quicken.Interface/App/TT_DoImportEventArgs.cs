using System;
using System.Collections.Generic;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The data file handle to import into; the handler sets DataList, the values read, and Result.
    /// </summary>
    public class TT_DoImportEventArgs : EventArgs
    {
        public ulong QDBHandle { get; set; }

        public bool Result { get; set; }

        public List<TurboTaxImport.TurboTaxImportedData> DataList { get; set; }
    }
}
