/*
 * Empty render state for cube grids, derived from the render component base.
 */
using System.Xml.Serialization;
using ProtoBuf;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentCubeGrid : MyObjectBuilder_RenderComponent
    {
    }
}
