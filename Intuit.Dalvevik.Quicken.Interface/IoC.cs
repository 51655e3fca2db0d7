using System.Collections.Generic;

namespace Intuit.Dalvevik.Quicken.Interface
{
    /// <summary>
    /// Keyed service locator shared by the parts. The host registers each service once at start;
    /// a key that was never registered resolves to null.
    /// </summary>
    public static class IoC
    {
        public const string IAuth = "Intuit.Dalvevik.Quicken.Interface.Auth.IAuth";

        public const string IAuthenticationServices = "Intuit.Dalvevik.Services.Authentication.IAuthenticationServices";

        private static readonly Dictionary<string, object> services = new Dictionary<string, object>();

        public static void Register<T>(string key, T instance)
        {
            lock (services)
            {
                services[key] = instance;
            }
        }

        public static T Resolve<T>(string key)
        {
            lock (services)
            {
                object instance;
                return services.TryGetValue(key, out instance) && instance is T ? (T)instance : default(T);
            }
        }
    }
}
