using VRage.Game;
using VRage.Serialization.Xml;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions.Physics
{
	/// <summary>
	/// This is a base class for all constraint definitions.
	/// </summary>
	[MyXmlSerializable]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ConstraintDefinition : MyObjectBuilder_DefinitionBase
	{
	}
}
