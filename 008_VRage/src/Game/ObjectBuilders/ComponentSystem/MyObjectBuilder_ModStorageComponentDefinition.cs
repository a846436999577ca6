/*
 * Serializable builder for a mod storage component definition, extending the component definition
 * base and tagged for XML and protobuf-net serialization.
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
    public class MyObjectBuilder_ModStorageComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both overloads return a newly created definition builder, typed as object or as the
        /// concrete class, and are callable only through the interfaces.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_ModStorageComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_ModStorageComponentDefinition();
            }

            MyObjectBuilder_ModStorageComponentDefinition IActivator<MyObjectBuilder_ModStorageComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_ModStorageComponentDefinition();
            }
        }
    }
}
