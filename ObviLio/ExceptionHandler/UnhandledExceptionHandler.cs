/*
 * Routes exceptions that reach the UI dispatcher or the app domain unhandled into the error log
 * registered in the container. Dispatcher exceptions are then marked handled and the application
 * is shut down, while domain exceptions are only logged. Each Initialize call subscribes the
 * handlers again, so Initialize and Uninitialize calls must pair one to one.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

namespace ObviLio.ExceptionHandler
{
    /// <summary>
    /// Logs any exception nothing else caught and ends the program in order.
    /// </summary>
    public static class UnhandledExceptionHandler
    {
        private static Application application;

        public static void Initialize(Application app)
        {
            application = app;
            application.DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
        }

        public static void Uninitialize()
        {
            if (application != null)
            {
                application.DispatcherUnhandledException -= OnDispatcherUnhandledException;
                application = null;
            }

            // This removal sits outside the null check, so it runs even when no application was
            // kept.
            AppDomain.CurrentDomain.UnhandledException -= OnDomainUnhandledException;
        }

        public static void ShutdownAppGracefully()
        {
            Application.Current.Shutdown();
        }

        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogException(e.Exception);
            // Marking it handled stops WPF's default crash, so the program exits through Shutdown
            // instead.
            e.Handled = true;
            ShutdownAppGracefully();
        }

        private static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogException(e.ExceptionObject);
        }

        /// <summary>
        /// The handler is installed before the container is configured: until then nothing is
        /// logged.
        /// </summary>
        private static void LogException(object exception)
        {
            // The log is resolved on each call, so once it is registered, later exceptions reach
            // it without a new Initialize.
            IErrorReport errorReport = IoC.Resolve<IErrorReport>(typeof(IErrorReport).ToString());
            if (errorReport != null)
            {
                errorReport.LogData(Convert.ToString(exception), logType.logTYPE_ERROR);
            }
        }
    }
}
