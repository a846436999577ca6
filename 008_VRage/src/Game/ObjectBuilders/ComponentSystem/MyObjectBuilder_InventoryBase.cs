/*
 * Serializable base builder for inventories, extending the component base builder and marked for
 * protobuf-net and pregenerated XmlSerializer code.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    /// <summary>
    /// The empty parentheses on these attributes are equivalent to writing them without arguments.
    /// </summary>
    [MyObjectBuilderDefinition()]
    [ProtoContract()]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_InventoryBase : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Each explicit CreateInstance overload returns a new inventory base builder, typed as
        /// object or as the concrete class.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_InventoryBase>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_InventoryBase();
            }

            MyObjectBuilder_InventoryBase IActivator<MyObjectBuilder_InventoryBase>.CreateInstance()
            {
                return new MyObjectBuilder_InventoryBase();
            }
        }
    }
}
