/*
 * A Queue<T> that charges 24 plus element size per slot or item when built, and one element size
 * after each Enqueue, to IlInjector.AddMemoryUsage.
 */
using System.Collections;
using System.Collections.Generic;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeQueue<T> : Queue<T>
	{
		private static readonly int m_elementSize = TypeSizeCache.GetTypeSize(typeof(T));

		public MemorySafeQueue()
			: base()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeQueue(int capacity)
			: base(capacity)
		{
			// Capacity 10 with an 8-byte element charges 24 + 80 = 104.
			IlInjector.AddMemoryUsage(24 + m_elementSize * capacity);
		}

		public MemorySafeQueue(IEnumerable<T> collection)
			: base(collection)
		{
			IlInjector.AddMemoryUsage(24 + m_elementSize * Count);
		}

		public new void Enqueue(T value)
		{
			base.Enqueue(value);
			IlInjector.AddMemoryUsage(m_elementSize);
		}
	}
}
