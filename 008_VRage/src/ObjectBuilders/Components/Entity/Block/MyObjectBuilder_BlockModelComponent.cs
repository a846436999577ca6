/*
 * Declares an empty XML-serializable object builder for block model components. It adds no fields
 * to MyObjectBuilder_ModelComponent, so a block model saves the same data as any model component.
 */
using VRage.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization.Xml;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Block
{
    [VRage.Serialization.Xml.MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BlockModelComponent : MyObjectBuilder_ModelComponent
    {

    }
}
