/*
 * Gives any sequence a zero-based IndexOf that returns the position of the first element equal to
 * a value, or -1 when none match; the short form passes a null comparer, which the long form
 * replaces with the type's default equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.Utilities.Extensions
{
    public static class EnumerableExtensions
    {
        public static int IndexOf<T>(
         this IEnumerable<T> obj, T value)
        {
            return obj.IndexOf(value, null);
        }
        public static int IndexOf<T>(this IEnumerable<T> obj,
                                     T value, IEqualityComparer<T> comparer)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;
            // Pairing each element with its index keeps a match at index 0 distinct from "not
            // found", since only a missing pair yields null.
            var found = obj.Select((a, i) => new { a, i })
                           .FirstOrDefault(x => comparer.Equals(x.a, value));
            return found != null ? found.i :   -1;
        }
    }
}
