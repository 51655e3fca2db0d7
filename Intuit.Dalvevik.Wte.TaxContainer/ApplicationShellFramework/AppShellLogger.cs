/*
 * Implements ILogger by forwarding each call to the static Trace class, so the output reaches
 * whatever trace listeners the process has configured. Info goes out as an information event and
 * every Error overload goes out as an error event.
 */
namespace Intuit.Dalvevik.Wte.ApplicationShellFramework.Capabilities.Implementation
{
    using System;
    using System.Diagnostics;
    using Intuit.Dalvevik.Wte.ApplicationShellFramework.Capabilities.Interface;

    /// <summary>
    /// Writes the log to System.Diagnostics.Trace.
    /// </summary>
    public class AppShellLogger : ILogger
    {
        public AppShellLogger()
        {
        }

        public void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public void Error(string message)
        {
            Trace.TraceError(message);
        }

        public void Error(string message, Exception exception)
        {
            // Concatenation calls the exception's ToString, so its type, message and stack trace
            // follow the colon.
            Trace.TraceError(message + ": " + exception);
        }

        public void Error(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
