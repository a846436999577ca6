/*
 * Holds settings for the third-person controller. These are single-precision target offsets at the
 * two distance ends, a capsule that forces minimum distance, and a scroll offset. It also has
 * smoothing coefficients for zoom, yaw, pitch and accumulated yaw, an accumulated-yaw offset
 * factor and a camera sphere radius. Fields with initializers keep those defaults when their XML
 * element is absent.
 */
using System.Xml.Serialization;
using VRage.Game;
using System.ComponentModel;

namespace VRage.ObjectBuilders.Definitions.Components.Camera
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ThirdPersonControllerComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// Single-precision, unlike the double-precision TargetOffset of the third-person camera
		/// definition.
		/// </summary>
		[Description("Target offset on minimum camera distance.")]
		public SerializableVector3 TargetOffsetMinDist;
		[Description("Target offset on maximum camera distance.")]
		public SerializableVector3 TargetOffsetMaxDist;
		[Description("Capsule area that will force the camera to minimum distance.")]
		public MyObjectBuilder_ThirdPersonUnsafeCapsule UnsafeCapsule;
		[Description("Offset added to minimum distance. Min distance + scroll offset = minimum controllable distance of camera.")]
		public float MinScrollOffset;

		/// <summary>
		/// The default of 0.4 sits between the two ends of the stated 0 to 1 range.
		/// </summary>
		[Description("Exponential filtering coeff of user input: zoom. [0..1, 0=no effect, 1=instant effect]")]
		public float SmoothingZoomCoeff = 0.4f;
		[Description("Exponential filtering coeff of user input: yaw. [0..1, 0=no effect, 1=instant effect]")]
		public float SmoothingYawCoeff = 0.7f;
		[Description("Exponential filtering coeff of user input: pitch. [0..1, 0=no effect, 1=instant effect]")]
		public float SmoothingPitchCoeff = 0.2f;
		[Description("Exponential filtering coeff of character rotation input: accumulated yaw. [0..1, 0=no effect, 1=accumulated yaw does not diminish]")]
		public float SmoothingAccYawCoeff = 0.75f;

		/// <summary>
		/// Unlike the smoothing coefficients, it is not limited to 0 to 1.
		/// </summary>
		[Description("Coeff describing the influence of accumulated yaw on horizontal frame offset. [any number]")]
		public float OffsetAccYawCoeff = 0.4774f;
		
		/// <summary>
		/// The default radius is 0.2.
		/// </summary>
		[Description("The camera size represented by sphere radius.")]
		public float CameraRadius = 0.2f;
	}
}
