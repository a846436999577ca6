/*
 * A Stack<T> that charges 24 plus element size per slot or item when built, and one element size
 * after each Push, to IlInjector.AddMemoryUsage.
 */
using System.Collections;
using System.Collections.Generic;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeStack<T> : Stack<T>
	{
		private static readonly int m_elementSize = TypeSizeCache.GetTypeSize(typeof(T));

		public MemorySafeStack()
			: base()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeStack(int capacity)
			: base(capacity)
		{
			IlInjector.AddMemoryUsage(24 + m_elementSize * capacity);
		}

		public MemorySafeStack(IEnumerable<T> collection)
			: base(collection)
		{
			// Charged on Count after the base copy; a 5-item source of 4-byte elements charges 24
			// + 20 = 44.
			IlInjector.AddMemoryUsage(24 + m_elementSize * Count);
		}

		public new void Push(T value)
		{
			base.Push(value);
			IlInjector.AddMemoryUsage(m_elementSize);
		}
	}
}
