using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components
{
    [MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ComponentEventBus : MyObjectBuilder_EntityComponent
    {
    }
}
