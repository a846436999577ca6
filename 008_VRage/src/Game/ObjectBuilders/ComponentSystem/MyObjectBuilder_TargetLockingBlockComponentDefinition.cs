/*
 * Serializable builder for a target locking block component definition, extending the component
 * definition base builder. It is tagged for protobuf-net and for pregenerated XML serializers
 * named by a fully qualified attribute.
 */
using ProtoBuf;
using System;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [System.Xml.Serialization.XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_TargetLockingBlockComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both overloads construct a new block definition builder and are explicit, so they are
        /// callable only through the activator interfaces.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TargetLockingBlockComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingBlockComponentDefinition();
            }

            MyObjectBuilder_TargetLockingBlockComponentDefinition IActivator<MyObjectBuilder_TargetLockingBlockComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingBlockComponentDefinition();
            }
        }
    }
}
