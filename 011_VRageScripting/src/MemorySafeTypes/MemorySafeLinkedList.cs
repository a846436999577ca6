/*
 * A LinkedList<T> that charges its nodes to IlInjector.AddMemoryUsage: 24 for the list itself, and
 * per node the element size plus two pointers. The copying and serialization constructors charge
 * for the nodes present once the base has built them. The four Add methods charge one node each
 * before calling the base.
 */
using System;
using System.Collections.Generic;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeLinkedList<T> : LinkedList<T>
	{
		/// <summary>
		/// m_elementSize is static, so it is set before this instance initializer runs even though
		/// declared below; with a 4-byte element on 64-bit a node costs 4 + 16 = 20.
		/// </summary>
		private readonly int m_nodeSize = m_elementSize + 2 * IntPtr.Size;

		protected MemorySafeLinkedList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			IlInjector.AddMemoryUsage(24 + m_nodeSize * Count);
		}

		private static readonly int m_elementSize = TypeSizeCache.GetTypeSize(typeof(T));

		public MemorySafeLinkedList()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeLinkedList(IEnumerable<T> collection)
			: base(collection)
		{
			IlInjector.AddMemoryUsage(24 + m_nodeSize * Count);
		}

		/// <summary>
		/// These hide rather than override the base methods, so only calls made through a
		/// MemorySafeLinkedList reference are charged.
		/// </summary>
		public new LinkedListNode<T> AddFirst(T value)
		{
			IlInjector.AddMemoryUsage(m_nodeSize);
			return base.AddFirst(value);
		}

		public new LinkedListNode<T> AddLast(T value)
		{
			IlInjector.AddMemoryUsage(m_nodeSize);
			return base.AddLast(value);
		}

		public new LinkedListNode<T> AddBefore(LinkedListNode<T> node, T value)
		{
			IlInjector.AddMemoryUsage(m_nodeSize);
			return base.AddBefore(node, value);
		}

		public new LinkedListNode<T> AddAfter(LinkedListNode<T> node, T value)
		{
			IlInjector.AddMemoryUsage(m_nodeSize);
			return base.AddAfter(node, value);
		}
	}
}
