using ProtoBuf;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// Session component definition for item-triggered contracts.
	/// Supports multiple contract options with weighted selection.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_SessionComponentItemTriggeredContractsDefinition : MyObjectBuilder_SessionComponentDefinition
	{
		/// <summary>
		/// One weighted contract option, tied to the item that can trigger it. Weight has no
		/// initializer, so an entry that leaves it out gets 0. Protobuf tags, not declaration
		/// order, fix the wire layout, so keep each ProtoMember number on its field.
		/// ContractEntries may be null, so readers must check it before use.
		/// </summary>
		[ProtoContract]
		public class ContractEntryData
		{
			/// <summary>
			/// The contract type subtypeId to spawn (e.g., "GridHauling").
			/// </summary>
			[ProtoMember(3)]
			public string ContractSubtypeId;

			/// <summary>
			/// The item subtypeId that can be placed to trigger this contract (e.g., "MyObjectBuilder_TreasureChest/DataCache2").
			/// </summary>
			[ProtoMember(5)]
			public string ItemSubtypeId;

			/// <summary>
			/// Weight for random selection. Higher weight = more likely to be selected.
			/// </summary>
			[ProtoMember(1)]
			public float Weight;
		}

		/// <summary>
		/// List of contract entries with their trigger items and weights.
		/// </summary>
		[ProtoMember(3)]
		[System.ComponentModel.DefaultValue(null)]
		[Serialize(MyObjectFlags.Nullable)]
		public List<ContractEntryData> ContractEntries;

		/// <summary>
		/// Chance for an item to be selected from available items to trigger a contract.
		/// 0.15 = 15% chance per item pickup to trigger a contract.
		/// </summary>
		[ProtoMember(1)]
		[System.ComponentModel.DefaultValue(0.15f)]
		public float SpawnChance = 0.15f;

		/// <summary>
		/// Whether enemy factions (war, zombie, aite) can place items to trigger contracts.
		/// </summary>
		[ProtoMember(5)]
		[System.ComponentModel.DefaultValue(false)]
		public bool AllowEnemyFactions = false;
	}
}
