/*
 * Two LINQ-style helpers: a lazy take-while that can also yield the first failing element, and an
 * emptiness test.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CustomersCanvas.Core.ExtensionMethods
{
    public static class IEnumerableExtensions
    {
        public static IEnumerable<T> SliceWhile<T>(this IEnumerable<T> collection, Func<T, bool> include, bool includeThreshold = false)
        {
            foreach (var i in collection)
            {
                if (include(i))
                {
                    yield return i;
                }
                else
                {
                    // Example: [1, 2, 5, 3] with x < 3 yields 1, 2. With includeThreshold it
                    // yields 1, 2, 5. The trailing 3 is never reached.
                    if (includeThreshold)
                        yield return i;

                    break;
                }
            }
        }

        public static bool Empty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
