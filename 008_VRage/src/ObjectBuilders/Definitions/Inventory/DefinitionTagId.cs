/*
 * Identifies a definition by a Type/Subtype string pair read from XML attributes, with a Tag
 * shorthand that fixes Type to the item-tag definition type name. Equality and hashing compare
 * both strings, and implicit conversions move between this pair and MyDefinitionId.
 */
namespace VRage.ObjectBuilders.Definitions.Inventory
{
    public struct DefinitionTagId
    {
        [System.Xml.Serialization.XmlAttribute("Type")]
        public string Type;

        [System.Xml.Serialization.XmlAttribute("Subtype")]
        public string Subtype;

        [System.Xml.Serialization.XmlAttribute("Tag")]
        public string Tag
        {
            get { return Subtype; }
            set
            {
                // Setting Tag also overwrites any Type already set.
                Type = typeof(MyObjectBuilder_ItemTagDefinition).Name;
                Subtype = value;
            }
        }

        public bool IsValid()
        {
            // A null or empty part makes the id invalid, so a default instance is invalid.
            return !(string.IsNullOrEmpty(Type)
                     || string.IsNullOrEmpty(Subtype));
        }

        public override string ToString()
        {
            // Tag ids print as the bare tag, e.g. Subtype "Ore" gives "Ore"; any other Type prints
            // as "Type/Subtype".
            if (Type == typeof(MyObjectBuilder_ItemTagDefinition).Name)
                return Subtype;
            return $"{Type}/{Subtype}";
        }

        public static bool operator ==(DefinitionTagId left, DefinitionTagId right)
        {
            return left.Type == right.Type &&
                   left.Subtype == right.Subtype;
        }

        public static bool operator !=(DefinitionTagId left, DefinitionTagId right)
        {
            return !(left == right);
        }

        public bool Equals(DefinitionTagId other)
        {
            return string.Equals(Type, other.Type) &&
                   string.Equals(Subtype, other.Subtype);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is DefinitionTagId && Equals((DefinitionTagId)obj);
        }

        public override int GetHashCode()
        {
            // A null part contributes 0; the Type hash is multiplied by 397 before being XORed
            // with the Subtype hash.
            return (Type != null ? Type.GetHashCode() : 0) * 397 ^ (Subtype != null ? Subtype.GetHashCode() : 0);
        }

        public static implicit operator VRage.Game.MyDefinitionId(DefinitionTagId tag)
        {
            // Type must be a name that MyObjectBuilderType.Parse accepts.
            return new VRage.Game.MyDefinitionId(VRage.ObjectBuilder.MyObjectBuilderType.Parse(tag.Type), tag.Subtype);
        }

        public static implicit operator DefinitionTagId(VRage.Game.MyDefinitionId id)
        {
            return new DefinitionTagId() { Type = id.TypeId.ToString(), Subtype = id.SubtypeName };
        }
    }
}
