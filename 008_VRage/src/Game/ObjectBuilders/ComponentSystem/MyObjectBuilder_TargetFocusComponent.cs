/*
 * Serializable builder for a target focus component, tagged for protobuf-net and pregenerated
 * XmlSerializer code.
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
    public class MyObjectBuilder_TargetFocusComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private factory whose explicit overloads each return a new target focus builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TargetFocusComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TargetFocusComponent();
            }

            MyObjectBuilder_TargetFocusComponent IActivator<MyObjectBuilder_TargetFocusComponent>.CreateInstance()
            {
                return new MyObjectBuilder_TargetFocusComponent();
            }
        }
    }
}
