/*
 * Serializable builder for a target locking component definition, derived from the component
 * definition base and flagged for protobuf-net and pregenerated XML serialization.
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
    public class MyObjectBuilder_TargetLockingComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Each explicit CreateInstance overload constructs a fresh definition builder. The untyped
        /// one returns it as object, and the typed one returns it as the concrete type.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TargetLockingComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingComponentDefinition();
            }

            MyObjectBuilder_TargetLockingComponentDefinition IActivator<MyObjectBuilder_TargetLockingComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingComponentDefinition();
            }
        }
    }
}
