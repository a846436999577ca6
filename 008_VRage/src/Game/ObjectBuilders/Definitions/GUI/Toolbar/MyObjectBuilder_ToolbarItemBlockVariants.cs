/*
 * A toolbar item definition for block variants that declares no data beyond its base toolbar item
 * definition.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions.GUI.Toolbar
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ToolbarItemBlockVariants : MyObjectBuilder_ToolbarItemDefinition
    {

    }
}
