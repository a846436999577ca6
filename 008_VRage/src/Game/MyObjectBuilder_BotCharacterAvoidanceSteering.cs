using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders;

namespace VRage.Game
{
	/// <summary>
	///     Object builder for <see cref="T:Sandbox.Game.AI.Navigation.MyBotCharacterAvoidanceSteering" />.
	/// </summary>
	[MyObjectBuilderDefinition(null, null)]
	[ProtoContract]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_BotCharacterAvoidanceSteering : MyObjectBuilder_BotSteeringBase
	{
		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotCharacterAvoidanceSteering._avoidSameFactionOnly" />
		/// </summary>
		[ProtoMember(1)]
		public bool AvoidSameFactionOnly = true;

		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotCharacterAvoidanceSteering._detectionRadius" />
		/// </summary>
		[ProtoMember(2)]
		public float DetectionRadius = 3f;

		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotCharacterAvoidanceSteering._smoothingRate" />
		/// </summary>
		[ProtoMember(3)]
		public float SmoothingRate = 0.15f;
	}
}
