using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilder.Merging;

namespace VRage.ObjectBuilders.Definitions.Components
{
	using System.ComponentModel;

	/// <summary>
	/// Definition of the entity equipment component.
	/// The definition contains all the informations needed to determine where and how can the entity equip items.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_EntityEquipmentComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// Slot construct definition.
		/// Holds all informations about the particular equipment slot.
		/// </summary>
		public struct Slot
		{
			/// <summary>
			/// Name of the slot.
			/// Identifies the slot unitly in the context of an entity and is used as a reference for the equipment.
			/// </summary>
			[XmlAttribute]
			public string Name;

			/// <summary>
			/// An attachment point where the slot is located on the character.
			/// Currently, the argument is treated as a bone name to which the equipment will be attached to.
			/// </summary>
			[XmlAttribute]
			[Description("Which element of the entity to attach to, this is resolved by the equipment component and for entityes with skeleton it will be abone name.")]
			public string Attachment;

			/// <summary>
			/// Animation function called to equip an item to this slot.
			/// </summary>
			[XmlAttribute]
			[Description("Animation action fired when equipping an item to this slot.")]
			public string AnimationEquip;

			/// <summary>
			/// Animation function called when unequipping an item from this slot.
			/// </summary>
			[XmlAttribute]
			[Description("Animation action fired when unequipping an item from this slot.")]
			public string AnimationUnequip;

			/// <summary>
			/// What animation action should play when this slot is empty and is used for picking up objects.
			/// </summary>
			[XmlAttribute]
			[Description("Animation action fired when this slot is empty and is used for picking up objects.")]
			public string AnimationPickup;

			/// <summary>
			/// Constructor of the object.
			/// </summary>
			public Slot(string name, string attachment, string animationEquip, string animationUnequip, string animationPickup)
			{
				Name = name;
				Attachment = attachment;
				AnimationEquip = animationEquip;
				AnimationUnequip = animationUnequip;
				AnimationPickup = animationPickup;
			}

			/// <summary>
			/// Slots are equal when their names are equal.
			/// </summary>
			public bool Equals(Slot other)
			{
				// Compares by Name only, so two slots with the same name and different animations
				// count as equal.
				return string.Equals(Name, other.Name);
			}

			/// <inheritdoc/>
			public override bool Equals(object obj)
			{
				// A null object is never equal to a slot.
				if (obj == null)
					return false;

				// A boxed slot compares by name; any other type returns false.
				return obj is Slot && Equals((Slot)obj);
			}

			/// <inheritdoc/>
			public override int GetHashCode()
			{
				// A null Name hashes to 0, so this matches Equals, under which two null-named
				// slots are equal.
				return Name == null ? 0 : Name.GetHashCode();
			}
		}

		/// <summary>
		/// Name of the inventory that should contain equipped items.
		/// </summary>
		[Description("Name of the inventory that should contain equipped items.")]
		public string EquipmentInventory;

		/// <summary>
		/// List of the available equipment slots.
		/// </summary>
		[XmlElement("Slot")]
		[Description("List of available equipment slots and their properties.")]
		public MyMergingList<Slot> Slots = new MyMergingList<Slot>();
	}
}
