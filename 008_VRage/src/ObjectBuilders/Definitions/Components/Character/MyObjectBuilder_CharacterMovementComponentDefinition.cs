/*
 * Definition data for character movement: slope, jump and timeout tuning with defaults, optional
 * speeds per gait and optional stamina costs. It also sets the jump event and rotation options,
 * plus a table that maps voxel or physical materials to landing effects.
 * MaterialToLandingEffect.ToString joins both material lists into a readable summary.
 */
using ProtoBuf;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Character
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CharacterMovementComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        /// <summary>
        /// These initializers apply whenever the definition XML omits the element. The nullable
        /// fields below stay null instead, so a missing value stays distinct from zero.
        /// </summary>
        public float MaxSlope = 60f;
        public float JumpForce = 1.1f;
        public float JumpForceForward = 0.25f;

        public int SlopeDetectedTimeout = 8;

        public SerializableMovementSpeed? SprintSpeed;
        public SerializableMovementSpeed? RunSpeed;
        public SerializableMovementSpeed? WalkSpeed;
        public SerializableMovementSpeed? CrouchSpeed;

        public float? StaminaRequiredSprintStart;
        public float? StaminaRequiredRunStart;
        public float? StaminaCostJump;

        public string JumpEvent;
        public MyEnumCharacterRotationToSupport RotationToSupport;
        public bool RequireJumpConfirmation;

        /// <summary>
        /// Each table row is written as an Entry element inside a MaterialToLandingEffects wrapper
        /// element.
        /// </summary>
        [XmlArrayItem("Entry")]
        public MaterialToLandingEffect[] MaterialToLandingEffects;

        public struct MaterialToLandingEffect
        {
            /// <summary>
            /// No wrapper element is used, so each VoxelMaterial element adds one name to the
            /// array. PhysicalMaterial and LandingEffect entries work the same way.
            /// </summary>
            [XmlElement("VoxelMaterial")]
            public string[] VoxelMaterial;

            [XmlElement("PhysicalMaterial")]
            public string[] PhysicalMaterials;

            [XmlElement("LandingEffect")]
            public LandingEffect[] LandingEffects;

            public override string ToString()
            {
                // Joins the voxel names and then the physical names, skipping a null array and
                // putting a comma before every name except the first. For example, voxel {a},
                // physical {b, c} and two effects give "(a, b, c Effects count: 2)".
                StringBuilder result = new StringBuilder("");
                if(VoxelMaterial != null)
                    foreach (var material in VoxelMaterial){
                        if (result.Length > 0) result.Append(", ");
                        result.Append(material);
                    }
                if(PhysicalMaterials != null)
                    foreach (var material in PhysicalMaterials)
                    {
                        if (result.Length > 0) result.Append(", ");
                        result.Append(material);
                    }
                return "("+result+" Effects count: "+LandingEffects.Length+")";
            }
        }

        public struct LandingEffect
        {
            /// <summary>
            /// EventName and LandingTrigger are written as XML attributes of each LandingEffect
            /// element.
            /// </summary>
            [XmlAttribute]
            public string EventName;

            [XmlAttribute]
            public LandingTrigger LandingTrigger;
        }
    }
}
