using System.ComponentModel;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions;

using XmlAttribute = System.Xml.Serialization.XmlAttributeAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    /// <summary>
    /// An effect that is consumed by the <see cref="MyEntityStatComponent"/>.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityEffectDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        /// <summary>
        /// Used as a nullable field, so an omitted sound stays null instead of becoming a default
        /// struct.
        /// </summary>
        public struct SoundEffect
        {
            [XmlAttributeAttribute]
            public bool RemoveOnDeactivate;

            /// <summary>
            /// The cue id is the element's text content, and RemoveOnDeactivate sits on the same
            /// element as an attribute.
            /// </summary>
            [XmlText]
            public string CueId;
        }

        public string Category;

        /// <summary>
        /// The duration of the effect.
        /// </summary>
        public TimeDefinition? Duration;

        /// <summary>
        /// Whether the effect is allowed to be cancelled by player request.
        /// </summary>
        public bool? IsCancellable;

        /// <summary>
        /// Whether the effect gets serialized and loaded on game reset.
        /// </summary>
        public bool? IsSerialized;

        /// <summary>
        /// Whether this effect should disappear upon game reset, regardless of whether it's serialized or not.
        /// </summary>
        public bool? LostOnReset;

        /// <summary>
        /// The event that gets raised when the effect gets activated.
        /// </summary>
        public string ActivationEvent;

        /// <summary>
        /// The event that gets raised when the effect gets deactivated.
        /// </summary>
        public string DeactivationEvent;

        /// <summary>
        /// Neutral is the zero value, so a non-nullable field of this type would default to it.
        /// </summary>
        public enum MyObjectBuilder_EffectType
        {
            Neutral,
            Positive,
            Negative
        }

        /// <summary>
        /// Nullable, so an omitted element can be told apart from an explicit Neutral.
        /// </summary>
        public MyObjectBuilder_EffectType? EffectType;

        /// <summary>
        /// Null when no activation sound is given.
        /// </summary>
        public SoundEffect? ActivationSound;

        public SoundEffect? DeactivationSound;

        public enum MyObjectBuilder_EffectActivationMode
        {
            /// <summary>
            /// Resets the duration to 0 if it was already active.
            /// </summary>
            ResetDuration,

            /// <summary>
            /// Ignores the request to activate and continue counting the duration as usual.
            /// </summary>
            Ignore
        }

        /// <summary>
        /// Null when unset. This is distinct from ResetDuration, which is the enum's zero value.
        /// </summary>
        public MyObjectBuilder_EffectActivationMode? ActivationMode;
    }
}
