using System.Xml.Serialization;
using VRage.Library.Utils;
using VRage.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    /// <summary>
    /// An effect that changes the FOV.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_FOVEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        /// <summary>
        /// The FOV multiplier to use for first person.
        /// </summary>
        public float? FirstPersonFOVMultiplier;

        /// <summary>
        /// The FOV multiplier to use for third person.
        /// </summary>
        public float? ThirdPersonFOVMultiplier;

        /// <summary>
        /// The intro and outro settings each pair an interpolation with a duration. Any of them,
        /// like the multipliers above, can be left null on its own.
        /// </summary>
        public InterpolationMethod? IntroInterpolation;
        public TimeDefinition? IntroDuration;

        public InterpolationMethod? OutroInterpolation;
        public TimeDefinition? OutroDuration;
    }
}
