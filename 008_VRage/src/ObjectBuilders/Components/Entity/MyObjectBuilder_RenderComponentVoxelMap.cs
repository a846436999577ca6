using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity
{
    /// <summary>
    /// Declares an empty render component builder for voxel maps.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentVoxelMap : MyObjectBuilder_RenderComponent
    {
    }
}
