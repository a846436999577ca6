using VRage.ObjectBuilders.Definitions;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_MovementSpeedEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        /// <summary>
        /// Each multiplier stays null when the definition omits it.
        /// </summary>
        public MultiplierValue ForwardMultiplier;
        public MultiplierValue BackwardMultiplier;
        public MultiplierValue StrafingMultiplier;

        /// <summary>
        /// Nullable, so an omitted flag can be told apart from an explicit false.
        /// </summary>
        public bool? CanWalk;
        public bool? CanSprint;
        public bool? CanJump;
        public bool? CanCrouch;

        /// <summary>
        /// The character state key that must be supported in the current state to apply.
        /// </summary>
        public string SupportedState;
    }
}
