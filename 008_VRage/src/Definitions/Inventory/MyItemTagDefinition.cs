/*
 * Defines a named item tag whose Items list collects every inventory item that declares it. Items
 * register themselves during their own Init.
 */
using VRage;
using VRage.Game;
using VRage.Data;
using VRage.Game.Definitions;
using VRage.ModAPI;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace VRage.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_ItemTagDefinition))]
    public class MyItemTagDefinition : MyVisualDefinitionBase
    {
        public List<MyInventoryItemDefinition> Items { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            // Init replaces the list, so it must run before any item that references the tag is
            // initialized, or those registrations are lost.
            Items = new List<MyInventoryItemDefinition>();
        }
    }
}
