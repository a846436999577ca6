/*
 * A List<T> that charges its estimated size to IlInjector.AddMemoryUsage: 24 for the list, plus
 * element size per slot or item. Each adding method runs the base operation first and charges
 * afterwards. The methods that return a new list wrap the base result in a MemorySafeList, so the
 * copy is charged through its collection constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeList<T> : List<T>
	{
		private static readonly int m_elementSize = TypeSizeCache.GetTypeSize(typeof(T));

		public MemorySafeList()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeList(int capacity)
			: base(capacity)
		{
			// The product is taken in long, so an 8-byte element with a capacity of 300,000,000
			// gives 2,400,000,024 instead of wrapping past int.MaxValue.
			IlInjector.AddMemoryUsage(24L + (long)m_elementSize * capacity);
		}

		public MemorySafeList(IEnumerable<T> collection)
			: base(collection)
		{
			IlInjector.AddMemoryUsage(24L + (long)m_elementSize * Count);
		}


		public new void Add(T item)
		{
			base.Add(item);
			IlInjector.AddMemoryUsage(m_elementSize);
		}

		public new void Insert(int index, T item)
		{
			base.Insert(index, item);
			IlInjector.AddMemoryUsage(m_elementSize);
		}

		public new void AddRange(IEnumerable<T> collection)
		{
			// Routed through this class's InsertRange so the range is charged once, from the
			// change in Count.
			InsertRange(Count, collection);
		}

		public new void InsertRange(int index, IEnumerable<T> collection)
		{
			int oldCount = Count;
			base.InsertRange(index, collection);
			// The charge comes from the change in Count, so the sequence is enumerated only by the
			// base call; inserting 5 items of 4 bytes charges 20.
			IlInjector.AddMemoryUsage((long)m_elementSize * (Count - oldCount));
		}

		public new MemorySafeList<T> FindAll(Predicate<T> match)
		{
			return new MemorySafeList<T>(base.FindAll(match));
		}

		public new MemorySafeList<T> GetRange(int index, int count)
		{
			return new MemorySafeList<T>(base.GetRange(index, count));
		}
		public new MemorySafeList<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
		{
			// The new list is charged with TOutput's size, not T's.
			return new MemorySafeList<TOutput>(base.ConvertAll(converter));
		}
	}
}
