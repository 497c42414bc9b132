/*
 * Lazily filters a sequence down to the first element for each distinct key, keeping source order,
 * with an optional key comparer.
 */
using System;
using System.Collections.Generic;

namespace LanvoRo.Lib
{
    public static class MoreEnumerable
    {
        public static IEnumerable<TSource> CusDistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            return source.CusDistinctBy(keySelector, null);
        }

        public static IEnumerable<TSource> CusDistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            IEqualityComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));
            // Arguments are checked in the outer method, so null errors surface at the call rather
            // than at first enumeration. Keys a, b, a yield only the first two elements.
            return _(); IEnumerable<TSource> _()
            {
                var knownKeys = new HashSet<TKey>(comparer);
                foreach (var element in source)
                {
                    if (knownKeys.Add(keySelector(element)))
                        yield return element;
                }
            }
        }
    }
}
