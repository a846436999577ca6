using ProtoBuf;
using System.Xml.Serialization;
using VRage.Serialization;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
	/// <summary>
	/// Base definition for all items that can be used somehow.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_UsableItemDefinition : MyObjectBuilder_InventoryItemDefinition
	{
		/// <summary>
		/// Sound cue played when effects are applied
		/// </summary>
		[ProtoMember(14)]
		public string UseSound;
	}
}
