/*
 * Empty XML-serializable camera component definition that the first-person and third-person camera
 * definitions extend.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Camera
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CameraComponentDefinition : MyObjectBuilder_MultiComponentDefinition
	{
	}
}
