using System;
using System.Windows.Forms;

namespace Intuit.Dalvevik.Map.Messages
{
    /// <summary>
    /// A WinForms message filter that hands each message to a callback; the callback's answer
    /// tells whether the message is consumed.
    /// </summary>
    public class MessageFilter : IMessageFilter
    {
        public Func<Message, bool> Callback { get; set; }

        public bool PreFilterMessage(ref Message m)
        {
            return Callback != null && Callback(m);
        }
    }
}
