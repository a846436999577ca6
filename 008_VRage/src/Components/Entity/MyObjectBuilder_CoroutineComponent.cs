/*
 * Declares an empty object builder for a coroutine entity component, marked for the VRage XML
 * serializer.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization.Xml;

namespace VRage.Components.Entity
{
    [MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CoroutineComponent : MyObjectBuilder_EntityComponent
    {
    }
}
