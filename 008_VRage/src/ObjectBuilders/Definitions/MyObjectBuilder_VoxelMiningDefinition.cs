/*
 * Maps voxel materials to the items mined from them. Each MiningDef holds a material name, a
 * volume, and a list of MinedItem entries. Both nested types define equality on their identifying
 * names alone, so amounts, volumes and item lists are ignored when entries are compared.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using VRage.Game;
using VRage.ObjectBuilder.Merging;
using System;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_VoxelMiningDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Starts as an empty list; each &lt;Entry&gt; element adds one MiningDef.
        /// </summary>
        [XmlElement("Entry")]
        public MyMergingList<MiningDef> Entries = new MyMergingList<MiningDef>();

        /// <summary>
        /// Type and Subtype name the item, and Amount is its count; all three are attributes.
        /// </summary>
        public struct MinedItem
        {
            [XmlAttribute]
            public string Type;
            
            [XmlAttribute]
            public string Subtype;
            
            [XmlAttribute]
            public int Amount;

            /// <summary>
            /// Compares only Type and Subtype, so two entries that differ only in Amount are equal.
            /// </summary>
            public bool Equals(MinedItem other)
            {
                return string.Equals(Type, other.Type) && string.Equals(Subtype, other.Subtype);
            }

            /// <summary>
            /// Returns false for null or for any object that is not a MinedItem.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is MinedItem && Equals((MinedItem)obj);
            }

            /// <summary>
            /// Multiplies by 397 and XORs so that swapping Type and Subtype usually changes the
            /// hash; a null part contributes 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    return ((Type != null ? Type.GetHashCode() : 0)*397) ^ (Subtype != null ? Subtype.GetHashCode() : 0);
                }
            }
        }

        /// <summary>
        /// One material entry, identified by VoxelMaterial alone for equality.
        /// </summary>
        public class MiningDef
        {
            [XmlAttribute]
            public string VoxelMaterial;

            /// <summary>
            /// Null means the XML gave no Volume attribute.
            /// </summary>
            [XmlIgnore]
            public int? Volume;
            /// <summary>
            /// Reads 64 while Volume is null, so writing an unset entry emits Volume="64"; reading
            /// any attribute value stores it in Volume.
            /// </summary>
            [XmlAttribute("Volume")]
            public int VolumeAttribute
            {
                get { return Volume ?? 64; }
                set { Volume = value;  }
            }

            /// <summary>
            /// Starts as an empty list; each &lt;MinedItem&gt; element adds one entry.
            /// </summary>
            [XmlElement("MinedItem")]
            [DefaultValue(null)]
            public MyMergingList<MinedItem> MinedItems = new MyMergingList<MinedItem>();

            /// <summary>
            /// Compares only VoxelMaterial, with ordinal string equality where two nulls count as
            /// equal.
            /// </summary>
            protected bool Equals(MiningDef other)
            {
                return string.Equals(VoxelMaterial, other.VoxelMaterial);
            }

            /// <summary>
            /// Equal only for the same runtime type, and then only by material name.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((MiningDef)obj);
            }

            /// <summary>
            /// A null material hashes to 0, matching Equals, which treats two null materials as
            /// equal.
            /// </summary>
            public override int GetHashCode()
            {
                return (VoxelMaterial != null ? VoxelMaterial.GetHashCode() : 0);
            }
        }
    }
}
