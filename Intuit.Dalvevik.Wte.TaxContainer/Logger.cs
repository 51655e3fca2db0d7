/*
 * Supplies one process-wide ILogger, created lazily under a lock on the first call. The IoC
 * container is asked first, and an AppShellLogger is used when it returns nothing.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using Intuit.Dalvevik.Wte.ApplicationShellFramework.Capabilities.Implementation;
    using Intuit.Dalvevik.Wte.ApplicationShellFramework.Capabilities.Interface;
    using Intuit.Dalvevik.Wte.ApplicationShellFramework.Core;

    public static class Logger
    {
        private static string mySyncObject = "SyncObject";

        private static ILogger myLogger;

        public static ILogger Instance()
        {
            lock (mySyncObject)
            {
                if (myLogger == null)
                {
                    // Resolved only once, so a logger registered in the container later is never
                    // picked up.
                    myLogger = Ioc.TryResolve<ILogger>();
                    if (myLogger == null)
                    {
                        myLogger = new AppShellLogger();
                    }
                }
                
                return myLogger;
            }
        }
    }
}
