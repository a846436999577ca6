using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Components
{
	/// <summary>
	/// Service grid data for client.
	/// Sent by server after clicking grid in contract window.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ServiceGridData : MyObjectBuilder_ComponentBase
	{
		/// <summary>
		/// Name of the grid.
		/// </summary>
		[ProtoMember(1)]
		public string GridName;

		/// <summary>
		/// Owner name.
		/// </summary>
		[ProtoMember(2)]
		public string Owner;

		/// <summary>
		/// Is this a large grid?
		/// </summary>
		[ProtoMember(3)]
		public bool IsLargeGrid;

		/// <summary>
		/// Entity ID of the grid.
		/// </summary>
		[ProtoMember(5)]
		public long GridEntityId;

		/// <summary>
		/// Owner's identity ID.
		/// </summary>
		[ProtoMember(7)]
		public long OwnerIdentityId;
	}
}
