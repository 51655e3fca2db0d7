/*
 * Keeps one shared TraceSource for the library. The private constructor and the static readonly
 * field mean every caller gets the same instance, created when the type is first initialized.
 */
using System;
using System.Diagnostics;

namespace Intuit.Spc.Authorization.Internal.Tracing
{
    /// <summary>
    /// The library's one trace source; listeners come from the application's configuration.
    /// </summary>
    internal class CustomTraceSource : TraceSource
    {
        private CustomTraceSource()
            : base("Intuit.Spc.Authorization")
        {
        }

        public static CustomTraceSource Instance
        {
            get { return sCustomTraceSource; }
        }

        public void Error(Exception exception)
        {
            // The event id is always 0, and the text is the exception's ToString, including its
            // stack trace.
            TraceEvent(TraceEventType.Error, 0, exception.ToString());
        }

        private static readonly CustomTraceSource sCustomTraceSource = new CustomTraceSource();
    }
}
