/*
 * Wraps a placeable block as an inventory item. The builder-based Init first runs the base item
 * setup, which fills in the item's own values or their defaults, then resolves the referenced
 * block. The public Init(blockId, ob) looks the id up first as a legacy cube block and then as a
 * block definition, and copies the block's values into every field the item left unset. If neither
 * lookup finds a block, the builder-based Init throws, so an item definition never exists without
 * its block.
 */
using VRage.Definitions.Block;
using VRage.Definitions.Cube;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Components;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Utils;

namespace VRage.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_BlockItemDefinition))]
    [MyDependency(typeof(MyLegacyCubeBlockDefinition), Recursive = true)]
    [MyDependency(typeof(MyBlockDefinition), Recursive = true)]
    public class MyBlockItemDefinition : MyInventoryItemDefinition
    {
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var blockBuilder = (MyObjectBuilder_BlockItemDefinition)builder;

            // Short-circuiting keeps the lookup from running when no block id was given. Either a
            // missing id or a failed lookup ends in the same exception.
            if (!blockBuilder.Block.HasValue || !Init(blockBuilder.Block.Value, blockBuilder))
            {
                throw new InitializationException($"Block definition {blockBuilder.Block} could not be found");
            }
        }

        /// <summary>
        /// ob is the builder the item came from, or null when called directly with only an id. With
        /// a builder, a null field on it means the base Init wrote a default, so the block's value
        /// replaces it. Without one, only zero or null fields are filled.
        /// </summary>
        public bool Init(SerializableDefinitionId blockId, MyObjectBuilder_BlockItemDefinition ob = null)
        {
            // The item takes the block's id, and this happens even when no block is found and
            // false is returned.
            Id = blockId;

            var legacyBlock = MyDefinitionManager.Get<MyLegacyCubeBlockDefinition>(blockId);
            if (legacyBlock != null)
            {
                // Public is always taken from the block, unlike the fields below, which the item
                // keeps if it already set them.
                Public = legacyBlock.Public;
                if (Package == null)
                    Package = legacyBlock.Package;
                if (Icons == null)
                    Icons = legacyBlock.Icons;
                if (string.IsNullOrEmpty(DisplayNameString))
                    DisplayNameString = legacyBlock.DisplayNameString;
                if (DisplayNameEnum == null)
                    DisplayNameEnum = legacyBlock.DisplayNameEnum;
                if (string.IsNullOrEmpty(DescriptionString))
                    DescriptionString = legacyBlock.DescriptionString;
                if (DescriptionEnum == null)
                    DescriptionEnum = legacyBlock.DescriptionEnum;
                // Base Init defaults an omitted Mass to 1, so the nonzero check alone would keep
                // that default. The builder's own null is what marks it as unset.
                if ((ob != null && ob.Mass == null) || Mass == 0)
                    Mass = legacyBlock.Mass;
                if ((ob != null && ob.Models == null) || Models == null)
                    Models = new string[] { legacyBlock.Model };
                if ((ob != null && ob.Size == null) || Size == VRageMath.Vector3.Zero)
                    Size = legacyBlock.Size;
                if (PhysicalMaterial == MyStringHash.NullOrEmpty)
                    PhysicalMaterial = legacyBlock.PhysicalMaterial.Id.SubtypeId;
                // The cast truncates, e.g. a MaxIntegrity of 250.7 gives Health 250. Base Init
                // clamps Health to at least 1, so the zero test only matters when ob is null.
                if ((ob != null && ob.Health == null) || Health == 0)
                    Health = (int) legacyBlock.MaxIntegrity;
                // Block items without an explicit stack size stack one per slot.
                if ((ob != null && ob.MaxStackAmount == null) || MaxStackAmount == 0)
                    MaxStackAmount = 1;

                return true;
            }

            // A block found as a legacy definition never reaches this lookup, so legacy
            // definitions take precedence. This branch copies no Health, so the item keeps its own
            // value or its default of 100.
            var surv = MyDefinitionManager.Get<MyBlockDefinition>(blockId);
            if (surv != null)
            {
                Public = surv.Public;
                if (Package == null)
                    Package = surv.Package;
                if (Icons == null)
                    Icons = surv.Icons;
                if (string.IsNullOrEmpty(DisplayNameString))
                    DisplayNameString = surv.DisplayNameString;
                if (DisplayNameEnum == null)
                    DisplayNameEnum = surv.DisplayNameEnum;
                if (string.IsNullOrEmpty(DescriptionString))
                    DescriptionString = surv.DescriptionString;
                if (DescriptionEnum == null)
                    DescriptionEnum = surv.DescriptionEnum;
                if ((ob != null && ob.Mass == null) || Mass == 0)
                    Mass = surv.Mass;
                if ((ob != null && ob.Models == null) || Models == null)
                    Models = new string[] { surv.Model };
                if ((ob != null && ob.Size == null) || Size == VRageMath.Vector3.Zero)
                    Size = surv.Size;
                if (PhysicalMaterial == MyStringHash.NullOrEmpty)
                    PhysicalMaterial = surv.PhysicalMaterial.Id.SubtypeId;
                if ((ob != null && ob.MaxStackAmount == null) || MaxStackAmount == 0)
                    MaxStackAmount = 1;

                return true;
            }

            return false;
        }
    }
}
