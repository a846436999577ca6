/*
 * Lists the event names an event-bus proxy component definition supports, as repeated Event
 * elements.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Components;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ComponentEventBusProxyDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		[XmlElement("Event")]
		public string[] SupportedEvents;

	}
}
