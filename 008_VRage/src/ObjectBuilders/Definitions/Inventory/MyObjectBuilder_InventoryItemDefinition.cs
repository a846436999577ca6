using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilder.Merging;
using VRage.Serialization;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
	/// <summary>
	/// Base type for all items that contained in inventories.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_InventoryItemDefinition : MyObjectBuilder_VisualDefinitionBase
	{
		/// <summary>
		/// Mass of the item.
		/// </summary>
		public float? Mass;

		/// <summary>
		/// Size of the item's slot in grid-selection panel units.
		/// </summary>
		public SerializableVector3? Size;

		/// <summary>
		/// Maximum size of stack in which this item can be placed into inventory.
		/// </summary>
		public int? MaxStackAmount;

		/// <summary>
		/// Model reference of item.
		/// </summary>
		[XmlElement("Model")]
		public string[] Models;

		/// <summary>
		/// Physical material this item has
		/// </summary>
		public string PhysicalMaterial;

		/// <summary>
		/// Health of the item.
		/// </summary>
		public int? Health;

		/// <summary>
		/// May this item be seen on groups or GUI lists.
		/// </summary>
		public bool? GuiVisible;

		/// <summary>
		/// The item tags.
		/// </summary>
		[XmlElement("Tag")]
		public MyMergingList<string> Tags = new MyMergingList<string>();
	}
}
