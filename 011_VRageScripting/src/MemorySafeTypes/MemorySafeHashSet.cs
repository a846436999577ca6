/*
 * Wraps HashSet<T> so construction and successful additions report an estimated cost to
 * IlInjector.AddMemoryUsage, pricing each stored element as its TypeSizeCache size plus
 * SLOT_OVERHEAD. Constructors charge a flat 24 plus that price times the resulting Count, so
 * duplicates in a source collection are not charged.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VRage.Library.Compiler;

namespace VRage.Scripting.MemorySafeTypes
{
    public class MemorySafeHashSet<T> : HashSet<T>
    {
        private const int SLOT_OVERHEAD = 8;

        private static readonly int m_elementSize = TypeSizeCache.GetTypeSize(typeof(T));

        public MemorySafeHashSet() : base()
        {
            IlInjector.AddMemoryUsage(24); // Base object overhead
        }

        public MemorySafeHashSet(IEnumerable<T> collection) : base(collection)
        {
            IlInjector.AddMemoryUsage(24 + ((m_elementSize + SLOT_OVERHEAD) * Count));
        }

        public MemorySafeHashSet(IEqualityComparer<T> comparer) : base(comparer)
        {
            IlInjector.AddMemoryUsage(24);
        }

        public MemorySafeHashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer) : base(collection, comparer)
        {
            IlInjector.AddMemoryUsage(24 + ((m_elementSize + SLOT_OVERHEAD) * Count));
        }

        public MemorySafeHashSet(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            IlInjector.AddMemoryUsage(24 + ((m_elementSize + SLOT_OVERHEAD) * Count));
        }

        public new bool Add(T item)
        {
            // Add charges only when the base call reports a new element.
            bool added = base.Add(item);
            if (added)
            {
                IlInjector.AddMemoryUsage(m_elementSize + SLOT_OVERHEAD);
            }
            return added;
        }

        public new void UnionWith(IEnumerable<T> other)
        {
            int oldCount = Count;
            base.UnionWith(other);
            // Only elements actually added are charged: a set {1, 2} unioned with {2, 3, 4} grows
            // from 2 to 4 and is charged for two slots.
            IlInjector.AddMemoryUsage((m_elementSize + SLOT_OVERHEAD) * (Count - oldCount));
        }
    }
}
