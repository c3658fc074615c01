/*
 * Wraps common string checks and number formatting with an explicit ordinal comparison or the
 * invariant culture, so results do not change with the user's culture settings.
 */
using System;
using System.Globalization;

namespace IxriNo.Utilities.Extensions
{
    /// <summary>
    /// Culture-independent string comparisons and conversions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Calls the static String.Equals, so a null value is accepted: two nulls are equal, and
        /// null never equals a string.
        /// </summary>
        public static bool EqualsOrdinalIgnoreCase(this string value, string other)
        {
            return String.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Called as an instance method on value, so a null value throws NullReferenceException.
        /// </summary>
        public static bool StartsWithOrdinal(this string value, string prefix)
        {
            return value.StartsWith(prefix, StringComparison.Ordinal);
        }

        public static bool StartsWithOrdinalIgnoreCase(this string value, string prefix)
        {
            return value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EndsWithOrdinal(this string value, string suffix)
        {
            return value.EndsWith(suffix, StringComparison.Ordinal);
        }

        public static string ToInvariantString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Invariant formatting writes 1.5 as "1.5" even where the current culture writes "1,5".
        /// </summary>
        public static string ToInvariantString(this float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToInvariantString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
