using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Definitions.Components.Character
{
	/// <summary>
	/// Adds no fields to the physics body definition.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_RagdollPhysicsDefinition : MyObjectBuilder_PhysicsBodyComponentDefinition
	{
	}

	/// <summary>
	/// Every field except FrictionSpeedSqCoeff defaults to 0 when the element is absent, and
	/// FrictionSpeedSqCoeff defaults to 0.01.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterPhysicsDefinition : MyObjectBuilder_PhysicsBodyComponentDefinition
	{
		/// <summary>
		/// Mass of character in kg.
		/// </summary>
		public float Mass;
		/// <summary>
		/// The maximum magnitude of delta velocity that can be applied to the body per one simulation step in one second.
		/// </summary>
		public float MaxImpulse;
		/// <summary>
		/// The maximum force that can be applied to an object.
		/// </summary>
		public float MaxForce;
		/// <summary>
		/// Maximum difference in speed between character and supporting physics object.
		/// </summary>
		public float MaxSpeedRelativeToShip;
		/// <summary>
		/// Maximum switch of the surface in degrees that corresponds to a 'falling' state.
		/// </summary>
		public float MaxSlope;
		/// <summary>
		/// Flag if we should use custom support detection or not.
		/// </summary>
		public bool UseCustomSupport;
		/// <summary>
		/// Character width.
		/// </summary>
		public float CharacterWidth;
		/// <summary>
		/// Character height.
		/// </summary>
		public float CharacterHeight;
		/// <summary>
		/// Character height in crouch mode.
		/// </summary>
		public float CharacterCrouchHeight;
		/// <summary>
		/// Velocity squared coefficient used to determine if character should lay down usde for friction applying.
		/// </summary>
		public float FrictionSpeedSqCoeff = 0.01f;
	}
}
