/*
 * Adds to the camera component definition one XML-read string that names the head bone for the
 * first-person camera.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Camera
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_FirstPersonCameraComponentDefinition : MyObjectBuilder_CameraComponentDefinition
	{
		/// <summary>
		/// Has no initializer, so it stays null when the element is missing from the data.
		/// </summary>
		[Description("Name of the bone representing head. The 1st person camera will be attached to this bone.")]
		public string HeadBone;
	}
}
