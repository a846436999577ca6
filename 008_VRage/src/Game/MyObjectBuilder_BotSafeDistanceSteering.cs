using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders;

namespace VRage.Game
{
	/// <summary>
	///     Object builder for <see cref="T:Sandbox.Game.AI.Navigation.MyBotSafeDistanceSteering" />.
	/// </summary>
	[MyObjectBuilderDefinition(null, null)]
	[ProtoContract]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_BotSafeDistanceSteering : MyObjectBuilder_BotSteeringBase
	{
		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotSafeDistanceSteering._forwardDistance" />
		/// </summary>
		[ProtoMember(1)]
		public float ForwardDistance = 1.5f;

		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotSafeDistanceSteering._lateralDistance" />
		/// </summary>
		[ProtoMember(2)]
		public float LateralDistance = 0.85f;

		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotSafeDistanceSteering._heightOffset" />
		/// </summary>
		[ProtoMember(3)]
		public float HeightOffset = 0.25f;

		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotSafeDistanceSteering._correctionWeight" />
		/// </summary>
		[ProtoMember(4)]
		public float CorrectionWeight = 1.5f;

		/// <summary>
		///     <see cref="F:Sandbox.Game.AI.Navigation.MyBotSafeDistanceSteering._smoothingRate" />
		/// </summary>
		[ProtoMember(5)]
		public float SmoothingRate = 0.15f;
	}
}
