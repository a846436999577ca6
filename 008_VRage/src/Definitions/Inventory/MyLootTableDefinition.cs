/*
 * Loads a loot table as an array of weighted rows plus a roll count, copied field by field from
 * the builder.
 */
using VRage;
using VRage.Game;
using VRage.Data;
using VRage.ModAPI;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace VRage.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_LootTableDefinition))]
    public class MyLootTableDefinition : MyDefinitionBase
    {
        /// <summary>
        /// One loot entry. ItemDefinition is null for an empty entry, which still carries a weight.
        /// </summary>
        public class Row
        {
            public MyDefinitionId? ItemDefinition { get; internal set; }
            public float Weight { get; internal set; }
            public bool IsUnique { get; internal set; }
            public bool AlwaysDrops { get; internal set; }
            public int Amount { get; internal set; }
        }

        /// <summary>
        /// Null when the builder has no rows, never an empty array.
        /// </summary>
        public Row[] LootTable { get; internal set; }
        public int Rolls { get; internal set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var lootBuilder = (MyObjectBuilder_LootTableDefinition)builder;
            // Copied unchecked, so zero or negative counts pass through unchanged.
            Rolls = lootBuilder.Rolls;
            // Reset first so a re-initialization without rows does not keep an earlier table.
            LootTable = null;

            if (lootBuilder.LootTable != null && lootBuilder.LootTable.Count > 0)
            {
                // Rows keep the builder's order, one for one, including empty ones.
                LootTable = new Row[lootBuilder.LootTable.Count];
                for (int i = 0; i < lootBuilder.LootTable.Count; i++)
                {
                    var lootRow = lootBuilder.LootTable[i];
                    var row = new Row();

                    if (!lootRow.IsEmpty)
                    {
                        // Left unset for empty rows, so the nullable id marks a row that yields
                        // nothing.
                        row.ItemDefinition = (MyDefinitionId)lootRow.DefinitionId;
                    }

                    row.Weight = lootRow.Weight;
                    row.IsUnique = lootRow.IsUnique;
                    row.AlwaysDrops = lootRow.AlwaysDrops;
                    row.Amount = lootRow.Amount;

                    LootTable[i] = row;
                }
            }
        }
    }
}
