/*
 * A SortedSet<T> that charges 24 for itself and element size plus a fixed 16-byte node overhead
 * per stored item to IlInjector.AddMemoryUsage. Constructors charge for Count after the base has
 * filled the set, so duplicates in the source are not charged. Add and UnionWith charge only for
 * items that were actually added.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeSortedSet<T> : SortedSet<T>
	{
		private static readonly int m_elementSize = TypeSizeCache.GetTypeSize(typeof(T));
		private const int NODE_OVERHEAD = 16;

		public MemorySafeSortedSet()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeSortedSet(IEnumerable<T> collection)
			: base(collection)
		{
			IlInjector.AddMemoryUsage(24 + (m_elementSize + NODE_OVERHEAD) * Count);
		}

		public MemorySafeSortedSet(IComparer<T> comparer)
			: base(comparer)
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeSortedSet(IEnumerable<T> collection, IComparer<T> comparer)
			: base(collection, comparer)
		{
			IlInjector.AddMemoryUsage(24 + (m_elementSize + NODE_OVERHEAD) * Count);
		}

		public MemorySafeSortedSet(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			IlInjector.AddMemoryUsage(24 + (m_elementSize + NODE_OVERHEAD) * Count);
		}

		public new bool Add(T item)
		{
			bool added = base.Add(item);
			// A duplicate makes base.Add return false and is not charged.
			if(added)
			{
				IlInjector.AddMemoryUsage(m_elementSize + NODE_OVERHEAD);
			}
			return added;
		}

		public new void UnionWith(IEnumerable<T> other)
		{
			int oldCount = Count;
			base.UnionWith(other);
			// Count before and after gives the number added: {1, 2} united with {2, 3, 4} grows
			// from 2 to 4, charging 2 nodes.
			int addedCount = Count - oldCount;
			if(addedCount > 0)
			{
				IlInjector.AddMemoryUsage((m_elementSize + NODE_OVERHEAD) * addedCount);
			}
		}
	}
}
