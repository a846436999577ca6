/*
 * Serializable builder for a target locking block component. Its XML attribute is named in full
 * because no System.Xml.Serialization using directive is present.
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
    public class MyObjectBuilder_TargetLockingBlockComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Reachable only through IActivator or IActivator&lt;T&gt;. Each call creates a distinct
        /// new builder instance.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TargetLockingBlockComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingBlockComponent();
            }

            MyObjectBuilder_TargetLockingBlockComponent IActivator<MyObjectBuilder_TargetLockingBlockComponent>.CreateInstance()
            {
                return new MyObjectBuilder_TargetLockingBlockComponent();
            }
        }
    }
}
