using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Components.Contracts
{
	/// <summary>
	/// Condition object builder for contracts related to hauling and transportation.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ContractConditionDeliverGrid : MyObjectBuilder_ContractCondition
	{

	}
}
