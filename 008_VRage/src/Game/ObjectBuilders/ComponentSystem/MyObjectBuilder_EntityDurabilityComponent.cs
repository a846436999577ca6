/*
 * Serializable builder for an entity durability component, marked for protobuf-net and for
 * XmlSerializer code taken from the VRage.Game.XmlSerializers assembly.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityDurabilityComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Factory reachable only through IActivator or IActivator&lt;T&gt;, because its methods
        /// are explicit implementations. Every call returns a distinct new instance.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_EntityDurabilityComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_EntityDurabilityComponent();
            }

            MyObjectBuilder_EntityDurabilityComponent IActivator<MyObjectBuilder_EntityDurabilityComponent>.CreateInstance()
            {
                return new MyObjectBuilder_EntityDurabilityComponent();
            }
        }
    }

}
