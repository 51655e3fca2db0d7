using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A security name from the engine; the handler sets Result to the user's choice.
    /// </summary>
    public class SymbolLookupResultArgs : EventArgs
    {
        public string SecurityName { get; set; }

        public string Result { get; set; }
    }
}
