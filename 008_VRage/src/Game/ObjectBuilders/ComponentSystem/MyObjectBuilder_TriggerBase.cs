/*
 * Serializable base builder for triggers, derived from the component base builder and tagged for
 * XML and protobuf-net serialization.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [ProtoContract]
    public class MyObjectBuilder_TriggerBase : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Creates only the base trigger builder. Derived triggers such as the update trigger have
        /// their own activators.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TriggerBase>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TriggerBase();
            }

            MyObjectBuilder_TriggerBase IActivator<MyObjectBuilder_TriggerBase>.CreateInstance()
            {
                return new MyObjectBuilder_TriggerBase();
            }
        }
    }
}
