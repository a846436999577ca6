/*
 * Saved movement state of a character: its movement state value, whether it is crouched, and its
 * head angle. The head angle is relative to the character's rotation, with pitch in x and yaw in
 * y.
 */
using ProtoBuf;
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CharacterMovementComponent : MyObjectBuilder_EntityComponent
    {
        [Description("Character state")]
        public MyCharacterMovementState MovementState;

        [Description("Character movement modifier: is character crouched.")]
        public bool MovementIsCrouched;

        [Description("Head (camera) local angle relative to character rotation, x is pitch, y is yaw.")]
        public SerializableVector2 HeadAngle;
    }
}
