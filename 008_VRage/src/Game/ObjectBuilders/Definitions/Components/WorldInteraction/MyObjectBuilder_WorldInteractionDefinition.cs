/*
 * A visual definition for a world interaction that adds nothing to the display name, description,
 * icons and public flag it inherits.
 */
using ProtoBuf;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using System.Xml.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions.Components.WorldInteraction
{
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_WorldInteractionDefinition : MyObjectBuilder_VisualDefinitionBase
    {
    }
}
