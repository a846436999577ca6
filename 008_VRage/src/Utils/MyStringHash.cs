/*
 * Two string-interning schemes that share one pattern: a static, lock-guarded table maps each
 * string to a small value type and back, so equality and hashing compare ints only. MyStringHash
 * uses a 32-bit FNV-1a hash and moves to the next free value on a clash. MyStringId numbers
 * strings in the order they are first used. In both, null and the empty string map to 0, and
 * entries are never removed.
 */
using System;
using System.Collections.Generic;

namespace VRage.Utils
{
    /// <summary>
    /// A string kept as its hash; each hash maps back to the string it was computed from.
    /// </summary>
    public struct MyStringHash : IEquatable<MyStringHash>
    {
        public static readonly MyStringHash NullOrEmpty = new MyStringHash(0);

        /// <summary>
        /// Starts with 0 for "", so the default struct value resolves to the empty string.
        /// </summary>
        private static readonly Dictionary<int, string> m_strings = new Dictionary<int, string> { { 0, "" } };
        private static readonly Dictionary<string, MyStringHash> m_hashes = new Dictionary<string, MyStringHash>();

        /// <summary>
        /// Because a clash moves a string to the next free value, a string's value can depend on
        /// which strings were added before it.
        /// </summary>
        public readonly int m_hash;

        private MyStringHash(int hash)
        {
            m_hash = hash;
        }

        public string String
        {
            get
            {
                lock (m_strings)
                    return m_strings[m_hash];
            }
        }

        public static MyStringHash GetOrCompute(string str)
        {
            // Empty strings are never added to m_hashes, so Get("") throws and TryGet("") returns
            // false.
            if (string.IsNullOrEmpty(str))
                return NullOrEmpty;
            lock (m_strings)
            {
                MyStringHash result;
                if (!m_hashes.TryGetValue(str, out result))
                {
                    int hash = ComputeHash(str);
                    // On a clash the value goes up by one until it is free; e.g. if another string
                    // holds 100, the new one gets 101. Unchecked int arithmetic wraps past
                    // int.MaxValue.
                    while (m_strings.ContainsKey(hash))
                        hash++;
                    result = new MyStringHash(hash);
                    m_strings[hash] = str;
                    m_hashes[str] = result;
                }
                return result;
            }
        }

        public static MyStringHash Get(string str)
        {
            // Throws KeyNotFoundException for a string never passed to GetOrCompute; TryGet is the
            // form that does not throw.
            lock (m_strings)
                return m_hashes[str];
        }

        public static bool TryGet(string str, out MyStringHash id)
        {
            lock (m_strings)
                return m_hashes.TryGetValue(str, out id);
        }

        private static int ComputeHash(string str)
        {
            // FNV-1a; zero stands for the empty string.
            uint hash = 2166136261;
            foreach (char c in str)
                hash = (hash ^ c) * 16777619;
            // Unchecked uint arithmetic wraps; 0 becomes 1 so that no non-empty string takes the
            // empty string's value, and the cast gives negative ints for hashes above
            // int.MaxValue.
            return hash == 0 ? 1 : (int)hash;
        }

        public static bool operator ==(MyStringHash a, MyStringHash b)
        {
            return a.m_hash == b.m_hash;
        }

        public static bool operator !=(MyStringHash a, MyStringHash b)
        {
            return a.m_hash != b.m_hash;
        }

        public bool Equals(MyStringHash other)
        {
            return m_hash == other.m_hash;
        }

        public override bool Equals(object obj)
        {
            return obj is MyStringHash && Equals((MyStringHash)obj);
        }

        public override int GetHashCode()
        {
            return m_hash;
        }

        public override string ToString()
        {
            return String;
        }
    }

    /// <summary>
    /// A string kept as a small id, in the order the strings are first seen.
    /// </summary>
    public struct MyStringId : IEquatable<MyStringId>
    {
        public static readonly MyStringId NullOrEmpty = new MyStringId(0);

        /// <summary>
        /// Index 0 holds "", so the first new string gets id 1, the next one 2, and so on.
        /// </summary>
        private static readonly List<string> m_strings = new List<string> { "" };
        private static readonly Dictionary<string, MyStringId> m_ids = new Dictionary<string, MyStringId>();

        public readonly int Id;

        private MyStringId(int id)
        {
            Id = id;
        }

        public string String
        {
            get
            {
                lock (m_strings)
                    return m_strings[Id];
            }
        }

        public static MyStringId GetOrCompute(string str)
        {
            if (string.IsNullOrEmpty(str))
                return NullOrEmpty;
            lock (m_strings)
            {
                MyStringId result;
                if (!m_ids.TryGetValue(str, out result))
                {
                    // The id is the list position the string is about to take, so Id always
                    // indexes m_strings.
                    result = new MyStringId(m_strings.Count);
                    m_strings.Add(str);
                    m_ids[str] = result;
                }
                return result;
            }
        }

        public static bool operator ==(MyStringId a, MyStringId b)
        {
            return a.Id == b.Id;
        }

        public static bool operator !=(MyStringId a, MyStringId b)
        {
            return a.Id != b.Id;
        }

        public bool Equals(MyStringId other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is MyStringId && Equals((MyStringId)obj);
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public override string ToString()
        {
            return String;
        }
    }
}
