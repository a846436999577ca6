/*
 * Wraps the non-generic Hashtable so construction and new keys report an estimated cost to
 * IlInjector.AddMemoryUsage, using a fixed per-bucket price. Each constructor charges a flat 24
 * plus the bucket price times either the requested capacity or the number of entries in the source
 * dictionary or deserialized table. Add and the indexer setter hide the base members and charge
 * one bucket only when a key is added.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
    public sealed class MemorySafeHashtable : Hashtable
    {
        /// <summary>
        /// Two pointer-sized words plus four bytes: 20 on a 64-bit process and 12 on a 32-bit one,
        /// so capacity 10 on 64-bit costs 24 + 200 = 224.
        /// </summary>
        private static readonly int m_bucketSize = 2 * IntPtr.Size + 4;

        public MemorySafeHashtable(IDictionary d) : base(d)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * d.Count));
        }

        public MemorySafeHashtable(IDictionary d, IEqualityComparer equalityComparer) : base(d, equalityComparer)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * d.Count));
        }

        public MemorySafeHashtable(IDictionary d, float loadFactor) : base(d, loadFactor)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * d.Count));
        }

        public MemorySafeHashtable(IDictionary d, float loadFactor, IEqualityComparer equalityComparer) : base(d, loadFactor, equalityComparer)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * d.Count));
        }

        public MemorySafeHashtable(IEqualityComparer equalityComparer) : base(equalityComparer)
        {
            IlInjector.AddMemoryUsage(24);
        }

        public MemorySafeHashtable(int capacity, IEqualityComparer equalityComparer) : base(capacity, equalityComparer)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * capacity));
        }

        public MemorySafeHashtable(int capacity, float loadFactor) : base(capacity, loadFactor)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * capacity));
        }

        public MemorySafeHashtable(int capacity, float loadFactor, IEqualityComparer equalityComparer) : base(capacity, loadFactor, equalityComparer)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * capacity));
        }

        public MemorySafeHashtable(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * Count));
        }

        /// <summary>
        /// Implicitly runs the base parameterless constructor before charging the flat 24.
        /// </summary>
        public MemorySafeHashtable()
        {
            IlInjector.AddMemoryUsage(24);
        }

        public MemorySafeHashtable(int capacity) : base(capacity)
        {
            IlInjector.AddMemoryUsage(24 + (m_bucketSize * capacity));
        }

        public new void Add(object key, object value)
        {
            // A duplicate key makes base.Add throw, so nothing is charged for it.
            base.Add(key, value);
            IlInjector.AddMemoryUsage(m_bucketSize);
        }

        public new object this[object key]
        {
            get
            {
                return base[key];
            }
            set
            {
                // Must be read before the assignment, since afterwards the key is always present.
                bool isNewKey = !base.ContainsKey(key);
                base[key] = value;
                // Only an assignment that adds a new key is charged; replacing the value of an
                // existing key is not.
                if (isNewKey)
                    IlInjector.AddMemoryUsage(m_bucketSize);
            }
        }
    }
}
