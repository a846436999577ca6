/*
 * Defines character movement settings: sprint, run, walk and crouch speeds as a small
 * three-component struct, stamina thresholds and costs, jump force, ground rotation, and landing
 * effects per material. Init copies plain values straight from the builder and substitutes
 * built-in speeds when a speed is missing. It leaves the nullable stamina values untouched when
 * the builder has none. Each landing effect entry is expanded so that every resolved material maps
 * to that entry's trigger-to-event table. Voxel materials are keyed by index and physical
 * materials by subtype.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.ObjectBuilders.Definitions.Components.Character;
using VRage.Utils;
using VRage.Components;
using VRage.Definitions.Engine;

namespace VRage.Definitions.Components.Character
{
	/// <summary>
	/// Movement speed.
	/// </summary>
	public struct MyMovementSpeed
	{
		/// <summary>
		/// Forward, backward and strafing convert to and from Vector3 as X, Y and Z in that order,
		/// so a round trip keeps every value.
		/// </summary>
		public float Forward, Backward, Strafing;

		public MyMovementSpeed(float forward, float backward, float strafing)
		{
			Forward = forward;
			Backward = backward;
			Strafing = strafing;
		}

		public static implicit operator MyMovementSpeed(SerializableMovementSpeed ob)
		{
			return new MyMovementSpeed
			{
				Forward = ob.Forward,
				Backward = ob.Backward,
				Strafing = ob.Strafing,
			};
		}

		/// <summary>
		/// Linear interpolation per component with no clamping. A value of 0 gives from and 1 gives
		/// to; 0.5 between a Forward of 2 and 4 gives 3. Values outside 0..1 extrapolate.
		/// </summary>
		public static MyMovementSpeed Lerp(float value, MyMovementSpeed from, MyMovementSpeed to)
		{
			return new MyMovementSpeed
			{
				Forward = from.Forward + (to.Forward - from.Forward) * value,
				Backward = from.Backward + (to.Backward - from.Backward) * value,
				Strafing = from.Strafing + (to.Strafing - from.Strafing) * value,
			};
		}
		/// <summary>
		/// Scales all three components alike; the float-first overload below gives the same result.
		/// </summary>
		public static MyMovementSpeed operator *(MyMovementSpeed value, float scaleFactor)
		{
			MyMovementSpeed speed;
			speed.Forward = value.Forward * scaleFactor;
			speed.Backward = value.Backward * scaleFactor;
			speed.Strafing = value.Strafing * scaleFactor;
			return speed;
		}

		public static MyMovementSpeed operator *(float scaleFactor, MyMovementSpeed value)
		{
			MyMovementSpeed speed;
			speed.Forward = value.Forward * scaleFactor;
			speed.Backward = value.Backward * scaleFactor;
			speed.Strafing = value.Strafing * scaleFactor;
			return speed;
		}

		public static implicit operator VRageMath.Vector3(MyMovementSpeed speed)
		{
			return new VRageMath.Vector3(speed.Forward, speed.Backward, speed.Strafing);
		}

		public static implicit operator MyMovementSpeed(VRageMath.Vector3 speed)
		{
			return new MyMovementSpeed(speed.X, speed.Y, speed.Z);
		}
	}

	[MyDefinitionType(typeof(MyObjectBuilder_CharacterMovementComponentDefinition))]
	[MyDependency(typeof(MyVoxelMaterialDefinition), Recursive = true)]
	[MyDependency(typeof(MyPhysicalMaterialDefinition), Recursive = true)]
	public class MyCharacterMovementComponentDefinition : MyEntityComponentDefinition
	{
		/// <summary>
		/// Maximum slope the player can go
		/// </summary>
		public float MaxSlope;

		/// <summary>
		/// Assigned on every Init, either from the builder or from the fallback speeds there.
		/// </summary>
		public MyMovementSpeed SprintSpeed { get; private set; }
		public MyMovementSpeed RunSpeed { get; private set; }
		public MyMovementSpeed WalkSpeed { get; private set; }
		public MyMovementSpeed CrouchSpeed { get; private set; }

		/// <summary>
		/// Stays null unless a builder supplies a value, since Init only assigns when one is
		/// present.
		/// </summary>
		public float? StaminaRequiredSprintStart { get; private set; }

		public float? StaminaRequiredRunStart { get; private set; }

		public float JumpForce;

		public float JumpForceForward; // AKA Forward boost

		public float? StaminaCostJump { get; private set; }
		public string JumpEvent { get; private set; }

		/// <summary>
		/// Rotation material constraint on ground
		/// </summary>
		public MyEnumCharacterRotationToSupport RotationToSupport;

		/// <summary>
		/// LandingEffects for specific materials. The key is the index of <see cref="MyVoxelMaterialDefinition"/>
		/// </summary>
		public Dictionary<byte, Dictionary<LandingTrigger, string>> VoxelMaterialToEffect = new Dictionary<byte, Dictionary<LandingTrigger, string>>();

		/// <summary>
		/// LandingEffects for specific physics materials. The key is the subtype name of <see cref="MyPhysicalMaterialDefinition"/>
		/// </summary>
		public Dictionary<MyStringHash, Dictionary<LandingTrigger, string>> PhysicsMaterialToEffect = new Dictionary<MyStringHash, Dictionary<LandingTrigger, string>>();

		/// <summary>
		/// Defines if a jump confirmation is required. 
		/// If disabled, the character will get off the ground on each jump.
		/// If enabled, the character will start jumping only if some collision was detected.
		/// This does not influence x/y fall speed loose on ground by too fast slope change.
		/// </summary>
		public bool RequireJumpConfirmation;

		/// <summary>
		/// Timeout to detect slope as down-slope (in frames). Timeout resets if slopes up.
		/// </summary>
		public int SlopeDetectedTimeout;

		protected override void Init(MyObjectBuilder_DefinitionBase objectBuilder)
		{
			var ob = (MyObjectBuilder_CharacterMovementComponentDefinition)objectBuilder;
			base.Init(ob);

			MaxSlope = ob.MaxSlope;

			// A missing sprint speed becomes 7 forward with zero backward and strafing speed.
			if (ob.SprintSpeed != null)
				SprintSpeed = ob.SprintSpeed.Value;
			else
				SprintSpeed = new MyMovementSpeed(7f, 0f, 0f);

			if (ob.RunSpeed != null)
				RunSpeed = ob.RunSpeed.Value;
			else
				RunSpeed = new MyMovementSpeed(4.3f, 3.55f, 3.25f);

			if (ob.WalkSpeed != null)
				WalkSpeed = ob.WalkSpeed.Value;
			else
				WalkSpeed = new MyMovementSpeed(1.8f, 1.6f, 1.45f);

			if (ob.CrouchSpeed != null)
				CrouchSpeed = ob.CrouchSpeed.Value;
			else
				CrouchSpeed = new MyMovementSpeed(1.3f, 0.9f, 0.9f);

			// There is no else branch, so when the builder has no value the property keeps
			// whatever it held before, which is null on a fresh instance.
			if (ob.StaminaRequiredSprintStart != null)
				StaminaRequiredSprintStart = ob.StaminaRequiredSprintStart.Value;

			if (ob.StaminaRequiredRunStart != null)
				StaminaRequiredRunStart = ob.StaminaRequiredRunStart.Value;

			JumpForce = ob.JumpForce;

			JumpForceForward = ob.JumpForceForward;

			if (ob.StaminaCostJump.HasValue)
				StaminaCostJump = ob.StaminaCostJump.Value;

			JumpEvent = ob.JumpEvent;

			RotationToSupport = ob.RotationToSupport;

			RequireJumpConfirmation = ob.RequireJumpConfirmation;

			SlopeDetectedTimeout = ob.SlopeDetectedTimeout;

			if (ob.MaterialToLandingEffects != null)
			{
				foreach (var cat in ob.MaterialToLandingEffects)
				{
					// An entry needs landing effects and at least one material list. Otherwise it
					// is logged and skipped.
					if (cat.LandingEffects == null || (cat.VoxelMaterial == null && cat.PhysicalMaterials == null))
					{
						MyLog.Default.Warning("Step effect without step effects or materials. It will be ignored.");
						continue;
					}
					// One table is built per entry and shared by every material that entry lists.
					// A trigger repeated within the entry makes Add throw.
					var effect = new Dictionary<LandingTrigger, string>(cat.LandingEffects.Length);
					foreach (var stepEffect in cat.LandingEffects)
						effect.Add(stepEffect.LandingTrigger, stepEffect.EventName);

					if (cat.VoxelMaterial != null)
					{
						foreach (var material in cat.VoxelMaterial)
						{
							var materialDef = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(material, false);
							// A missing definition or an index of 255 is logged, and that material
							// is skipped.
							if (materialDef == null || materialDef.Index == 255)
							{
								MyLog.Default.Error("Cannot find voxel material {0}", material);
								continue;
							}
							// Add throws if the same voxel index was already mapped by this or an
							// earlier entry. The dictionaries are not cleared at the start of
							// Init.
							VoxelMaterialToEffect.Add(materialDef.Index, effect);
						}
					}

					if (cat.PhysicalMaterials != null)
					{
						foreach (var material in cat.PhysicalMaterials)
						{
							var materialDef = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(material, false);
							if (materialDef == null)
							{
								MyLog.Default.Error("Cannot find physical material {0}", material);
								continue;
							}
							// Keyed by the physical material's subtype hash. A subtype mapped
							// twice also makes Add throw.
							PhysicsMaterialToEffect.Add(materialDef.Id.SubtypeId, effect);
						}
					}
				}
			}
		}
	}
}
