/*
 * Flight tuning read from XML. The defaults are a maximum speed of 100, an acceleration of 1, a
 * rotation speed factor of 0.6 and a slowdown factor of 0.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_FlightComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		public float SlowdownFactor;
		public float MaximumSpeed = 100;
		public float Acceleration = 1;
		public float RotationSpeedFactor = 0.6f;
	}
}
