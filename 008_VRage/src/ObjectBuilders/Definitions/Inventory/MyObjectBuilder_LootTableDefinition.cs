/*
 * Describes a loot table as a list of weighted rows plus a roll count. Each row exposes its
 * DefinitionTagId as Type, Subtype and Tag attributes. Any of those setters also records that the
 * row names something, via IsEmpty. Row equality and hashing use only the definition id, so
 * Weight, Amount and the flags never make two rows differ.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilder.Merging;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_LootTableDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// One entry of the table, written as an &lt;Item&gt; element with attribute values.
        /// </summary>
        public class Row
        {
            [XmlIgnore]
            public DefinitionTagId DefinitionId;

            /// <summary>
            /// Stays true until the XML sets Type, Subtype or Tag, so a row with only Weight or
            /// Amount still counts as empty.
            /// </summary>
            [XmlIgnore]
            public bool IsEmpty = true;

            /// <summary>
            /// Setting any one of these three attributes clears IsEmpty.
            /// </summary>
            [XmlAttribute]
            public string Type { get { return DefinitionId.Type; } set { DefinitionId.Type = value; IsEmpty = false; } }

            [XmlAttribute]
            public string Subtype { get { return DefinitionId.Subtype; } set { DefinitionId.Subtype = value; IsEmpty = false; } }

            [XmlAttribute]
            public string Tag { get { return DefinitionId.Tag; } set { DefinitionId.Tag = value; IsEmpty = false; } }

            /// <summary>
            /// Weight and Amount default to 1 when their attributes are absent.
            /// </summary>
            [XmlAttribute]
            public float Weight = 1f;
            
            [XmlAttribute]
            public int Amount = 1;
            
            [XmlAttribute]
            public bool IsUnique;

            [XmlAttribute]
            public bool AlwaysDrops;

            /// <summary>
            /// Requires the exact same runtime type, so a subclass instance never equals a plain
            /// Row, even with the same id.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || obj.GetType() != GetType())
                    return false;

                return DefinitionId == ((Row)obj).DefinitionId;
            }

            /// <summary>
            /// Matches the object overload but calls DefinitionId.Equals instead of the ==
            /// operator.
            /// </summary>
            protected bool Equals(Row other)
            {
                return DefinitionId.Equals(other.DefinitionId);
            }

            /// <summary>
            /// Hashes only DefinitionId, which keeps it consistent with Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return DefinitionId.GetHashCode();
            }
        }

        /// <summary>
        /// Initialized to an empty list, so it is non-null before any XML is read.
        /// </summary>
        [XmlElement("Item")]
        public MyMergingList<Row> LootTable = new MyMergingList<Row>();

        /// <summary>
        /// Defaults to 1 when the element is absent.
        /// </summary>
        public int Rolls = 1;
    }
}
