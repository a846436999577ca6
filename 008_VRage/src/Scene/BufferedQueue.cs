/*
 * Keeps two hash sets: Enqueue collects items into the write set, Swap turns them into the read
 * set for enumeration, and ClearRead empties the consumed set. Both sets are created together on
 * the first Enqueue, with the given comparer, or the default one when it is null.
 */
using System.Collections.Generic;
using VRage.Collections;
using VRage.Utils;

namespace VRage.Scene
{
    // Like hash-buffered writes but with readonly read data (no copies)
    struct BufferedQueue<T> : IEnumerable<T>
    {
        private readonly IEqualityComparer<T> m_comparer;

        public BufferedQueue(IEqualityComparer<T> comparer = null)
        {
            m_comparer = comparer;
            m_read = m_write = null;
        }

        public bool Empty => m_write == null || m_write.Count == 0;

        HashSet<T> m_read, m_write;

        public HashSetReader<T> Read => m_read;

        public HashSetReader<T> Write => m_write;

        public void Enqueue(T item)
        {
            if (m_read == null)
            {
                m_read = new HashSet<T>(m_comparer);
                m_write = new HashSet<T>(m_comparer);
            }
            // An item still in the read set is not queued again while it is being consumed.
            if (!m_read.Contains(item))
                m_write.Add(item);
        }

        /// <summary>
        /// Call ClearRead before Swap; otherwise the old read items become the write set and come
        /// back as pending after the next Swap.
        /// </summary>
        public void Swap() => MyUtils.Swap(ref m_read, ref m_write);

        public HashSet<T>.Enumerator GetEnumerator() => Read.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public void ClearRead() => m_read?.Clear();
    }
}
