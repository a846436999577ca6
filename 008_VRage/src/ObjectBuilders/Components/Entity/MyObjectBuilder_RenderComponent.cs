using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Entity
{
	/// <summary>
	/// Base for rendering component.
	/// </summary>
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_RenderComponent : MyObjectBuilder_EntityComponent
    {
    }
}
