/*
 * Extends inventory item definitions with durability: a maximum durability, a replacement item
 * used on breaking, and an event name. All of them are optional.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DurableItemDefinition : MyObjectBuilder_InventoryItemDefinition
    {
        /// <summary>
        /// Both nullable fields stay null when omitted, so a reader can treat them as unset.
        /// </summary>
        [Description("Maximum durability points for this item.")]
        public int? MaxDurability;

        [Description("Definition of the item to replace this item when it breaks.")]
        public SerializableDefinitionId? BrokenItem;

        [Description("Event to play on the holder when the item breaks.")]
        public string ItemBreakEvent;
    }
}
