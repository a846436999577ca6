using System.Xml.Serialization;
using VRageMath;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
	using System.ComponentModel;

	/// <summary>
	/// Base type for all items that can be equipped by the entity.
	/// Item used by the character that has positions in character slots.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_EquipmentItemDefinition : MyObjectBuilder_DurableItemDefinition
	{
		/// <summary>
		/// List of map with slots where the item can be placed.
		/// </summary>
		[XmlElement("Position")]
		public Position[] Positions;

		/// <summary>
		/// Animation action that is fired after equipping the item.
		/// </summary>
		[Description("Animation action that is fired after equipping the item.")]
		public string Animation;

		/// <summary>
		/// Transform to apply when the item is equipped.
		/// </summary>
		[Description("Transform to apply when the item is equipped.")]
		public MyPositionAndOrientation? EquippedTransform;

		/// <summary>
		/// Transform to apply in first person when the item is equipped.
		/// </summary>
		[Description("Transform to apply in first person when the item is equipped.")]
		public MyPositionAndOrientation? EquippedTransformFps;

		/// <summary>
		/// Transform to apply in first person when the item is equipped and character is crouching.
		/// </summary>
		[Description("Transform to apply in first person when the item is equipped and character is crouching.")]
		public MyPositionAndOrientation? EquippedTransformFpsCrouch;

		/// <summary>
		/// Mapping the model dummies to animation variables.
		/// </summary>
		[Description("Mapping the model dummies to animation variables.")]
		[XmlElement("DummyMapping")]
		public DummyMapping[] DummyMappings;

		/// <summary>
		/// Position/slot construct, defines in what slots the item can be placed and how to position it.
		/// </summary>
		public struct Position
		{
			/// <summary>
			/// List of slots where the item can be equipped.
			/// </summary>
			[XmlElement("Slot")]
			public string[] Slots;

			/// <summary>
			/// Constructor.
			/// </summary>
			public Position(string[] slots)
			{
				// Keeps the array reference as passed; a null array stays null and means no slots
				// were given.
				Slots = slots;
			}
		}

		/// <summary>
		/// Dummy mapping construct that defines how animation is bind on the dummies inside a model.
		/// </summary>
		public struct DummyMapping
		{
			/// <summary>
			/// Name of the dummy in the model.
			/// </summary>
			[XmlAttribute]
			public string Name;

			/// <summary>
			/// Name of the animation variable that the dummy should be mapped to.
			/// </summary>
			[XmlAttribute]
			public string AnimationVariable;

			/// <summary>
			/// Constructor.
			/// </summary>
			public DummyMapping(string name, string animationVariable)
			{
				// Both strings are stored as given, so a null or empty name is kept unchanged.
				Name = name;
				// The animation variable is paired with the dummy name by position in this
				// constructor, not by lookup.
				AnimationVariable = animationVariable;
			}
		}
	}
}
