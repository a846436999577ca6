using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions.Input
{
    /// <summary>
    /// This is category for control defined by MyObjectBuilder_ControlDefinition
    /// </summary>
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ControlCategoryDefinition : MyObjectBuilder_VisualDefinitionBase
    {
    }
}
