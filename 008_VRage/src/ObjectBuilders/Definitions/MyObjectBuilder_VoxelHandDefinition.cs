/*
 * Declares voxel hand definitions as a visual definition with no fields of its own.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [ProtoContract]
    public class MyObjectBuilder_VoxelHandDefinition : MyObjectBuilder_VisualDefinitionBase
    {
    }
}
