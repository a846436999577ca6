/*
 * Object builder type for grid render components, adding no fields to its base.
 */
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Components.Entity.Grid
{
    [MyObjectBuilderDefinition, XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentGrid : MyObjectBuilder_RenderComponent
    {
    }
}
