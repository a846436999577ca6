/*
 * Serializable builder for an update trigger, extending the trigger base builder and marked for
 * pregenerated XML serializers and protobuf-net.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [ProtoContract]
    public class MyObjectBuilder_UpdateTrigger : MyObjectBuilder_TriggerBase
    {
        /// <summary>
        /// Returns the derived update trigger builder from each explicit overload, constructing a
        /// new one on every call.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_UpdateTrigger>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_UpdateTrigger();
            }

            MyObjectBuilder_UpdateTrigger IActivator<MyObjectBuilder_UpdateTrigger>.CreateInstance()
            {
                return new MyObjectBuilder_UpdateTrigger();
            }
        }
    }
}
