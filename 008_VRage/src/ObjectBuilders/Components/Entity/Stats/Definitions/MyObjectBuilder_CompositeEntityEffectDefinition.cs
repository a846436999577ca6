/*
 * Defines a composite effect as a list of child effect ids. Each child is an Effect element whose
 * Type and Subtype attributes read and write a wrapped SerializableDefinitionId, alongside an
 * IsSeparate flag. Equality and hashing use only that id, so two children that differ only in
 * IsSeparate compare equal and hash alike.
 */
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CompositeEntityEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        public class SerializableEffectId
        {
            /// <summary>
            /// The id is not serialized directly. The Type and Subtype properties carry its parts
            /// instead.
            /// </summary>
            [XmlIgnore]
            public SerializableDefinitionId Id;

            [XmlAttribute]
            public string Type
            {
                get { return Id.TypeIdString; }
                // Setting Type parses the string into a builder type with
                // MyObjectBuilderType.Parse. Reading it back returns the id's TypeIdString.
                set { Id.TypeId = MyObjectBuilderType.Parse(value); }
            }

            [XmlAttribute]
            public string Subtype
            {
                get { return Id.SubtypeName; }
                set { Id.SubtypeName = value; }
            }

            [XmlAttribute]
            public bool IsSeparate;

            protected bool Equals(SerializableEffectId other)
            {
                return Id.Equals(other.Id);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Requires the exact same runtime type, so an instance of a subclass never equals
                // a base instance, even with the same id.
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((SerializableEffectId) obj);
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode();
            }
        }

        [XmlElement("Effect")]
        public SerializableEffectId[] Children;
    }
}
