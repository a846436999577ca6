/*
 * Stores a grid's block-to-entity id map as flat pairs of unsigned ids. The second constructor
 * converts a MyObjectBuilder_GridHierarchyComponent map by replacing each entity with its EntityId
 * and skipping entries that have no entity. Remap then rewrites both ids of every pair through the
 * scene remapper. Block ids use the block scene type and entity ids use the entity scene type.
 */
using System;
using VRage.Entity.Block;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Definitions;
using VRage.Scene;
using VRage.Serialization;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Grid
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridHierarchyIdsComponent : MyObjectBuilder_EntityComponent, IMyRemappable
    {
        public MySerializableList<BlockToEntity> BlockToEntityMap;

        public MyObjectBuilder_GridHierarchyIdsComponent()
        {

        }

        public MyObjectBuilder_GridHierarchyIdsComponent(MyObjectBuilder_GridHierarchyComponent copyFrom)
        {
            // A null source or a source with a null map yields a null map, not an empty one.
            if (copyFrom == null || copyFrom.BlockToEntityMap == null)
            {
                BlockToEntityMap = null;
                return;
            }

            // Capacity is the source count. The result holds fewer pairs when some source entries
            // have no entity. For example, three entries with one null entity give two pairs.
            BlockToEntityMap = new MySerializableList<BlockToEntity>(copyFrom.BlockToEntityMap.Count);
            foreach (var pair in copyFrom.BlockToEntityMap)
            {
                if (pair.Entity != null)
                {
                    // The entity's id is cast to ulong to fit the unsigned EntityId field.
                    BlockToEntityMap.Add(new BlockToEntity(pair.BlockId, (ulong)pair.Entity.EntityId));
                }
            }
        }

        public void Remap(IMySceneRemapper remapper)
        {
            if (BlockToEntityMap == null)
                return;

            for (int index = 0; index < BlockToEntityMap.Count; index++)
            {
                // BlockToEntity is a struct, so this is a copy. Both ids are remapped on it and
                // then written back, without which the list keeps the old ids.
                var pair = BlockToEntityMap[index];

                remapper.RemapObject(MyBlock.SceneType, ref pair.BlockId);
                remapper.RemapObject(SceneObjectTypeId.Entity, ref pair.EntityId);

                BlockToEntityMap[index] = pair;
            }
        }

        /// <summary>
        /// A plain pair of block id and entity id, copied by value.
        /// </summary>
        public struct BlockToEntity
        {
            public ulong BlockId;
            public ulong EntityId;

            public BlockToEntity(ulong blockId, ulong entityId)
            {
                BlockId = blockId;
                EntityId = entityId;
            }
        }

    }
}
