/*
 * Lowercases only the first character, using invariant rules, e.g. "UserName" becomes "userName";
 * null, empty and one-character input, even "A", come back unchanged.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    public static class StringExtensions
    {
        public static string ToCamelCase(this string input)
        {
            return string.IsNullOrEmpty(input) || input.Length == 1
                ? input
                : $"{char.ToLowerInvariant(input[0])}{input.Substring(1)}";
        }
    }
}
