/*
 * Serializable builder for an entity capacitor component, tagged for protobuf-net and for
 * pregenerated XmlSerializer code in the VRage.Game.XmlSerializers assembly.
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
    public class MyObjectBuilder_EntityCapacitorComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private nested factory whose two explicit interface methods each return a separate new
        /// builder. Code outside the class reaches it only through the interfaces.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_EntityCapacitorComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_EntityCapacitorComponent();
            }

            MyObjectBuilder_EntityCapacitorComponent IActivator<MyObjectBuilder_EntityCapacitorComponent>.CreateInstance()
            {
                return new MyObjectBuilder_EntityCapacitorComponent();
            }
        }
    }

}
