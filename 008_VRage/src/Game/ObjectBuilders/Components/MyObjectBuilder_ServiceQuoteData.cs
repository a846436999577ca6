using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Components
{
	/// <summary>
	/// Service quote result for client.
	/// Sent by server after player finishes grid strip.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ServiceQuoteData : MyObjectBuilder_ComponentBase
	{
		[ProtoMember(1)]
		public string GridName;

		[ProtoMember(2)]
		public bool IsLargeGrid;

		[ProtoMember(3)]
		public int TotalBlocks;

		[ProtoMember(4)]
		public int DamagedBlocks;

		[ProtoMember(5)]
		public float ReputationBonus;

		[ProtoMember(6)]
		public float TotalCost;

		/// <summary>
		/// Tags jump from 6 to 9. Keep GridEntityId on 9 so that data written with this layout
		/// still reads it.
		/// </summary>
		[ProtoMember(9)]
		public long GridEntityId;
	}
}
