/*
 * Holds state machine data for an entity. Named states sit inside a States element, each state
 * lists the names it can move to as Transition elements, and one state name is marked as the
 * initial one.
 */
using VRage.Game;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_EntityStateComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		public class StateDefinition
		{
			[XmlAttribute("Name")]
			public string Name = string.Empty;

			[XmlElement("Transition")]
			public string[] Transitions;
		}

		[XmlArrayItem("State")]
		public StateDefinition[] States;

		public string InitialState;
	}
}
