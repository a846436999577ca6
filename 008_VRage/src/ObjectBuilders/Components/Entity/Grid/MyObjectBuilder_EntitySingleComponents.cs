/*
 * Declares three grid object builders: a rigid-body physics builder with a static flag, an empty
 * physics-shape builder, and a grid data builder holding the grid's blocks and a coordinate-system
 * value. Only the data builder is remappable. Its Remap hands the same scene remapper to each
 * saved block in list order, so block-level id rewriting happens inside each block's own Remap.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Components.Physics;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Grid
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridRigidBodyComponent : MyObjectBuilder_PhysicsComponentBase
    {
        public bool IsStatic;
    }

    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridPhysicsShapeComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridDataComponent : MyObjectBuilder_EntityComponent, IMyRemappable
    {
        /// <summary>
        /// Each block is written as a Block element, using MyAbstractXmlSerializer of
        /// MyObjectBuilder_Block as the item type.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Block", typeof(VRage.Serialization.Xml.MyAbstractXmlSerializer<VRage.ObjectBuilders.Block.MyObjectBuilder_Block>))]
        [VRage.Serialization.DynamicItem(false)]
        public System.Collections.Generic.List<VRage.ObjectBuilders.Block.MyObjectBuilder_Block> Blocks;

        public long CoordinateSystem;

        public void Remap(VRage.ObjectBuilder.IMySceneRemapper remapper)
        {
            // A grid saved without blocks leaves Blocks null, and then remapping has nothing to
            // do.
            if (Blocks == null)
                return;

            // Entries are dereferenced without a check, so a null entry in Blocks throws
            // NullReferenceException here.
            foreach (var block in Blocks)
                block.Remap(remapper);
        }
    }
}
