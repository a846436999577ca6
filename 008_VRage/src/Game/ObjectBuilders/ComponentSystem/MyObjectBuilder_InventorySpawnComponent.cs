/*
 * Serializable builder for an inventory spawn component, derived from the component base builder
 * and tagged for protobuf-net and pregenerated XML serializers.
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
    public class MyObjectBuilder_InventorySpawnComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private nested factory with explicit interface methods. Each call returns a distinct new
        /// spawn component builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_InventorySpawnComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_InventorySpawnComponent();
            }

            MyObjectBuilder_InventorySpawnComponent IActivator<MyObjectBuilder_InventorySpawnComponent>.CreateInstance()
            {
                return new MyObjectBuilder_InventorySpawnComponent();
            }
        }
    }
}
