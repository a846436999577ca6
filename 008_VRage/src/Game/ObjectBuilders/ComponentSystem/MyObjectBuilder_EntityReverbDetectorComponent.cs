/*
 * Serializable builder for an entity reverb detector component, deriving from the component
 * builder base and flagged for protobuf-net and pregenerated XML serializers.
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
    public class MyObjectBuilder_EntityReverbDetectorComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private to the enclosing class, so nothing outside can name it. Its two explicit
        /// CreateInstance methods each return a newly constructed builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_EntityReverbDetectorComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_EntityReverbDetectorComponent();
            }

            MyObjectBuilder_EntityReverbDetectorComponent IActivator<MyObjectBuilder_EntityReverbDetectorComponent>.CreateInstance()
            {
                return new MyObjectBuilder_EntityReverbDetectorComponent();
            }
        }
    }

}
