/*
 * Links an item or item tag to two lists of effect operations, one for equipping and one for
 * unequipping. Each list is read from repeated elements.
 */
using System.Xml.Serialization;
using VRage;
using VRage.Game;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.ObjectBuilders.Definitions.ItemModifiers;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EquipmentItemEffectDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// A DefinitionTagId, so it may refer to a single item or to a tag.
        /// </summary>
        public DefinitionTagId Item;

        /// <summary>
        /// Each &lt;EquipEffect&gt; element adds one operation; with none, the array stays null.
        /// </summary>
        [XmlElement("EquipEffect")]
        public SerializableEffectOperation[] EquipEffects;

        /// <summary>
        /// Filled from repeated &lt;UnequipEffect&gt; elements in the same way.
        /// </summary>
        [XmlElement("UnequipEffect")]
        public SerializableEffectOperation[] UnequipEffects;
    }
}
