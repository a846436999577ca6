/*
 * Defines a tool efficiency effect as the tools it applies to plus MultiplierValue entries for
 * overall use and for primary, secondary and tertiary actions. Each multiplier carries its own
 * style.
 */
using VRage.ObjectBuilders.Definitions;

using XmlElement = System.Xml.Serialization.XmlElementAttribute;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ToolEfficiencyEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        /// <summary>
        /// Each tool name is a separate AffectedTool element, with no wrapping array element.
        /// </summary>
        [XmlElement("AffectedTool")]
        public string[] AffectedTools;

        public MultiplierValue Multiplier;

        public MultiplierValue PrimaryActionMultiplier;

        public MultiplierValue SecondaryActionMultiplier;

        public MultiplierValue TertiaryActionMultiplier;
    }
}
