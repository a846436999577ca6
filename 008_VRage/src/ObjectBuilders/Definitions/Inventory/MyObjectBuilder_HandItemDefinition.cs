using System.Xml.Serialization;
using ProtoBuf;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
	/// <summary>
	/// Item that can be held in character's hands and is used somehow.
	/// The item has only one place in the character. Hand slot.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_HandItemDefinition : MyObjectBuilder_EquipmentItemDefinition
	{
		/// <summary>
		/// Order and type of the behaviors that this item supports.
		/// </summary>
		[XmlElement("Behavior")]
		public MyObjectBuilder_HandItemDefinition.Behavior[] Behaviors;

		/// <summary>
		/// Same element type as Behaviors, so each entry carries its own Order and BehaviorId.
		/// </summary>
		[XmlElement("StanceToBehavior")]
		public MyObjectBuilder_HandItemDefinition.Behavior[] StanceToBehaviors;

		/// <summary>
		/// Nullable so an unset value can be told apart from an explicit false.
		/// </summary>
		public bool? AllowEmotes;

		/// <summary>
		/// Construct of one subtype of behavior and its priority.
		/// </summary>
		public struct Behavior
		{
			/// <summary>
			/// Priority number of this behavior. From the highest priority to the lowest.
			/// If at the time of request to initialization the behavior has conflict with some already initialized
			/// behavior by default will be skipped in the list of behavior that proposed to use.
			/// </summary>
			public int? Order;

			/// <summary>
			/// Definition Id of the behavior object.
			/// </summary>
			public SerializableDefinitionId BehaviorId;
		}
	}
}
