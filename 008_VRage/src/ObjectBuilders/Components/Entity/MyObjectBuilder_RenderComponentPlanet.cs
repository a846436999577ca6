using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity
{
    /// <summary>
    /// Declares an empty render builder for planets, deriving from the voxel map render builder.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentPlanet : MyObjectBuilder_RenderComponentVoxelMap
    {
    }
}
