/*
 * Wraps a set or a dictionary without copying it. Enumeration therefore sees the live collection,
 * and changes made by its owner show through. Only enumeration is exposed.
 */
using System.Collections;
using System.Collections.Generic;

namespace VRage.Collections
{
    /// <summary>
    /// Read-only view of a hash set.
    /// </summary>
    public class HashSetReader<T> : IEnumerable<T>
    {
        private readonly HashSet<T> m_hashset;

        public HashSetReader(HashSet<T> set)
        {
            m_hashset = set;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_hashset.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Read-only view of a dictionary.
    /// </summary>
    public struct DictionaryReader<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// A default DictionaryReader holds no dictionary. It gets one through the constructor or
        /// the implicit conversion.
        /// </summary>
        private readonly Dictionary<TKey, TValue> m_dictionary;

        public DictionaryReader(Dictionary<TKey, TValue> dictionary)
        {
            m_dictionary = dictionary;
        }

        /// <summary>
        /// Lets a Dictionary be passed or returned wherever a reader is expected.
        /// </summary>
        public static implicit operator DictionaryReader<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            return new DictionaryReader<TKey, TValue>(dictionary);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return m_dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
