/*
 * Serializable builder for a timer component definition, derived from the component definition
 * base and marked for pregenerated XML serializers and protobuf-net.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [ProtoContract]
    public class MyObjectBuilder_TimerComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both explicit overloads build a separate new timer definition builder, typed as object
        /// or as the concrete class.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TimerComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TimerComponentDefinition();
            }

            MyObjectBuilder_TimerComponentDefinition IActivator<MyObjectBuilder_TimerComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_TimerComponentDefinition();
            }
        }
    }
}
