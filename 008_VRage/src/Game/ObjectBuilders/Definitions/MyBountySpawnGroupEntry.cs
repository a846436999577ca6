using ProtoBuf;
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// A spawn group that can be used as bounty target, with its reward multiplier.
	/// </summary>
	[ProtoContract]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyBountySpawnGroupEntry
	{
		/// <summary>
		/// The spawn group of the target.
		/// </summary>
		[ProtoMember(1)]
		public SerializableDefinitionId SpawnGroup;

		/// <summary>
		/// Reward multiplier applied when this spawn group is selected.
		/// </summary>
		[ProtoMember(3)]
		[DefaultValue(1f)]
		[XmlAttribute]
		public float RewardMultiplier = 1f;
	}
}
