/*
 * Declares a voxel material definition subtype that adds no fields to its base.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_Dx11VoxelMaterialDefinition : MyObjectBuilder_VoxelMaterialDefinition
    {
    }
}
