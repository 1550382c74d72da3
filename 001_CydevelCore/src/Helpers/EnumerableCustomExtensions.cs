/*
 * Sequence helpers: SkipSafe and TakeSafe treat a negative count as zero instead of throwing,
 * Chunk splits a sequence into consecutive slices, a ToArray overload fills an array of an exact
 * known length, and Do runs an action on every item at once. SkipSafe and TakeSafe are iterators,
 * so none of their code, not even the null check, runs until the caller starts enumerating.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydevel.Core.Helpers
{
    public static class EnumerableCustomExtensions
    {
        /// <summary>
        /// Uses one enumerator: the first loop moves past up to count items and stops early if the
        /// source runs out, so skipping 5 from a 3-item source yields nothing rather than failing.
        /// </summary>
        public static IEnumerable<T> SkipSafe<T>(
            this IEnumerable<T> @this,
            int count)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            if (count < 0)
            {
                count = 0;
            }

            using (var iter = @this.GetEnumerator())
            {
                var i = 0;
                while (i < count && iter.MoveNext())
                {
                    i++;
                }

                while (iter.MoveNext())
                {
                    yield return iter.Current;
                }
            }
        }
        
        public static IEnumerable<T> TakeSafe<T>(
            this IEnumerable<T> @this,
            int count)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            if (count < 0)
            {
                count = 0;
            }
            
            // A zero count ends here, before GetEnumerator is called, so the source is never
            // touched.
            if (count == 0) yield break;

            using (var iter = @this.GetEnumerator())
            {
                // The count test comes first in the condition, so once the last wanted item is
                // yielded MoveNext is not called again and no extra element is pulled from the
                // source.
                for (var i = 0; i < count && iter.MoveNext(); i++)
                {
                    yield return iter.Current;
                }
            }
        }

        /// <summary>
        /// Each slice is a deferred Skip(pos).Take(chunksize) over the source, so the source is
        /// enumerated again for every Any check and every slice read; with 5 items and chunksize 2
        /// the slices cover positions 0-1, 2-3 and 4.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunksize)
        {
            var pos = 0;
            while (source.Skip(pos).Any())
            {
                yield return source.Skip(pos).Take(chunksize);
                pos += chunksize;
            }
        }

        /// <summary>
        /// count must equal the number of items exactly: a shorter source throws
        /// ArgumentOutOfRangeException after the loop, and a longer one fails at the array write
        /// past the end.
        /// </summary>
        public static TSource[] ToArray<TSource>(this IEnumerable<TSource> source, int count)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            var array = new TSource[count];
            var itemsAdded = 0;

            foreach (var item in source)
            {
                array[itemsAdded++] = item;
            }

            if (itemsAdded != count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return array;
        }

        /// <summary>
        /// Enumerates the source once right away and returns the same sequence object, so the
        /// caller's later enumeration walks the source again; a null action returns the source
        /// without enumerating it.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> @this, Action<T> action)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            if (action == null)
            {
                return @this;
            }

            foreach (var item in @this)
            {
                action(item);
            }
            
            return @this;
        }
    }
}
