/*
 * Describes an amount of one item or item tag as XML attributes on a single element. The Type,
 * Subtype and Tag properties all read and write one SerializableDefinitionId, which is itself
 * excluded from XML.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    public struct ItemStackDefinition
    {
        #region Id

        /// <summary>
        /// Never written to XML directly; the attribute properties below are the only route in and
        /// out.
        /// </summary>
        [XmlIgnore]
        public SerializableDefinitionId Id;

        [XmlAttribute("Type")]
        public string Type { get { return Id.TypeIdString; } set { Id.TypeIdString = value; } }

        [XmlAttribute("Subtype")]
        public string Subtype { get { return Id.SubtypeId; } set { Id.SubtypeId = value; } }

        // Alias for Subtype with MyObjectBuilder_ItemTagDefinition as Type.
        [XmlAttribute("Tag")]
        public string Tag { get { return Id.SubtypeId; } set { Type = nameof(MyObjectBuilder_ItemTagDefinition); Subtype = value; } }

        #endregion

        [XmlAttribute("Amount"), DefaultValue(1)]
        public int Amount;

        /// <summary>
        /// Both parts must be non-empty; for example, a stack set only through Subtype fails this
        /// check.
        /// </summary>
        public bool IsValid() => !string.IsNullOrEmpty(Type) && !string.IsNullOrEmpty(Subtype);

        /// <summary>
        /// Tag stacks print just the tag name, while other stacks print as, for example, "3x A/B"
        /// for Amount 3, Type A and Subtype B.
        /// </summary>
        public override string ToString()
        {
            if (Type == nameof(MyObjectBuilder_ItemTagDefinition))
                return Subtype;

            return $"{Amount}x {Type}/{Subtype}";
        }
    }
}
