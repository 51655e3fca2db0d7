using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The new application title.
    /// </summary>
    public class TitleEventArgs : EventArgs
    {
        public string Title { get; set; }
    }
}
