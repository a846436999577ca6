/*
 * Serializable builder for a target locking component, marked for protobuf-net and for
 * XmlSerializer code in VRage.Game.XmlSerializers.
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
    public class MyObjectBuilder_TargetLockingComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private nested factory that returns a new target locking builder from each explicit
        /// interface method.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TargetLockingComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingComponent();
            }

            MyObjectBuilder_TargetLockingComponent IActivator<MyObjectBuilder_TargetLockingComponent>.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingComponent();
            }
        }
    }
}
