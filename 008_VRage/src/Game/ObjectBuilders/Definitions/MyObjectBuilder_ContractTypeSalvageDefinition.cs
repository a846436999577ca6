using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// Defines the settings for a contract of type salvage.
	/// </summary>
	
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ContractTypeSalvageDefinition : MyObjectBuilder_ContractTypeDefinition
	{
		/// <summary>
		/// The Range annotation allows 1000 to 20000000, and both defaults sit inside it. Neither
		/// XmlSerializer nor protobuf-net checks this range on load.
		/// </summary>
		[System.ComponentModel.DataAnnotations.Range(1000, 20000000)]
		[ProtoMember(1)]
		public double MinDistance = 8000.0;

		[System.ComponentModel.DataAnnotations.Range(1000, 20000000)]
		[ProtoMember(3)]
		public double MaxDistance = 2500000.0;

		[ProtoMember(5)]
		public float DistanceRewardMultiplier;

		/// <summary>
		/// The prefabs (grids) of a certain salvage type.
		/// </summary>
		[ProtoMember(7)]
		public MySerializableList<string> SpawnGroups;

		[ProtoMember(9)]
		public List<SerializableDefinitionId> SalvageItemIds;

		/// <summary>
		/// DefaultValue matches the initializer, so XmlSerializer leaves this field out while it
		/// still equals UNKN.
		/// </summary>
		[ProtoMember(15)]
		[DefaultValue("UNKN")]
		public string SpawnGridFactionTag = "UNKN";

		/// <summary>
		/// Maximum surface offset for planetary distance requirement (client-side filtering)
		/// </summary>
		[ProtoMember(17)]
		public double? MaxPlanetRange = null;
	}
}
