/*
 * Empty serialized state for a block render component. Unlike the other render builders here, it
 * derives directly from the entity-component base.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components.Entity
{
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [MyXmlSerializable]
    public class MyObjectBuilder_BlockRenderComponent : MyObjectBuilder_EntityComponent
    {
    }
}
