using System.Xml.Serialization;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Definitions.Physics
{
	/// <summary>
	/// This is a base class for havok constraint definitions.
	/// </summary>
	[MyXmlSerializable]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_HavokConstraintDefinition : MyObjectBuilder_ConstraintDefinition
	{
		/// <summary>
		/// The maximum impulse that a constraint can apply linearly.
		/// </summary>
		public float? MaxLinearImpulse;
		/// <summary>
		/// The maximum impulse that a constraint can apply angularly.
		/// </summary>
		public float? MaxAngularImpulse;
	}
}
