using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
	/// <summary>
	/// Component that can be placed on any entity to allow a character to climb it like a ladder
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterLadderComponent : MyObjectBuilder_ComponentBase
	{
		/// <summary>
		/// Entity ID of the ladder the character is attached to
		/// </summary>
		[ProtoMember(1)]
		[Serialize(MyObjectFlags.Nullable)]
		public long? LadderId;

		/// <summary>
		/// Current ladder information
		/// </summary>
		[ProtoMember(2)]
		[Serialize(MyObjectFlags.Nullable)]
		public MyObjectBuilder_Character.LadderInfo? LadderInfo;

		/// <summary>
		/// Enable jetpack when leaving ladder (only non default value which is serialized)
		/// </summary>
		[ProtoMember(3)]
		public bool EnableJetpackOnExit = false;
	}
}
