/*
 * Two LINQ-style helpers: one drops later elements whose key was already seen and keeps the first
 * per key in source order, and the other pairs each element with its zero-based position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralnoTia.Extensions
{
    public static class ListExtension
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Iterator code runs only when the result is enumerated, so each enumeration starts
            // with a fresh set of seen keys.
            var seenKeys = new HashSet<TKey>();

            foreach (var element in source)
                if (seenKeys.Add(keySelector(element)))
                    yield return element;

        }

        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> self) => self.Select((item, index) => (item, index));
    }
}
