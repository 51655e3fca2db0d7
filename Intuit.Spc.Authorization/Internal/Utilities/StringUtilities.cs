/*
 * Adds a string extension that drops every char.IsWhiteSpace character, so "a b\tc" becomes "abc";
 * null input throws.
 */
using System.Linq;

namespace Intuit.Spc.Authorization.Internal.Utilities
{
    internal static class StringUtilities
    {
        public static string RemoveWhitespace(this string input)
        {
            // https://codereview.stackexchange.com/a/21425

            return new string(input.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
