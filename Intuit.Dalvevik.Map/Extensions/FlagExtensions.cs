using System;

namespace Intuit.Dalvevik.Map.Extensions
{
    public static class FlagExtensions
    {
        /// <summary>
        /// True when every bit of flag is set in value.
        /// </summary>
        public static bool Has<T>(this T value, T flag) where T : struct, IConvertible
        {
            long flagBits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & flagBits) == flagBits;
        }
    }
}
