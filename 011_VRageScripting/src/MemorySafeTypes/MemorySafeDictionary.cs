/*
 * Wraps Dictionary<TKey, TValue> so construction and new entries report an estimated cost to
 * IlInjector.AddMemoryUsage. Each entry is priced as key size plus value size plus ENTRY_OVERHEAD,
 * with the sizes taken from TypeSizeCache. Constructors add a flat 24 plus that price times the
 * capacity or copied count. Add and the indexer setter hide the base members, so only calls made
 * through this type reach their charges.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
    public class MemorySafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        private const int ENTRY_OVERHEAD = 8;

        /// <summary>
        /// Static fields of a generic class exist once per TKey/TValue combination, so each
        /// combination queries TypeSizeCache once.
        /// </summary>
        private static readonly int m_keySize = TypeSizeCache.GetTypeSize(typeof(TKey));
        private static readonly int m_valueSize = TypeSizeCache.GetTypeSize(typeof(TValue));

        public MemorySafeDictionary() : base()
        {
            IlInjector.AddMemoryUsage(24);
        }

        public MemorySafeDictionary(int capacity) : base(capacity)
        {
            // Dictionary overhead roughly matches array list but with entry storage
            IlInjector.AddMemoryUsage(24 + ((m_keySize + m_valueSize + ENTRY_OVERHEAD) * capacity));
        }

        public MemorySafeDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
            IlInjector.AddMemoryUsage(24 + ((m_keySize + m_valueSize + ENTRY_OVERHEAD) * dictionary.Count));
        }

        public MemorySafeDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
            IlInjector.AddMemoryUsage(24);
        }

        public MemorySafeDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
        {
            IlInjector.AddMemoryUsage(24 + ((m_keySize + m_valueSize + ENTRY_OVERHEAD) * capacity));
        }

        public MemorySafeDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer)
        {
            IlInjector.AddMemoryUsage(24 + ((m_keySize + m_valueSize + ENTRY_OVERHEAD) * dictionary.Count));
        }

        public MemorySafeDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            IlInjector.AddMemoryUsage(24 + ((m_keySize + m_valueSize + ENTRY_OVERHEAD) * Count));
        }

        /// <summary>
        /// Charged after base.Add, so a duplicate key throws before anything is counted.
        /// </summary>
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
                // Comparing Count before and after tells a new key from an overwrite: with key
                // size 4 and value size 8, adding a key charges 4 + 8 + 8 = 20 and replacing a
                // value charges nothing.
                int oldCount = Count;
                base[key] = value;
                if (Count != oldCount) // Only count new entries
                {
                    IlInjector.AddMemoryUsage(m_keySize + m_valueSize + ENTRY_OVERHEAD);
                }
            }
        }
    }
}
