/*
 * Saved equipment of an entity: an array of equipped items, each pairing an item id and a
 * definition id with a position. The array may be null, and each item is written as a flat
 * EquippedItem element.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization;

namespace VRage.ObjectBuilders.Components
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityEquipmentComponent : MyObjectBuilder_EntityComponent
    {
        [Nullable]
        [XmlElement("EquippedItem")]
        public EquippedItem[] EquippedItems;

        public struct EquippedItem
        {
            /// <summary>
            /// ItemId and Position are written as XML attributes of each EquippedItem element,
            /// while DefinitionId is a child element.
            /// </summary>
            [XmlAttribute]
            public uint ItemId;

            public SerializableDefinitionId DefinitionId;

            [XmlAttribute]
            public int Position;

            public EquippedItem(uint itemId, SerializableDefinitionId definitionId, int position)
            {
                ItemId = itemId;
                DefinitionId = definitionId;
                Position = position;
            }
        }
    }
}
