/*
 * A SortedList<TKey, TValue> that charges 24 for itself plus key size, value size and
 * ENTRY_OVERHEAD per entry to IlInjector.AddMemoryUsage. Capacity constructors charge for the
 * requested slots, and dictionary constructors for the source's Count. Add charges only after
 * base.Add returns, so an Add that throws on a duplicate key is not charged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeSortedList<TKey, TValue> : SortedList<TKey, TValue>
	{
		private static readonly int m_keySize = TypeSizeCache.GetTypeSize(typeof(TKey));
		private static readonly int m_valueSize = TypeSizeCache.GetTypeSize(typeof(TValue));
		/// <summary>
		/// Constructors charge key and value size plus this per slot, as do Add and the indexer.
		/// </summary>
		private const int ENTRY_OVERHEAD = 4; // index

		public MemorySafeSortedList()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeSortedList(int capacity)
			: base(capacity)
		{
			// Capacity 10 with 4-byte keys and 8-byte values charges 24 + (4 + 8 + 4) * 10 = 184.
			IlInjector.AddMemoryUsage(24 + (m_keySize + m_valueSize + ENTRY_OVERHEAD) * capacity);
		}

		public MemorySafeSortedList(IComparer<TKey> comparer)
			: base(comparer)
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeSortedList(IDictionary<TKey, TValue> dictionary)
			: base(dictionary)
		{
			IlInjector.AddMemoryUsage(24 + (m_keySize + m_valueSize + ENTRY_OVERHEAD) * dictionary.Count);
		}

		public MemorySafeSortedList(IDictionary<TKey, TValue> dictionary, IComparer<TKey> comparer)
			: base(dictionary, comparer)
		{
			IlInjector.AddMemoryUsage(24 + (m_keySize + m_valueSize + ENTRY_OVERHEAD) * dictionary.Count);
		}

		public MemorySafeSortedList(int capacity, IComparer<TKey> comparer)
			: base(capacity, comparer)
		{
			IlInjector.AddMemoryUsage(24 + (m_keySize + m_valueSize + ENTRY_OVERHEAD) * capacity);
		}

		public new void Add(TKey key, TValue value)
		{
			base.Add(key, value);
			IlInjector.AddMemoryUsage(m_keySize + m_valueSize + ENTRY_OVERHEAD);
		}

		public new TValue this[TKey key]
		{
			get
			{
				return base[key];
			}
			set
			{
				// Only a set that adds a new key charges a full entry.
				bool isNewKey = !base.ContainsKey(key);
				// isNewKey has to be read before the set, because afterwards the key is always
				// present.
				base[key] = value;
				if (isNewKey)
					IlInjector.AddMemoryUsage(m_keySize + m_valueSize + ENTRY_OVERHEAD);
			}
		}
	}
}
