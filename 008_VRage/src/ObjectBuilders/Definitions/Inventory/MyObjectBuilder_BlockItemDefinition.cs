/*
 * Holds an inventory item definition that can also name a block definition.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BlockItemDefinition : MyObjectBuilder_InventoryItemDefinition
    {
        /// <summary>
        /// Null when the item names no block.
        /// </summary>
        public SerializableDefinitionId? Block;
    }
}
