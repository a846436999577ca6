/*
 * Declares item tag definitions as a visual definition builder with no fields of its own.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ItemTagDefinition : MyObjectBuilder_VisualDefinitionBase
    {
    }
}
