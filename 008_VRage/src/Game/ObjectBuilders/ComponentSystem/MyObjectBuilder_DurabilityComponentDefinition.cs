/*
 * Holds the serializable builder for a durability component definition and a nested hit type. Both
 * are marked for protobuf-net and for XmlSerializer to load pregenerated serializers from
 * VRage.Game.XmlSerializers. Each type has its own activator, whose two CreateInstance methods
 * return a new instance.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DurabilityComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Carries its own ProtoContract, so protobuf-net treats the hit type as a separate
        /// contract rather than as part of the outer builder.
        /// </summary>
        [ProtoContract]
        public class HitDefinition
        {
            /// <summary>
            /// Internal rather than private, unlike the outer activator, so other code in the same
            /// assembly can name it. Each call builds a new HitDefinition.
            /// </summary>
            internal class Activator : IActivator, IActivator<HitDefinition>
            {
                object IActivator.CreateInstance()
                {
                    return new HitDefinition();
                }

                HitDefinition IActivator<HitDefinition>.CreateInstance()
                {
                    return new HitDefinition();
                }
            }
        }

        /// <summary>
        /// Both members are explicit interface implementations, so they can be called only through
        /// an IActivator or IActivator&lt;T&gt; reference.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_DurabilityComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_DurabilityComponentDefinition();
            }

            MyObjectBuilder_DurabilityComponentDefinition IActivator<MyObjectBuilder_DurabilityComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_DurabilityComponentDefinition();
            }
        }
    }
}
