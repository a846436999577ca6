/*
 * Extends the agent definition with a bot's starting inventory, three optional integer timing
 * windows, and separate gear lists for idle and combat states.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_HumanoidBotDefinition : MyObjectBuilder_AgentDefinition
    {
        /// <summary>
        /// Each &lt;Item&gt; element adds one entry; with none, the list stays null.
        /// </summary>
        [XmlElement("Item")]
        public List<DefinitionTagId> InventoryItems;
        /// <summary>
        /// All three windows are nullable and stay null when omitted.
        /// </summary>
        public int? BaseAttackWindow;
        public int? AttackDecisionWindow;
        public int? BlockDelayWindow;

        /// <summary>
        /// Filled from repeated &lt;IdleEquipment&gt; elements, and CombatGear from
        /// &lt;CombatEquipment&gt;.
        /// </summary>
        [XmlElement("IdleEquipment")]
        public DefinitionTagId[] IdleGear;
        [XmlElement("CombatEquipment")]
        public DefinitionTagId[] CombatGear;
    }
}
