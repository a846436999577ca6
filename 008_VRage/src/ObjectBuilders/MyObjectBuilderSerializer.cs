/*
 * Turns object builders into XML and back, optionally gzip-compressed, and keeps one XmlSerializer
 * per builder type. Each serializer is built with the registered builder types that may appear
 * below its root, found by walking public fields and properties. It also gets attribute overrides
 * gathered once from every loaded assembly that references the builder assembly. Registering a new
 * assembly clears both caches, because either may now be incomplete. The public read and write
 * methods log failures and report them as false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.Serialization.Xml;
using VRage.Utils;

namespace VRage.ObjectBuilders
{
    /// <summary>
    /// Reads and writes object builders as XML. Derived builders are written with xsi:type, for every builder type
    /// registered from an assembly.
    /// </summary>
    public static class MyObjectBuilderSerializer
    {
        public enum XmlCompression
        {
            None,
            Gzip
        }

        /// <summary>
        /// Guarded by its own lock, which also covers building m_overrides, because GetOverrides is
        /// only called from inside GetSerializer.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> m_serializers = new Dictionary<Type, XmlSerializer>();
        private static XmlAttributeOverrides m_overrides;

        public static void RegisterFromAssembly(Assembly assembly)
        {
            MyObjectBuilderType.RegisterFromAssembly(assembly);
            lock (m_serializers)
            {
                // Serializers built earlier know nothing of the new assembly's types, so they are
                // dropped and rebuilt on next use.
                m_serializers.Clear();
                m_overrides = null;
            }
        }

        public static bool SerializeXML(string path, bool compress, MyObjectBuilder_Base objectBuilder, Type serializeAsType = null)
        {
            try
            {
                // File.Create replaces any existing file; errors while opening it are logged below
                // and give false.
                using (var stream = File.Create(path))
                    return SerializeXML(stream, objectBuilder, compress ? XmlCompression.Gzip : XmlCompression.None, serializeAsType);
            }
            catch (Exception e)
            {
                MyLog.Default?.WriteLine("Error: " + path + " failed to serialize: " + e);
                return false;
            }
        }

        public static bool SerializeXML(Stream writeTo, MyObjectBuilder_Base objectBuilder, XmlCompression compress = XmlCompression.None, Type serializeAsType = null)
        {
            try
            {
                // serializeAsType picks which cached serializer writes the builder; by default
                // that is the builder's own runtime type.
                var serializer = GetSerializer(serializeAsType ?? objectBuilder.GetType());
                if (compress == XmlCompression.Gzip)
                {
                    // leaveOpen is true so the caller's stream stays usable; disposing the
                    // GZipStream here writes the gzip trailer before the method returns.
                    using (var gz = new GZipStream(writeTo, CompressionMode.Compress, true))
                        serializer.Serialize(gz, objectBuilder);
                }
                else
                    serializer.Serialize(writeTo, objectBuilder);
                return true;
            }
            catch (Exception e)
            {
                MyLog.Default?.WriteLine("Error: object builder failed to serialize: " + e);
                return false;
            }
        }

        public static bool DeserializeXML<T>(string path, out T objectBuilder) where T : MyObjectBuilder_Base
        {
            objectBuilder = null;
            // A missing file gives false and a null builder rather than an exception.
            if (!File.Exists(path))
                return false;
            using (var stream = File.OpenRead(path))
                return DeserializeXML(stream, out objectBuilder);
        }

        public static bool DeserializeXML<T>(Stream reader, out T objectBuilder) where T : MyObjectBuilder_Base
        {
            MyObjectBuilder_Base result;
            bool ok = DeserializeXML(reader, out result, typeof(T));
            // A builder of a class other than T becomes null here, so the call returns false even
            // when the XML was read.
            objectBuilder = result as T;
            return ok && objectBuilder != null;
        }

        public static bool DeserializeXML(Stream reader, out MyObjectBuilder_Base objectBuilder, Type builderType)
        {
            objectBuilder = null;
            try
            {
                // The buffer lets the first two bytes be checked and the position reset before the
                // XML reader starts.
                var buffered = new BufferedStream(reader);
                var stream = IsGzipped(buffered) ? (Stream)new GZipStream(buffered, CompressionMode.Decompress) : buffered;
                // With CheckCharacters off, the reader accepts characters that XML 1.0 does not
                // allow instead of failing.
                using (var xml = XmlReader.Create(stream, new XmlReaderSettings { CheckCharacters = false }))
                {
                    var serializer = GetSerializer(builderType);
                    // CanDeserialize checks that the root element matches the serializer's type; a
                    // different root gives false without any logged error.
                    if (!serializer.CanDeserialize(xml))
                        return false;
                    objectBuilder = (MyObjectBuilder_Base)serializer.Deserialize(xml);
                    return objectBuilder != null;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged here, while the write paths log the whole exception.
                MyLog.Default?.WriteLine("Error: object builder of type " + builderType.Name + " failed to deserialize: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies through a full XML round trip using the builder's runtime type, so only
        /// serialized members carry over; if either step fails, the result is null.
        /// </summary>
        public static T Clone<T>(T objectBuilder) where T : MyObjectBuilder_Base
        {
            using (var stream = new MemoryStream())
            {
                SerializeXML(stream, objectBuilder);
                stream.Position = 0;
                MyObjectBuilder_Base copy;
                DeserializeXML(stream, out copy, objectBuilder.GetType());
                return (T)copy;
            }
        }

        private static bool IsGzipped(BufferedStream stream)
        {
            // A stream that cannot seek is treated as plain XML, so gzip data read from such a
            // stream is not unpacked.
            if (!stream.CanSeek)
                return false;
            long start = stream.Position;
            int b1 = stream.ReadByte(), b2 = stream.ReadByte();
            stream.Position = start;
            // 0x1f 0x8b is the gzip header; an empty stream reads -1 twice and counts as plain.
            return b1 == 0x1f && b2 == 0x8b;
        }

        public static XmlSerializer GetSerializer(Type type)
        {
            lock (m_serializers)
            {
                XmlSerializer serializer;
                // Each type's serializer is built once under the lock and then reused by every
                // later call on any thread.
                if (!m_serializers.TryGetValue(type, out serializer))
                {
                    // The constructor with overrides also works for types marked [XmlSerializerAssembly] on Mono.
                    serializer = new XmlSerializer(type, GetOverrides(), GetDerivedTypes(type), null, null);
                    m_serializers[type] = serializer;
                }
                return serializer;
            }
        }

        /// <summary>
        /// Builder types that can stand where the given type is read, following its members, without two of one XML name.
        /// </summary>
        private static Type[] GetDerivedTypes(Type root)
        {
            // The walk is breadth-first from root. Each type adds its registered subclasses, then
            // queues its public field and property types, so builders held in members, e.g. a
            // List<MyObjectBuilder_ScriptNode> field, also bring in their subclasses.
            var builders = MyObjectBuilderType.GetRegisteredTypes();
            var visited = new HashSet<Type>();
            var result = new List<Type>();
            // Seeded with root's name so that no subclass with the same simple name is listed;
            // when several subclasses share a name, the first one reached wins.
            var names = new HashSet<string> { root.Name };
            var queue = new Queue<Type>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var type = queue.Dequeue();
                // visited stops cycles, such as a builder whose field holds its own type.
                if (type == null || type.IsPrimitive || type == typeof(string) || !visited.Add(type))
                    continue;
                if (type.IsArray)
                {
                    queue.Enqueue(type.GetElementType());
                    continue;
                }
                // Generic arguments are queued before the System check, so List<T> itself is not
                // walked but its T is.
                if (type.IsGenericType)
                    foreach (var argument in type.GetGenericArguments())
                        queue.Enqueue(argument);
                // System types are never searched for subclasses or members.
                if (type.Namespace != null && type.Namespace.StartsWith("System"))
                    continue;
                foreach (var derived in builders)
                    if (derived != type && type.IsAssignableFrom(derived) && names.Add(derived.Name))
                    {
                        result.Add(derived);
                        queue.Enqueue(derived);
                    }
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    queue.Enqueue(field.FieldType);
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    queue.Enqueue(property.PropertyType);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Members that name an abstract serializer (MyAbstractXmlSerializer) as their element type are read and
        /// written as their declared element type instead, with xsi:type for derived builders.
        /// </summary>
        private static XmlAttributeOverrides GetOverrides()
        {
            if (m_overrides != null)
                return m_overrides;
            m_overrides = new XmlAttributeOverrides();
            // && binds before ||, so this keeps every non-dynamic assembly that references the
            // builder assembly, plus the builder assembly itself.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(MyObjectBuilder_Base).Assembly.GetName().Name) || a == typeof(MyObjectBuilder_Base).Assembly);
            foreach (var type in assemblies.SelectMany(GetLoadableTypes))
            {
                foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (!(member is FieldInfo || member is PropertyInfo))
                        continue;
                    // XmlAttributes(member) reads the XML attributes already declared on the
                    // member, so only the abstract-serializer entries are changed below.
                    var attributes = new XmlAttributes(member);
                    bool changed = false;
                    for (int i = 0; i < attributes.XmlElements.Count; i++)
                        if (IsAbstractSerializer(attributes.XmlElements[i].Type))
                        {
                            // The new attribute keeps the element name but has no Type, so the
                            // serializer falls back to the type the member declares.
                            attributes.XmlElements[i] = new XmlElementAttribute(attributes.XmlElements[i].ElementName);
                            changed = true;
                        }
                    for (int i = 0; i < attributes.XmlArrayItems.Count; i++)
                        if (IsAbstractSerializer(attributes.XmlArrayItems[i].Type))
                        {
                            attributes.XmlArrayItems[i] = new XmlArrayItemAttribute(attributes.XmlArrayItems[i].ElementName);
                            changed = true;
                        }
                    // Only changed members get an override, so all other members keep their
                    // declared attributes.
                    if (changed)
                        m_overrides.Add(type, member.Name, attributes);
                }
            }
            return m_overrides;
        }

        private static bool IsAbstractSerializer(Type type)
        {
            // Walks up the base classes, so a class derived from a closed
            // MyAbstractXmlSerializer<T> also counts.
            for (; type != null; type = type.BaseType)
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(MyAbstractXmlSerializer<>))
                    return true;
            return false;
        }

        internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that did load are still returned, with
                // the null entries removed.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
