/*
 * Extension methods that copy any sequence into the memory-tracking list, hash set or dictionary
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VRage.Scripting.MemorySafeTypes
{
	public static class MemorySafeLinqExtensions
	{
		public static MemorySafeList<T> ToMemorySafeList<T>(this IEnumerable<T> source)
		{
			return new MemorySafeList<T>(source);
		}

		public static MemorySafeHashSet<T> ToMemorySafeHashSet<T>(this IEnumerable<T> source)
		{
			return new MemorySafeHashSet<T>(source);
		}

		public static MemorySafeDictionary<TKey, TValue> ToMemorySafeDictionary<TSource, TKey, TValue>(
			this IEnumerable<TSource> source,
			Func<TSource, TKey> keySelector,
			Func<TSource, TValue> valueSelector)
		{
			// ToDictionary first builds an ordinary Dictionary, throwing on a duplicate key, and
			// that dictionary is then handed whole to the MemorySafeDictionary constructor.
			return new MemorySafeDictionary<TKey, TValue>(source.ToDictionary(keySelector, valueSelector));
		}
	}
}
