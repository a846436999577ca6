using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Components
{
	/// <summary>
	/// Salvage service quote result for client.
	/// Sent by server after scanning a grid.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_SalvageServiceQuote : MyObjectBuilder_ComponentBase
	{
		/// <summary>
		/// Name of the grid.
		/// </summary>
		[ProtoMember(1)]
		[Nullable]
		public string GridName;

		/// <summary>
		/// Is this a large grid?
		/// </summary>
		[ProtoMember(3)]
		public bool IsLargeGrid;

		/// <summary>
		/// Number of blocks on the grid.
		/// </summary>
		[ProtoMember(5)]
		public int NumberOfBlocks;

		/// <summary>
		/// Is the inventory empty?
		/// </summary>
		[ProtoMember(7)]
		public bool IsInventoryEmpty;

		/// <summary>
		/// Reputation bonus awarded.
		/// </summary>
		[ProtoMember(9)]
		public float ReputationBonus;

		/// <summary>
		/// Total offered amount in currency.
		/// </summary>
		[ProtoMember(11)]
		public long TotalOffered;

		/// <summary>
		/// Entity ID to track for result.
		/// </summary>
		[ProtoMember(13)]
		public long GridEntityId;

		/// <summary>
		/// True if the quote failed.
		/// </summary>
		[ProtoMember(15)]
		public bool Failed;
	}
}
