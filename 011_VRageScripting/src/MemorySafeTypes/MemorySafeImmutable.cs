/*
 * Static factories build ImmutableArray and ImmutableHashSet values through
 * System.Collections.Immutable and then report an estimated byte cost to
 * IlInjector.AddMemoryUsage. Each tracked factory forwards its arguments unchanged, then passes an
 * element count to a private helper that prices it with TypeSizeCache and a fixed overhead. The
 * charge comes only after construction returns, so a throwing call costs nothing. Builder
 * factories and BinarySearch wrappers only forward and charge nothing, while the ToTracked
 * extension methods reuse an existing immutable instance without charging and otherwise go through
 * the tracked CreateRange.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
    /// <summary>
    /// Exposes the same factory, builder and BinarySearch signatures as
    /// System.Collections.Immutable.ImmutableArray.
    /// </summary>
    public static class MemorySafeImmutableArray
    {
        private const int IMMUTABLE_ARRAY_OVERHEAD = 24;

        /// <summary>
        /// Cost is twice IMMUTABLE_ARRAY_OVERHEAD plus element size times count; with element size
        /// 4 and three items that is 48 + 12 = 60, and even an empty array is charged 48.
        /// </summary>
        private static void TrackImmutableArray<T>(int count)
        {
            int typeSize = TypeSizeCache.GetTypeSize(typeof(T));
            IlInjector.AddMemoryUsage(IMMUTABLE_ARRAY_OVERHEAD * 2 + (typeSize * count));
        }

        public static ImmutableArray<T> Create<T>()
        {
            var result = ImmutableArray.Create<T>();
            TrackImmutableArray<T>(0);
            return result;
        }

        public static ImmutableArray<T> Create<T>(T item)
        {
            // The fixed-arity overloads pass a literal count rather than reading it from the
            // result.
            var result = ImmutableArray.Create<T>(item);
            TrackImmutableArray<T>(1);
            return result;
        }

        public static ImmutableArray<T> Create<T>(T item1, T item2)
        {
            var result = ImmutableArray.Create<T>(item1, item2);
            TrackImmutableArray<T>(2);
            return result;
        }

        public static ImmutableArray<T> Create<T>(T item1, T item2, T item3)
        {
            var result = ImmutableArray.Create<T>(item1, item2, item3);
            TrackImmutableArray<T>(3);
            return result;
        }

        public static ImmutableArray<T> Create<T>(T item1, T item2, T item3, T item4)
        {
            var result = ImmutableArray.Create<T>(item1, item2, item3, item4);
            TrackImmutableArray<T>(4);
            return result;
        }

        public static ImmutableArray<T> CreateRange<T>(IEnumerable<T> items)
        {
            var result = ImmutableArray.CreateRange<T>(items);
            // CreateRange enumerates the source, so the count is only known from the built array's
            // Length.
            TrackImmutableArray<T>(result.Length);
            return result;
        }

        public static ImmutableArray<T> Create<T>(params T[] items)
        {
            var result = ImmutableArray.Create<T>(items);
            TrackImmutableArray<T>(result.Length);
            return result;
        }

        public static ImmutableArray<T> Create<T>(T[] items, int start, int length)
        {
            var result = ImmutableArray.Create<T>(items, start, length);
            // Charges the requested length, which equals the result's length whenever the base
            // call returned instead of throwing.
            TrackImmutableArray<T>(length);
            return result;
        }

        public static ImmutableArray<T> Create<T>(ImmutableArray<T> items, int start, int length)
        {
            var result = ImmutableArray.Create<T>(items, start, length);
            TrackImmutableArray<T>(result.Length);
            return result;
        }

        public static ImmutableArray<TResult> CreateRange<TSource, TResult>(ImmutableArray<TSource> items, Func<TSource, TResult> selector)
        {
            // Only the projected TResult elements are priced; the source array is not charged
            // again.
            var result = ImmutableArray.CreateRange<TSource, TResult>(items, selector);
            TrackImmutableArray<TResult>(result.Length);
            return result;
        }

        public static ImmutableArray<TResult> CreateRange<TSource, TResult>(ImmutableArray<TSource> items, int start, int length, Func<TSource, TResult> selector)
        {
            var result = ImmutableArray.CreateRange<TSource, TResult>(items, start, length, selector);
            TrackImmutableArray<TResult>(result.Length);
            return result;
        }

        public static ImmutableArray<TResult> CreateRange<TSource, TArg, TResult>(ImmutableArray<TSource> items, Func<TSource, TArg, TResult> selector, TArg arg)
        {
            var result = ImmutableArray.CreateRange<TSource, TArg, TResult>(items, selector, arg);
            TrackImmutableArray<TResult>(result.Length);
            return result;
        }

        public static ImmutableArray<TResult> CreateRange<TSource, TArg, TResult>(ImmutableArray<TSource> items, int start, int length, Func<TSource, TArg, TResult> selector, TArg arg)
        {
            var result = ImmutableArray.CreateRange<TSource, TArg, TResult>(items, start, length, selector, arg);
            TrackImmutableArray<TResult>(result.Length);
            return result;
        }

        /// <summary>
        /// Neither array builder factory charges anything, whatever the initial capacity.
        /// </summary>
        public static ImmutableArray<T>.Builder CreateBuilder<T>()
        {
            return ImmutableArray.CreateBuilder<T>();
        }

        public static ImmutableArray<T>.Builder CreateBuilder<T>(int initialCapacity)
        {
            return ImmutableArray.CreateBuilder<T>(initialCapacity);
        }

        // Extension methods
        public static ImmutableArray<TSource> ToTrackedImmutableArray<TSource>(this IEnumerable<TSource> items)
        {
            // A boxed ImmutableArray passed as IEnumerable is returned as it is and not charged
            // again; any other sequence is copied through the tracked CreateRange.
            if (items is ImmutableArray<TSource> array)
                return array;
            return CreateRange<TSource>(items);
        }

        /// <summary>
        /// Each BinarySearch overload forwards to ImmutableArray.BinarySearch with the same
        /// arguments and returns its result unchanged: the index when found, otherwise the bitwise
        /// complement of the insertion point.
        /// </summary>
        public static int BinarySearch<T>(this ImmutableArray<T> array, T value)
        {
            return ImmutableArray.BinarySearch<T>(array, value);
        }

        public static int BinarySearch<T>(this ImmutableArray<T> array, T value, IComparer<T> comparer)
        {
            return ImmutableArray.BinarySearch<T>(array, value, comparer);
        }

        public static int BinarySearch<T>(this ImmutableArray<T> array, int index, int length, T value)
        {
            return ImmutableArray.BinarySearch<T>(array, index, length, value);
        }

        public static int BinarySearch<T>(this ImmutableArray<T> array, int index, int length, T value, IComparer<T> comparer)
        {
            return ImmutableArray.BinarySearch<T>(array, index, length, value, comparer);
        }
    }

    public static class MemorySafeImmutableHashSet
    {
        private const int IMMUTABLE_HASHSET_OVERHEAD = 80; // Additional overhead for hash buckets and structure

        /// <summary>
        /// Cost is IMMUTABLE_HASHSET_OVERHEAD plus 24 plus element size times count; with element
        /// size 8 and five items that is 80 + 24 + 40 = 144, and an empty set costs 104.
        /// </summary>
        private static void TrackImmutableHashSet<T>(int count)
        {
            int typeSize = TypeSizeCache.GetTypeSize(typeof(T));
            IlInjector.AddMemoryUsage(IMMUTABLE_HASHSET_OVERHEAD + 24 + (typeSize * count));
        }

        public static ImmutableHashSet<T> Create<T>()
        {
            var result = ImmutableHashSet.Create<T>();
            TrackImmutableHashSet<T>(0);
            return result;
        }

        public static ImmutableHashSet<T> Create<T>(IEqualityComparer<T> equalityComparer)
        {
            var result = ImmutableHashSet.Create<T>(equalityComparer);
            TrackImmutableHashSet<T>(0);
            return result;
        }

        public static ImmutableHashSet<T> Create<T>(T item)
        {
            var result = ImmutableHashSet.Create<T>(item);
            TrackImmutableHashSet<T>(1);
            return result;
        }

        public static ImmutableHashSet<T> Create<T>(IEqualityComparer<T> equalityComparer, T item)
        {
            var result = ImmutableHashSet.Create<T>(equalityComparer, item);
            TrackImmutableHashSet<T>(1);
            return result;
        }

        public static ImmutableHashSet<T> CreateRange<T>(IEnumerable<T> items)
        {
            var result = ImmutableHashSet.CreateRange<T>(items);
            // Counting from the built set means duplicates in the input are not charged: three
            // items of which two are equal are charged as two.
            TrackImmutableHashSet<T>(result.Count);
            return result;
        }

        public static ImmutableHashSet<T> CreateRange<T>(IEqualityComparer<T> equalityComparer, IEnumerable<T> items)
        {
            var result = ImmutableHashSet.CreateRange<T>(equalityComparer, items);
            TrackImmutableHashSet<T>(result.Count);
            return result;
        }

        /// <summary>
        /// Unlike the fixed-count array factories, this reads the set's Count, so repeated
        /// arguments collapse before pricing.
        /// </summary>
        public static ImmutableHashSet<T> Create<T>(params T[] items)
        {
            var result = ImmutableHashSet.Create<T>(items);
            TrackImmutableHashSet<T>(result.Count);
            return result;
        }

        public static ImmutableHashSet<T> Create<T>(IEqualityComparer<T> equalityComparer, params T[] items)
        {
            var result = ImmutableHashSet.Create<T>(equalityComparer, items);
            TrackImmutableHashSet<T>(result.Count);
            return result;
        }

        /// <summary>
        /// Set builders are returned without any charge.
        /// </summary>
        public static ImmutableHashSet<T>.Builder CreateBuilder<T>()
        {
            return ImmutableHashSet.CreateBuilder<T>();
        }

        public static ImmutableHashSet<T>.Builder CreateBuilder<T>(IEqualityComparer<T> equalityComparer)
        {
            return ImmutableHashSet.CreateBuilder<T>(equalityComparer);
        }

        // Extension methods
        public static ImmutableHashSet<TSource> ToTrackedImmutableHashSet<TSource>(this IEnumerable<TSource> source)
        {
            // An existing ImmutableHashSet is returned uncharged; other sequences go through the
            // tracked CreateRange.
            if (source is ImmutableHashSet<TSource> hashSet)
                return hashSet;
            return CreateRange<TSource>(source);
        }

        public static ImmutableHashSet<TSource> ToTrackedImmutableHashSet<TSource>(this IEnumerable<TSource> source, IEqualityComparer<TSource> equalityComparer)
        {
            // An existing set is re-keyed with WithComparer and returned without any charge from
            // this method.
            if (source is ImmutableHashSet<TSource> hashSet)
                return hashSet.WithComparer(equalityComparer);
            return CreateRange<TSource>(equalityComparer, source);
        }
    }
}
