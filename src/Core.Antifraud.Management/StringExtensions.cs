/*
 * Lowercases invariantly and trims space, CR, LF, tab and NUL from both ends, so " Red\n" becomes
 * "red".
 */
using System;

namespace Core.Antifraud.Management
{
    internal static class StringExtensions
    {
        private static readonly char[] TrimChars = {' ', '\n', '\r', '\t', '\0'};

        public static string LowerAndTrimUnwanted(this string str) => str.ToLowerInvariant().Trim(TrimChars);
    }
}
