/*
 * Wraps a System.Type to name object builder types and finds those types by name. A shared name
 * table is filled per assembly on registration, keyed by class name with any "MyObjectBuilder_"
 * prefix removed. TryParse and GetRegisteredTypes register the assembly of MyObjectBuilder_Base
 * first, so lookups work without any setup call. All access to the table and to the set of
 * registered assemblies goes through a lock on the table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using VRage.ObjectBuilders;

namespace VRage.ObjectBuilder
{
    /// <summary>
    /// The type of an object builder, named by its class name; Parse also takes the name without the "MyObjectBuilder_" prefix.
    /// </summary>
    public struct MyObjectBuilderType : IEquatable<MyObjectBuilderType>
    {
        public const string LEGACY_TYPE_PREFIX = "MyObjectBuilder_";
        /// <summary>
        /// Wraps a null type, so IsNull is true and ToString returns null.
        /// </summary>
        public static readonly MyObjectBuilderType Invalid = new MyObjectBuilderType(null);

        /// <summary>
        /// Keys lack the prefix, e.g. MyObjectBuilder_CommentScriptNode is stored as
        /// CommentScriptNode; names without the prefix are stored unchanged.
        /// </summary>
        private static readonly Dictionary<string, Type> m_typesByName = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> m_registered = new HashSet<Assembly>();
        private readonly Type m_type;

        public MyObjectBuilderType(Type type)
        {
            m_type = type;
        }

        public bool IsNull
        {
            get { return m_type == null; }
        }

        public static implicit operator MyObjectBuilderType(Type type)
        {
            return new MyObjectBuilderType(type);
        }

        public static implicit operator Type(MyObjectBuilderType type)
        {
            return type.m_type;
        }

        public static bool operator ==(MyObjectBuilderType a, MyObjectBuilderType b)
        {
            return a.m_type == b.m_type;
        }

        public static bool operator !=(MyObjectBuilderType a, MyObjectBuilderType b)
        {
            return a.m_type != b.m_type;
        }

        public bool Equals(MyObjectBuilderType other)
        {
            return m_type == other.m_type;
        }

        public override bool Equals(object obj)
        {
            return obj is MyObjectBuilderType && Equals((MyObjectBuilderType)obj);
        }

        public override int GetHashCode()
        {
            // Invalid hashes to 0, which matches equality, since equality compares only the
            // wrapped type.
            return m_type == null ? 0 : m_type.GetHashCode();
        }

        public override string ToString()
        {
            // Returns the full class name with the prefix included, which Parse accepts back.
            return m_type == null ? null : m_type.Name;
        }

        public static MyObjectBuilderType Parse(string value)
        {
            MyObjectBuilderType result;
            // Throws ArgumentException for null or unknown names, in the cases where TryParse
            // returns false.
            if (!TryParse(value, out result))
                throw new ArgumentException("Unknown object builder type: " + value);
            return result;
        }

        public static bool TryParse(string value, out MyObjectBuilderType result)
        {
            result = Invalid;
            if (value == null)
                return false;
            // Both "MyObjectBuilder_CommentScriptNode" and "CommentScriptNode" reduce to the same
            // key here.
            if (value.StartsWith(LEGACY_TYPE_PREFIX))
                value = value.Substring(LEGACY_TYPE_PREFIX.Length);
            lock (m_typesByName)
            {
                // Calling the register method while holding the lock works because Monitor locks
                // are re-entrant; after the first time, the HashSet makes the call return at once.
                RegisterFromAssembly(typeof(MyObjectBuilder_Base).Assembly);
                Type type;
                if (!m_typesByName.TryGetValue(value, out type))
                    return false;
                result = type;
                return true;
            }
        }

        public static void RegisterFromAssembly(Assembly assembly)
        {
            lock (m_typesByName)
            {
                // Add returns false for an assembly already seen, so each assembly is scanned only
                // once.
                if (!m_registered.Add(assembly))
                    return;
                foreach (var type in MyObjectBuilderSerializer.GetLoadableTypes(assembly))
                    if (typeof(MyObjectBuilder_Base).IsAssignableFrom(type) && !type.IsAbstract)
                        m_typesByName[type.Name.StartsWith(LEGACY_TYPE_PREFIX) ? type.Name.Substring(LEGACY_TYPE_PREFIX.Length) : type.Name] = type;
            }
        }

        internal static List<Type> GetRegisteredTypes()
        {
            lock (m_typesByName)
            {
                RegisterFromAssembly(typeof(MyObjectBuilder_Base).Assembly);
                // Returns a copy, so callers can iterate it after the lock is released.
                return new List<Type>(m_typesByName.Values);
            }
        }
    }

    /// <summary>
    /// A list that object builders serialize, to XML and to protobuf.
    /// </summary>
    public class MySerializableList<T> : List<T>
    {
        public MySerializableList()
        {
        }

        public MySerializableList(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}
