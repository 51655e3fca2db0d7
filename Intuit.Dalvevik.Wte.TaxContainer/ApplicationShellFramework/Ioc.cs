namespace Intuit.Dalvevik.Wte.ApplicationShellFramework.Core
{
    /// <summary>
    /// Service lookup of the application shell. Nothing registers a service here, so every lookup finds none.
    /// </summary>
    public static class Ioc
    {
        /// <summary>
        /// Returns the registered service of type T, or null when none is registered.
        /// </summary>
        public static T TryResolve<T>() where T : class
        {
            return null;
        }
    }
}
