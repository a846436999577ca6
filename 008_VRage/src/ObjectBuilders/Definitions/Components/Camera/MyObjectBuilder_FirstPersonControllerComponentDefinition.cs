/*
 * Empty XML-serializable entity component definition for a first-person controller. It adds no
 * fields to its base.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Camera
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_FirstPersonControllerComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
	}
}
