/*
 * Saves per-block fracture state for a grid, pairing each block id with the indices of that
 * block's removed fractures. Remap rewrites every block id through the scene remapper and leaves
 * fracture indices untouched.
 */
using System.Collections.Generic;
using VRage.Entity.Block;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using XmlAttribute = System.Xml.Serialization.XmlAttributeAttribute;
using XmlElement = System.Xml.Serialization.XmlElementAttribute;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Grid
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridBlockFracturingComponent : MyObjectBuilder_EntityComponent, IMyRemappable
    {
        public struct BlockState
        {
            [XmlAttribute("Id")]
            public ulong BlockId;

            [XmlElement("Removed")]
            public List<uint> RemovedFractures;
        }

        /// <summary>
        /// Each state is written as a repeated Block element directly under the component, with no
        /// wrapping array element. The list may be null.
        /// </summary>
        [XmlElement("Block")]
        [Serialize(MyObjectFlags.Nullable)]
        public List<BlockState> BlockStates;

        public virtual void Remap(IMySceneRemapper remapper)
        {
            if (BlockStates != null)
            {
                for (int index = 0; index < BlockStates.Count; index++)
                {
                    // BlockState is a struct, so the indexer returns a copy. The id is remapped on
                    // that copy and must be stored back, or the list would keep the old id.
                    var state = BlockStates[index];

                    remapper.RemapObject(MyBlock.SceneType, ref state.BlockId);

                    BlockStates[index] = state;
                }
            }
        }
    }
}
