using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The handler sets the taxpayer and spouse names, their buffer sizes (terminator included),
    /// the tax year and Result (0 on success).
    /// </summary>
    public class TT_GetTaxPayerNamesEventArgs : EventArgs
    {
        public uint Result { get; set; }

        public ushort TaxPayerBufferSize { get; set; }

        public ushort SpouseBufferSize { get; set; }

        public ushort TaxYear { get; set; }

        public string TaxPayerName { get; set; }

        public string SpouseName { get; set; }
    }
}
