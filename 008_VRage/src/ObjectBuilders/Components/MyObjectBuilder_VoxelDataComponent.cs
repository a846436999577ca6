/*
 * Empty serialized state for a voxel data component, with nothing beyond the entity-component
 * base.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components
{
    [MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_VoxelDataComponent : MyObjectBuilder_EntityComponent
    {
    }
}
