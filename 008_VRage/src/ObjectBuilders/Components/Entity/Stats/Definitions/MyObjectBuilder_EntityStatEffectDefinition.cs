using VRage.ObjectBuilders.Definitions;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    /// <summary>
    /// An effect to modify a specific stat.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStatEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        /// <summary>
        /// The ID of the stat to modify.
        /// </summary>
        public string Stat;

        /// <summary>
        /// Whether taking damage will cancel the effect.
        /// </summary>
        public bool? CancelOnDamage;

        ///<summary>
        /// How much of the stat is regenerated every second.
        /// </summary>
        public float? RegenPerSecond;

        ///<summary>
        /// How much of the stat should be regenerated during the time of the effect.
        /// </summary>
        public float? TotalRegen;

        ///<summary>
        /// The maximum amount of stat that can be regenerated before the regeneration stops. 
        /// </summary>
        public float? RegenLimit;

        #region Stats to add/subtract

        /// <summary>
        /// Nullable, so an omitted value can be told apart from an explicit zero.
        /// </summary>
        public float? AddedValue;

        /// <summary>
        /// Each bound pairs a float value with an integer multiplier. Both stay null when the XML
        /// omits them.
        /// </summary>
        public float? MinimumValue;
        public int? MinimumMultiplier;

        public float? MaximumValue;
        public int? MaximumMultiplier;

        #endregion
    }
}
