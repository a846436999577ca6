/*
 * Inventory item type that the attribute registers for MyObjectBuilder_SchematicItem. It adds no
 * members.
 */
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders;

namespace VRage.Inventory.Items
{
    [MyInventoryItemType(typeof(MyObjectBuilder_SchematicItem))]
    public class MyInventorySchematicItem : MyInventoryItem
    {}
}
