using System;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The handler sets the support contact message.
    /// </summary>
    public class ContactsMessageArgs : EventArgs
    {
        public string ContactMessage { get; set; }
    }
}
