using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders;

namespace VRage.Game
{
	/// <summary>
	///     Object builder for <see cref="T:Sandbox.Game.AI.Navigation.IMyBotSteering" />.
	/// </summary>
	[MyObjectBuilderDefinition(null, null)]
	[ProtoContract]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public abstract class MyObjectBuilder_BotSteeringBase : MyObjectBuilder_Base
	{
		/// <summary>
		///     <see cref="P:Sandbox.Game.AI.Navigation.IMyBotSteering.Weight" />
		/// </summary>
		[ProtoMember(1)]
		public float Weight = 1f;
	}
}
