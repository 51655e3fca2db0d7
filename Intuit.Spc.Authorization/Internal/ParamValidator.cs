/*
 * Argument guards that throw ArgumentNullException for null and ArgumentOutOfRangeException for
 * empty, blank, whitespace-containing or too-small values, naming the offending parameter. The
 * string checks call CheckIsNotNull first, so null yields the null exception rather than the range
 * one.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Intuit.Spc.Authorization.Internal
{
    internal static class ParamValidator
    {
        public static void CheckIsNotNullOrEmptyString(string variable, string variableName)
        {
            CheckIsNotNull(variable, variableName);

            if (variable.Length == 0)
            {
                throw new ArgumentOutOfRangeException(variableName);
            }
        }

        public static void CheckIsNotNullOrWhitespaceOnlyString(string variable, string variableName)
        {
            CheckIsNotNull(variable, variableName);

            // Trim strips all Unicode whitespace, so a string of only spaces and tabs fails while
            // " a " passes.
            if (variable.Trim().Length == 0)
            {
                throw new ArgumentOutOfRangeException(variableName);
            }
        }

        /// <summary>
        /// Rejects whitespace anywhere, so "a b" and a trailing newline fail. An empty string
        /// passes, because the loop has nothing to check.
        /// </summary>
        public static void CheckIsNotNullOrContainWhitespace(string variable, string variableName)
        {
            CheckIsNotNull(variable, variableName);

            foreach (char c in variable)
            {
                if (Char.IsWhiteSpace(c))
                {
                    throw new ArgumentOutOfRangeException(variableName);
                }
            }
        }

        public static void CheckIsNotNull(object variable, string variableName)
        {
            if (variable == null)
            {
                throw new ArgumentNullException(variableName);
            }
        }

        /// <summary>
        /// Picked over the object overload for int? arguments; a null nullable int throws the same
        /// exception.
        /// </summary>
        public static void CheckIsNotNull(int? variable, string variableName)
        {
            if (variable == null)
            {
                throw new ArgumentNullException(variableName);
            }
        }

        /// <summary>
        /// The comparison is strict, so actual equal to comparisonValue throws: (0, 0) fails and
        /// (1, 0) passes.
        /// </summary>
        public static void CheckIsGreaterThan(long actual, long comparisonValue, string variableName)
        {
            if (actual <= comparisonValue)
            {
                throw new ArgumentOutOfRangeException(variableName);
            }
        }

        /// <summary>
        /// Expects a boxed enum value. Undefined numbers, such as a cast integer with no matching
        /// member, fail, and so do combinations of flag values that are not declared as members.
        /// </summary>
        public static void CheckIsValidEnum(object variable, string variableName)
        {
            if (!Enum.IsDefined(variable.GetType(), variable))
            {
                throw new InvalidEnumArgumentException(variableName, (int)variable, variable.GetType());
            }
        }
    }
}
