/*
 * Base for serialized definition builders: each carries an id and an enabled flag, numbered for
 * protobuf and shaped for XML. MyDefinitionId is the runtime key that pairs a builder type with a
 * hashed subtype. It converts both ways with the serializable id through the subtype name.
 * Equality and hashing use the type and the hash, not the subtype string.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace VRage.Game
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    public abstract class MyObjectBuilder_DefinitionBase : MyObjectBuilder_Base
    {
        /// <summary>
        /// A path that a mod may replace, written as the element's text.
        /// </summary>
        public struct ModdablePath
        {
            /// <summary>
            /// XmlText makes the path the element's own text rather than a child element.
            /// </summary>
            [XmlText]
            public string Path;
        }

        [ProtoMember(1)]
        public SerializableDefinitionId Id;

        /// <summary>
        /// XmlSerializer omits the value when it equals the DefaultValue, and the initializer makes
        /// an absent element read back as true.
        /// </summary>
        [ProtoMember(2), DefaultValue(true)]
        public bool Enabled = true;
    }

    public struct MyDefinitionId : System.IEquatable<MyDefinitionId>
    {
        public readonly MyObjectBuilderType TypeId;
        public readonly MyStringHash SubtypeId;

        public MyDefinitionId(MyObjectBuilderType type, MyStringHash subtypeId)
        {
            TypeId = type;
            SubtypeId = subtypeId;
        }

        public MyDefinitionId(MyObjectBuilderType type, string subtypeName = null)
            : this(type, MyStringHash.GetOrCompute(subtypeName))
        {
        }

        public string SubtypeName
        {
            get { return SubtypeId.String; }
        }

        /// <summary>
        /// The subtype name is hashed again on conversion.
        /// </summary>
        public static implicit operator MyDefinitionId(SerializableDefinitionId id)
        {
            return new MyDefinitionId(id.TypeId, id.SubtypeName);
        }

        public static implicit operator SerializableDefinitionId(MyDefinitionId id)
        {
            return new SerializableDefinitionId(id.TypeId, id.SubtypeName);
        }

        public static bool operator ==(MyDefinitionId a, MyDefinitionId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MyDefinitionId a, MyDefinitionId b)
        {
            return !a.Equals(b);
        }

        public bool Equals(MyDefinitionId other)
        {
            // Compares the subtype hashes, not the subtype names.
            return TypeId == other.TypeId && SubtypeId == other.SubtypeId;
        }

        public override bool Equals(object obj)
        {
            return obj is MyDefinitionId && Equals((MyDefinitionId)obj);
        }

        public override int GetHashCode()
        {
            // Built from the same two parts that Equals compares, so equal ids always hash alike.
            return (TypeId.GetHashCode() * 397) ^ SubtypeId.GetHashCode();
        }

        public override string ToString()
        {
            // A null type prints as "(null)", giving for example "(null)/Large" for the subtype
            // Large.
            return string.Format("{0}/{1}", TypeId.IsNull ? "(null)" : TypeId.ToString(), SubtypeName ?? "(null)");
        }
    }
}
