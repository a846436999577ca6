/*
 * Wraps a single inventory item builder as an entity component. The item is marked nullable and is
 * written through MyAbstractXmlSerializer.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Inventory;
using VRage.Serialization;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_InventoryItemComponent : MyObjectBuilder_EntityComponent
    {
        [Dynamic(false)]
        [Nullable]
        [XmlElement(typeof(MyAbstractXmlSerializer<MyObjectBuilder_InventoryItem>))]
        public MyObjectBuilder_InventoryItem Item;
    }
}
