/*
 * Declares the shell's logging contract: one informational call and three error overloads taking a
 * message, an exception, or both.
 */
namespace Intuit.Dalvevik.Wte.ApplicationShellFramework.Capabilities.Interface
{
    using System;

    /// <summary>
    /// Log of the application shell.
    /// </summary>
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);

        void Error(string message, Exception exception);

        void Error(Exception exception);
    }
}
