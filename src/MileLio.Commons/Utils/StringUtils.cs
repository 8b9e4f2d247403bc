/*
 * String and sequence helpers, several of them extension methods, that wrap framework calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace MileLio.Commons.Utils
{
    public static class StringUtils
    {
        public static string FormatString(string format, params object[] args)
        {
            return string.Format(format, args);
        }
        public static bool IsNullOrWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }
        /// <summary>
        /// Null becomes empty. Otherwise leading and trailing whitespace is removed, so " a " gives
        /// "a".
        /// </summary>
        public static string TrimOrEmpty(this string s)
        {
            return s == null ? string.Empty : s.Trim();
        }
        public static string Flatten<T>(IEnumerable<T> items, string separator)
        {
            // string.Join writes null items as empty text between the separators.
            return string.Join(separator, items);
        }
        /// <summary>
        /// Treats a null sequence as empty. Any may start enumerating the sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
