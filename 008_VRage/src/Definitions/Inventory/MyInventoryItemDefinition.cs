/*
 * Defines an item that can sit in an inventory, with its physical values and tags. Init copies
 * these from the builder, fills defaults for omitted values and clamps Health and stack size. It
 * links the item both ways with each tag that resolves. GetObjectBuilder writes the values back
 * into a builder. The static helper resolves an id to either a tag or an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Data;
using VRage.Definitions.Engine;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Components;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Utils;
using VRageMath;
using VRage.Game.Entity;

namespace VRage.Definitions.Inventory
{
    [MyDefinitionGroup]
    [MyDefinitionType(typeof(MyObjectBuilder_InventoryItemDefinition))]
    [MyDependency(typeof(MyPhysicalMaterialDefinition))]
    [MyDependency(typeof(MyItemTagDefinition))]
    public class MyInventoryItemDefinition : MyVisualDefinitionBase
    {
        /// <summary>
        /// Stays null when the builder lists no tags. Holds only tags whose tag definition was
        /// found.
        /// </summary>
        public HashSet<MyStringHash> Tags;
        /// <summary>
        /// Defines the voxel size of this item type.
        /// </summary>
        public Vector3 Size;
        public float Volume { get { return Size.Volume; } }
        public float Mass;
        public int MaxStackAmount;
        public string[] Models;
        /// <summary>
        /// First entry of Models, or null when there are none.
        /// </summary>
        public string Model { get { return Models != null && Models.Length > 0 ? Models[0] : null; } }
        public MyStringHash PhysicalMaterial;
        public int Health;
        public bool GuiVisible { get; private set; }
        /// <summary>
        /// True whenever at least one model exists, including a single one.
        /// </summary>
        public bool HasModelVariants { get { return Models != null && Models.Length != 0; } }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var itemBuilder = (MyObjectBuilder_InventoryItemDefinition)builder;

            if (itemBuilder.Tags != null && itemBuilder.Tags.Count > 0)
            {
                Tags = new HashSet<MyStringHash>(MyStringHash.Comparer);
                foreach (var tag in itemBuilder.Tags)
                {
                    MyStringHash tagHash = MyStringHash.GetOrCompute(tag);
                    // Tag definitions must already be initialized, as the dependency attribute
                    // declares. Otherwise every tag would be reported missing.
                    MyItemTagDefinition tagDef = MyDefinitionManager.Get<MyItemTagDefinition>(tagHash);
                    if (tagDef == null)
                    {
                        // An unknown tag is logged and skipped instead of failing the whole item.
                        MyDefinitionBase.Log.Warning($"Item {Id} has a tag {tag}, but the tag definition was not found!");
                    }
                    else
                    {
                        Tags.Add(tagHash);
                        // Registers the item on the tag's own list, so a tag can enumerate its
                        // items without scanning all definitions.
                        tagDef.Items.Add(this);
                    }
                }
            }

            Mass = itemBuilder.Mass ?? 1;
            Models = itemBuilder.Models;
			// Omitted size defaults to a 0.25 cube on each axis.
			Size = itemBuilder.Size ?? new SerializableVector3(0.25f, 0.25f, 0.25f);
            PhysicalMaterial = MyStringHash.GetOrCompute(itemBuilder.PhysicalMaterial);
            // Zero or negative health becomes 1, e.g. -5 gives 1.
            Health = MathHelper.Clamp(itemBuilder.Health ?? 100, 1, int.MaxValue);
            GuiVisible = itemBuilder.GuiVisible ?? true;
            // Stack size is kept within 1 to 65535, e.g. 0 gives 1 and 100000 gives 65535.
            MaxStackAmount = MathHelper.Clamp(itemBuilder.MaxStackAmount ?? 1, 1, ushort.MaxValue);
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_InventoryItemDefinition)base.GetObjectBuilder();

            // Tags are added to whatever list the base builder provides, and only when this item
            // has any.
            if(Tags != null)
                ob.Tags.AddRange(Tags.Select(e => e.String));
			
            ob.Mass = Mass;
            ob.Models = Models;
            ob.Size = (SerializableVector3)Size;
            ob.PhysicalMaterial = PhysicalMaterial.ToString();
            ob.Health = Health;
            ob.MaxStackAmount = MaxStackAmount;

            return ob;
        }

        public static MyVisualDefinitionBase GetItemOrTagDefinition(MyDefinitionId id)
        {
            // Ids whose type is the tag builder type resolve to tags. Every other id is handed to
            // the inventory item adapter.
            if (id.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
            {
                return MyDefinitionManager.Get<MyItemTagDefinition>(id);
            }

            return MyInventoryItemAdapter.GetDefinition(id);
        }
    }
}
