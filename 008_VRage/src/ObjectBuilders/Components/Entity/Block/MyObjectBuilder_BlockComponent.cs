/*
 * Declares an empty XML-serializable object builder for block components. It adds no fields, so it
 * saves only what MyObjectBuilder_EntityComponent declares.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization.Xml;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Block
{
    [VRage.Serialization.Xml.MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BlockComponent : MyObjectBuilder_EntityComponent
    {

    }
}
