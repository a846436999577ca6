/*
 * A SortedDictionary that charges 24 for itself and, per entry, key size plus value size plus a
 * fixed 16-byte node overhead to IlInjector.AddMemoryUsage. The copying constructors charge for
 * every entry after the base has copied them. Add and the indexer setter charge one entry each
 * time a key is added.
 */
using System.Collections.Generic;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
	{
		private static readonly int m_keySize = TypeSizeCache.GetTypeSize(typeof(TKey));
		private static readonly int m_valueSize = TypeSizeCache.GetTypeSize(typeof(TValue));
		private const int NODE_OVERHEAD = 16;

		public MemorySafeSortedDictionary()
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeSortedDictionary(IDictionary<TKey, TValue> dictionary)
			: base(dictionary)
		{
			// With 4-byte keys and 8-byte values, 3 copied entries charge 24 + (4 + 8 + 16) * 3 =
			// 108.
			IlInjector.AddMemoryUsage(24 + (m_keySize + m_valueSize + NODE_OVERHEAD) * Count);
		}

		public MemorySafeSortedDictionary(IComparer<TKey> comparer)
			: base(comparer)
		{
			IlInjector.AddMemoryUsage(24);
		}

		public MemorySafeSortedDictionary(IDictionary<TKey, TValue> dictionary, IComparer<TKey> comparer)
			: base(dictionary, comparer)
		{
			IlInjector.AddMemoryUsage(24 + (m_keySize + m_valueSize + NODE_OVERHEAD) * Count);
		}

		public new TValue this[TKey key]
		{
			get
			{
				return base[key];
			}
			set
			{
				// Overwriting an existing key adds no node, so only a new key is charged.
				if(!base.ContainsKey(key))
				{
					IlInjector.AddMemoryUsage(m_keySize + m_valueSize + NODE_OVERHEAD);
				}
				base[key] = value;
			}
		}

		public new void Add(TKey key, TValue value)
		{
			IlInjector.AddMemoryUsage(m_keySize + m_valueSize + NODE_OVERHEAD);
			base.Add(key, value);
		}
	}
}
