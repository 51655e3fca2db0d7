using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A usage event reported by the engine or by managed code.
    /// </summary>
    public class InstrumentationEventArgs : EventArgs
    {
        public enumEventGroup EventGroup { get; set; }

        public string EventData { get; set; }
    }
}
