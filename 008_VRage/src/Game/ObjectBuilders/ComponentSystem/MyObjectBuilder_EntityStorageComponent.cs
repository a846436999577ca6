/*
 * Serializable builder for an entity storage component, marked for protobuf-net and for
 * XmlSerializer loading serializers from VRage.Game.XmlSerializers.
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
    public class MyObjectBuilder_EntityStorageComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Nested factory callable only through IActivator or IActivator&lt;T&gt;. Each call
        /// constructs a fresh storage component builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_EntityStorageComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_EntityStorageComponent();
            }

            MyObjectBuilder_EntityStorageComponent IActivator<MyObjectBuilder_EntityStorageComponent>.CreateInstance()
            {
                return new MyObjectBuilder_EntityStorageComponent();
            }
        }
    }

}
