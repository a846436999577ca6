/*
 * Serializable builder for a mod custom component, marked for protobuf-net and for pregenerated
 * XML serializers in VRage.Game.XmlSerializers.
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
    public class MyObjectBuilder_ModCustomComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Reachable only through IActivator or IActivator&lt;T&gt;. Every call yields a fresh
        /// builder instance.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_ModCustomComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_ModCustomComponent();
            }

            MyObjectBuilder_ModCustomComponent IActivator<MyObjectBuilder_ModCustomComponent>.CreateInstance()
            {
                return new MyObjectBuilder_ModCustomComponent();
            }
        }
    }

}
