/*
 * Builds and transforms immutable lists while charging an estimated size to
 * IlInjector.AddMemoryUsage. Create, CreateRange, ToTrackedImmutableList and the Tracked methods
 * run the list operation first. They then pass the resulting list's Count to TrackImmutableList,
 * so every call is charged for the whole result rather than for the change. ToTrackedImmutableList
 * charges nothing when the source already is an ImmutableList and is returned as is.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace VRage.Scripting.MemorySafeTypes
{
	public static class MemorySafeImmutableList
	{
		private const int IMMUTABLE_LIST_OVERHEAD = 64;

		/// <summary>
		/// Charges 24 plus the fixed 64 plus element size times count; with a 4-byte element and 3
		/// items that is 24 + 64 + 12 = 100.
		/// </summary>
		private static void TrackImmutableList<T>(int count)
		{
			int elementSize = TypeSizeCache.GetTypeSize(typeof(T));
			VRage.Library.Compiler.IlInjector.AddMemoryUsage(24 + IMMUTABLE_LIST_OVERHEAD + elementSize * count);
		}

		public static ImmutableList<T> Create<T>()
		{
			var result = ImmutableList<T>.Empty;
			// An empty list is charged the fixed 24 + 64 = 88.
			TrackImmutableList<T>(0);
			return result;
		}

		public static ImmutableList<T> Create<T>(T item)
		{
			var result = ImmutableList<T>.Empty.Add(item);
			TrackImmutableList<T>(1);
			return result;
		}

		public static ImmutableList<T> CreateRange<T>(IEnumerable<T> items)
		{
			var result = ImmutableList<T>.Empty.AddRange(items);
			// The count is read from the result, so items is enumerated only once, by AddRange.
			TrackImmutableList<T>(result.Count);
			return result;
		}

		public static ImmutableList<T> Create<T>(params T[] items)
		{
			var result = ImmutableList<T>.Empty.AddRange(items);
			TrackImmutableList<T>(result.Count);
			return result;
		}

		public static ImmutableList<T>.Builder CreateBuilder<T>()
		{
			return ImmutableList<T>.Empty.ToBuilder();
		}

		public static ImmutableList<TSource> ToTrackedImmutableList<TSource>(this IEnumerable<TSource> source)
		{
			if(source is ImmutableList<TSource> immutableList)
			{
				return immutableList;
			}

			var result = ImmutableList<TSource>.Empty.AddRange(source);
			TrackImmutableList<TSource>(result.Count);
			return result;
		}

		public static IImmutableList<T> TrackedReplace<T>(this IImmutableList<T> list, T oldValue, T newValue)
		{
			var result = list.Replace(oldValue, newValue, EqualityComparer<T>.Default);
			// Charged for the full replaced list, so a 3-item list of 4-byte elements is charged
			// 100 again.
			TrackImmutableList<T>(result.Count);
			return result;
		}

		public static IImmutableList<T> TrackedRemove<T>(this IImmutableList<T> list, T value)
		{
			var result = list.Remove(value, EqualityComparer<T>.Default);
			// Charged on the result's Count whether or not value was present; removing one item
			// from a 3-item list of 4-byte elements charges 24 + 64 + 8 = 96.
			TrackImmutableList<T>(result.Count);
			return result;
		}

		public static IImmutableList<T> TrackedRemoveRange<T>(this IImmutableList<T> list, IEnumerable<T> items)
		{
			var result = list.RemoveRange(items, EqualityComparer<T>.Default);
			TrackImmutableList<T>(result.Count);
			return result;
		}
	}
}
