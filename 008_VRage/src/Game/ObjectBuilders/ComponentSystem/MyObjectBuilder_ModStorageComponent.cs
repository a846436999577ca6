/*
 * Serializable builder for a mod storage component, derived from the component base builder. The
 * order in which its attributes are listed has no effect.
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
    public class MyObjectBuilder_ModStorageComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private factory whose two explicit methods each construct a new mod storage component
        /// builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_ModStorageComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_ModStorageComponent();
            }

            MyObjectBuilder_ModStorageComponent IActivator<MyObjectBuilder_ModStorageComponent>.CreateInstance()
            {
                return new MyObjectBuilder_ModStorageComponent();
            }
        }
    }
}
