/*
 * Holds settings for the third-person camera. These are a double-precision target offset in entity
 * space, a distance at which the body is moved or hidden, and a minimum and maximum distance from
 * the target. All are read from XML with the serializer assembly named in the attributes.
 */
using System.Xml.Serialization;
using VRage.Game;
using System.ComponentModel;

namespace VRage.ObjectBuilders.Definitions.Components.Camera
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ThirdPersonCameraComponentDefinition : MyObjectBuilder_CameraComponentDefinition
	{
		[Description("Default target offset in entity local space. Third person camera target can be offset from the entity position.")]
		public SerializableVector3D TargetOffset;
		
		[Description("Unsafe distance when the body should be moved/hidden, otherwise it would collide with the camera.")]
		public float UnsafeThreshold;

		/// <summary>
		/// Starts at the same 20 as MaxDistance, so when the data sets neither, the range is 20 to
		/// 20.
		/// </summary>
		[Description("Minimum camera distance from the target")]
		public float MinDistance = MAX_CAMERA_DISTANCE_DEFAULT;
		[Description("Maximum camera distance from the target")]
		public float MaxDistance = MAX_CAMERA_DISTANCE_DEFAULT;

		/// <summary>
		/// Private compile-time constant. It serves as the default for both distance fields above.
		/// </summary>
		const float MAX_CAMERA_DISTANCE_DEFAULT = 20.0f;
	}
}
