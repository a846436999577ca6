/*
 * Base of every object builder, holding a subtype both as a hash and as a name. Alongside it are
 * the attribute that marks builder classes and a type/subtype pair written as XML attributes.
 * SubtypeId and SubtypeName update each other through their setters, so XML, which sees only
 * SubtypeName, still restores the hash on load. SerializableDefinitionId stores the type through
 * MyObjectBuilderType and parses its name on load.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace VRage.ObjectBuilders
{
    public abstract class MyObjectBuilder_Base
    {
        private MyStringHash m_subtypeId;
        private string m_subtypeName;

        [XmlIgnore]
        public MyStringHash SubtypeId
        {
            get { return m_subtypeId; }
            // Setting NullOrEmpty leaves the name as the empty string, not null, because that hash
            // maps back to "".
            set { m_subtypeId = value; m_subtypeName = value.String; }
        }

        /// <summary>
        /// With DefaultValue null, a null name is left out of the XML.
        /// </summary>
        [DefaultValue(null)]
        public string SubtypeName
        {
            get { return m_subtypeName; }
            // null and "" both give MyStringHash.NullOrEmpty; a new name is added to the shared
            // hash table.
            set { m_subtypeName = value; m_subtypeId = MyStringHash.GetOrCompute(value); }
        }

        [XmlIgnore]
        public MyObjectBuilderType TypeId
        {
            // Comes from the runtime class, so it needs no storage and is never serialized.
            get { return GetType(); }
        }

        public virtual MyObjectBuilder_Base Clone()
        {
            return MyObjectBuilderSerializer.Clone(this);
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MyObjectBuilderDefinitionAttribute : Attribute
    {
        public readonly Type ObsoleteBy;
        public readonly string LegacyName;

        public MyObjectBuilderDefinitionAttribute(Type obsoleteBy = null, string legacyName = null)
        {
            ObsoleteBy = obsoleteBy;
            LegacyName = legacyName;
        }

        /// <summary>
        /// ObsoleteBy stays null with this constructor.
        /// </summary>
        public MyObjectBuilderDefinitionAttribute(string legacyName)
        {
            LegacyName = legacyName;
        }
    }

    public struct SerializableDefinitionId
    {
        [XmlIgnore]
        public MyObjectBuilderType TypeId;

        [XmlIgnore]
        public string SubtypeName;

        [XmlAttribute("Type")]
        public string TypeIdString
        {
            get { return TypeId.IsNull ? null : TypeId.ToString(); }
            // Parse throws ArgumentException for an unknown name, so a bad Type attribute fails
            // the whole read; the getter writes the full class name, which Parse accepts back.
            set { TypeId = value == null ? MyObjectBuilderType.Invalid : MyObjectBuilderType.Parse(value); }
        }

        [XmlAttribute("Subtype")]
        public string SubtypeId
        {
            get { return SubtypeName; }
            set { SubtypeName = value; }
        }

        public SerializableDefinitionId(MyObjectBuilderType typeId, string subtypeName)
        {
            TypeId = typeId;
            SubtypeName = subtypeName;
        }

        public override string ToString()
        {
            // Gives the type's class name and the subtype joined by a slash; an invalid type
            // prints as an empty part.
            return string.Format("{0}/{1}", TypeId, SubtypeName);
        }
    }
}
