/*
 * Defines two targeting definitions. The base holds a targeting position and a distance that
 * defaults to 1. The character detector definition extends it with an interaction distance that
 * also defaults to 1, so it serializes all three fields.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Components;
using VRageMath;
using VRage.Serialization;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterDetectorComponentDefinition : MyObjectBuilder_TargetingComponentDefinition
	{
		public float InteractionDistance = 1;
	}

	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_TargetingComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		public SerializableVector3 TargetingPosition;
		public float TargetingDistance = 1;
	}
}
