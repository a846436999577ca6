/*
 * Empty serialized state for a constraint attachment component, with nothing beyond the
 * entity-component base.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components.Physics
{
    [MyXmlSerializable, XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ConstraintAttachmentComponent : MyObjectBuilder_EntityComponent
    {
    }
}
