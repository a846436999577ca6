using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders;

namespace VRage.Game
{
	/// <summary>
	///     Object builder for <see cref="T:Sandbox.Game.AI.Navigation.MyBotForwardCollisionAvoidanceSteering" />.
	/// </summary>
	[MyObjectBuilderDefinition(null, null)]
	[ProtoContract]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_BotForwardCollisionAvoidanceSteering : MyObjectBuilder_BotSteeringBase
	{
	}
}
