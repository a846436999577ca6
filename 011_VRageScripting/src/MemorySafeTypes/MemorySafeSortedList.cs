using System;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
	public class MemorySafeSortedList: System.Collections.SortedList
	{
		/// <summary>
		/// One entry is two references plus an int, e.g. 2 * 8 + 4 = 20 bytes on 64-bit.
		/// </summary>
		private static readonly int m_entrySize = 2 * IntPtr.Size + sizeof(int); // MemorySafeSortedList Entry struct size

		public MemorySafeSortedList()
			: base()
		{
			IlInjector.AddMemoryUsage(24); // overhead
		}

		public MemorySafeSortedList(int initialCapacity)
			: base(initialCapacity)
		{
			IlInjector.AddMemoryUsage(24 + m_entrySize * initialCapacity); // overhead + entries array
		}

		public MemorySafeSortedList(System.Collections.IComparer comparer)
			: base(comparer)
		{
			IlInjector.AddMemoryUsage(24); // overhead
		}

		public MemorySafeSortedList(System.Collections.IComparer comparer, int capacity)
			: base(comparer, capacity)
		{
			IlInjector.AddMemoryUsage(24 + m_entrySize * capacity); // overhead + entries array
		}

		public MemorySafeSortedList(System.Collections.IDictionary d)
			: base(d)
		{
			// Uses the source dictionary's count, which matches Count as SortedList rejects
			// duplicate keys.
			IlInjector.AddMemoryUsage(24 + m_entrySize * d.Count); // overhead + entries array
		}

		public MemorySafeSortedList(System.Collections.IDictionary d, System.Collections.IComparer comparer)
			: base(d, comparer)
		{
			IlInjector.AddMemoryUsage(24 + m_entrySize * d.Count); // overhead + entries array
		}

		public new void Add(object key, object value)
		{
			// Add the new entry memory usage
			base.Add(key, value);
			// Runs only after base.Add succeeds, so a duplicate key that throws adds nothing.
			IlInjector.AddMemoryUsage(m_entrySize);
		}

		public new object this[object key]
		{
			get
			{
				return base[key];
			}
			set
			{
				bool isNewKey = !base.ContainsKey(key);
				base[key] = value;
				// Only an assignment that adds a new key is charged.
				if (isNewKey)
					IlInjector.AddMemoryUsage(m_entrySize);
			}
		}
	}
}
