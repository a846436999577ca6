using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Components
{
	/// <summary>
	/// Session component for item-triggered contracts spawned from treasure chests.
	/// Tracks items that trigger contracts when picked up.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ItemTriggeredContracts : MyObjectBuilder_SessionComponent
	{
		/// <summary>
		/// One item that can start a contract when picked up. PackageUniqueId is what matches
		/// inventory items across server restarts, so each entry needs its own value set when it is
		/// created. SpawnedItems may be null after load, because it is nullable with a null
		/// default.
		/// </summary>
		[ProtoContract]
		public class SpawnedItemEntry
		{
			/// <summary>
			/// The grid's entity ID that has the item.
			/// </summary>
			[ProtoMember(1)]
			public long GridEntityId;

			/// <summary>
			/// The contract type subtypeId to trigger (e.g., "GridHauling").
			/// </summary>
			[ProtoMember(3)]
			public string ContractSubtypeId;

			/// <summary>
			/// The item subtypeId that triggers the contract (e.g., "MyObjectBuilder_TreasureChest/DataCache2").
			/// </summary>
			[ProtoMember(5)]
			public string ItemSubtypeId;

			/// <summary>
			/// The faction ID of the grid owner when spawned.
			/// </summary>
			[ProtoMember(7)]
			public long OwnerFactionId;

			/// <summary>
			/// Unique GUID for this item, used to match inventory items across server restarts.
			/// </summary>
			[ProtoMember(9)]
			public Guid PackageUniqueId;
		}

		/// <summary>
		/// List of items that trigger contracts when picked up.
		/// </summary>
		[ProtoMember(1)]
		[System.ComponentModel.DefaultValue(null)]
		[Serialize(MyObjectFlags.Nullable)]
		public List<SpawnedItemEntry> SpawnedItems;
	}
}
