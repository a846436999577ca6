/*
 * Serializable builder for an inventory aggregate, derived from the inventory base builder. It is
 * flagged for protobuf-net and for pregenerated XML serializers.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_InventoryAggregate : MyObjectBuilder_InventoryBase
    {
        /// <summary>
        /// Private factory with explicit interface methods. Both overloads create a new aggregate
        /// builder on every call.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_InventoryAggregate>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_InventoryAggregate();
            }

            MyObjectBuilder_InventoryAggregate IActivator<MyObjectBuilder_InventoryAggregate>.CreateInstance()
            {
                return new MyObjectBuilder_InventoryAggregate();
            }
        }
    }
}
