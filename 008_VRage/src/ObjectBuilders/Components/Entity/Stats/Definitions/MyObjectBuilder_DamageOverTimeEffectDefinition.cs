using VRage.ObjectBuilders.Definitions;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    /// <summary>
    /// An effect that does damage over time.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DamageOverTimeEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        /// <summary>
        /// The damage type ID of this DoT.
        /// </summary>
        public string DamageType;

        /// <summary>
        /// The interval at which damage is dealt.
        /// </summary>
        public TimeDefinition? Interval;

        /// <summary>
        /// The amount of damage dealt in the given interval.
        /// </summary>
        public float? Amount;

        /// <summary>
        /// The maximum amount of damage this effect can deal.
        /// </summary>
        public float? Limit;
    }
}
