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
	/// Session component for grid-triggered contracts (GridHauling, SpaceScrap).
	/// Tracks pending trigger zones for shipwrecked grids.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_GridTriggeredContracts : MyObjectBuilder_SessionComponent
	{
		/// <summary>
		/// One pending trigger zone, keyed by GridEntityId. TriggerRadius has no initializer here,
		/// so it is 0 unless set, unlike the 500 default in ContractTriggerSettings.
		/// PendingTriggers may be null after load, because it is nullable with a null default.
		/// </summary>
		[ProtoContract]
		public class PendingTriggerEntry
		{
			/// <summary>
			/// The grid's entity ID that has the trigger zone.
			/// </summary>
			[ProtoMember(1)]
			public long GridEntityId;

			/// <summary>
			/// The contract type subtypeId (e.g., "GridHauling").
			/// </summary>
			[ProtoMember(3)]
			public string ContractSubtypeId;

			/// <summary>
			/// The trigger radius around the grid center.
			/// </summary>
			[ProtoMember(5)]
			public float TriggerRadius;

			/// <summary>
			/// The faction ID of the grid owner.
			/// </summary>
			[ProtoMember(7)]
			public long OwnerFactionId;
		}

		/// <summary>
		/// List of pending trigger zones from shipwrecked grids.
		/// </summary>
		[ProtoMember(1)]
		[System.ComponentModel.DefaultValue(null)]
		[Serialize(MyObjectFlags.Nullable)]
		public List<PendingTriggerEntry> PendingTriggers;
	}
}
