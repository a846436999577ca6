/*
 * Object builder for a grid hierarchy component. It holds a list that pairs block ids with the
 * object builders of entities attached to them, and Remap remaps both parts of each pair.
 */
using System.Xml.Serialization;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Components.Entity.Grid;


namespace VRage.ObjectBuilders.Components.Entity.Grid
{
    [MyObjectBuilderDefinition, XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridHierarchyComponent : MyObjectBuilder_EntityComponent, IMyRemappable
    {
        public struct BlockToEntity
        {
            public ulong BlockId;
            public MyObjectBuilder_EntityBase Entity;
        }

        public MySerializableList<BlockToEntity> BlockToEntityMap;

        public void Remap(IMySceneRemapper remapper)
        {
            if (BlockToEntityMap == null)
                return;
            for (var i = 0; i < BlockToEntityMap.Count; ++i)
            {
                // Entries are structs, so each one is copied, remapped and written back into the
                // list; changing the copy alone would leave the list unchanged.
                var ob = BlockToEntityMap[i];
                remapper.RemapObject(MyBlock.SceneType, ref ob.BlockId);
                ob.Entity?.Remap(remapper);
                BlockToEntityMap[i] = ob;
            }
        }
    }
}
