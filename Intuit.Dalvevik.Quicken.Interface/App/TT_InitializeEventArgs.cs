using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The tax-return file to import from; the handler sets Result (0 on success).
    /// </summary>
    public class TT_InitializeEventArgs : EventArgs
    {
        public string FileName { get; set; }

        public string FileTTaxExpDat { get; set; }

        public uint Result { get; set; }
    }
}
