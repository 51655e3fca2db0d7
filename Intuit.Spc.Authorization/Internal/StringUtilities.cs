/*
 * Extension that drops every Unicode whitespace character from a string, so "Windows 7 Pro"
 * becomes "Windows7Pro".
 */
using System;
using System.Linq;

namespace Intuit.Spc.Authorization.Internal
{
    internal static class StringUtilities
    {
        public static String RemoveWhitespace(this String input)
        {
            return new string(input.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }
    }
}
