/*
 * Saved list of block ids for a grid's blocks that lie in voxels, plus a NeedCompat flag that is
 * kept out of XML. As an IMyRemappable, Remap rewrites each stored id through the scene remapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Entity.Block;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilder;

namespace VRage.ObjectBuilders.Components.Grid
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridVoxelSupportComponent : MyObjectBuilder_EntityComponent, IMyRemappable
    {
        [XmlIgnore]
        public bool NeedCompat;

        public List<ulong> BlocksInVoxel;

        public void Remap(IMySceneRemapper remapper)
        {
            for (int i = 0; i < BlocksInVoxel.Count; i++)
            {
                // Each id is replaced in place by the remapper's result for the block scene type,
                // so the list keeps its order and count.
                BlocksInVoxel[i] = remapper.RemapObject(MyBlock.SceneType, BlocksInVoxel[i]);
            }
        }
    }
}
