/*
 * Serializable builder for the inventory spawn component definition, extending the component
 * definition base and marked for protobuf-net and for XmlSerializer code from
 * VRage.Game.XmlSerializers.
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
    public class MyObjectBuilder_InventorySpawnComponent_Definition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both explicit CreateInstance overloads construct a new definition builder. One returns
        /// it as object, and the other returns it as its own type.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_InventorySpawnComponent_Definition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_InventorySpawnComponent_Definition();
            }

            MyObjectBuilder_InventorySpawnComponent_Definition IActivator<MyObjectBuilder_InventorySpawnComponent_Definition>.CreateInstance()
            {
                return new MyObjectBuilder_InventorySpawnComponent_Definition();
            }
        }
    }
}
