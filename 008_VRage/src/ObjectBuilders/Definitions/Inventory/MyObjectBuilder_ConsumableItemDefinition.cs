using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilder.Merging;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Serialization;

namespace VRage.ObjectBuilders.Definitions.Inventory
{
	/// <summary>
	/// Consumable item (just like medkit or med booster) can cause a set of effects after consumption.
	/// There can be an unlimited amount of effects that activate at once.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ConsumableItemDefinition : MyObjectBuilder_UsableItemDefinition
	{
		/// <summary>
		/// Effect name.
		/// </summary>
		[XmlElement("Effect")]
		public SerializableEffectOperation[] Effects;
		/// <summary>
		/// Returned item
		/// </summary>
		[XmlElement("ReturnedItem")]
		public SerializableDefinitionId[] ReturnedItems;
		/// <summary>
		/// Stats to modify
		/// </summary>
		[XmlArrayItem("Stat")]
		[ProtoMember(30)]
		public MyMergingList<StatValue> Stats = new MyMergingList<StatValue>();

		/// <summary>
		/// Nested entry of the Stats list; each entry names one stat and the value to apply to it.
		/// </summary>
		[ProtoContract]
		public class StatValue
		{
			/// <summary>
			/// Proto tags 16, 20 and 24 must stay stable, since data already written in protobuf is
			/// read back by tag number.
			/// </summary>
			[ProtoMember(16)]
			[XmlAttribute] 
			public string Name;
			[ProtoMember(20)]
			[XmlAttribute] 
			public float Value;
			/// <summary>
			/// Serialized as an XML attribute, so a missing attribute leaves it false.
			/// </summary>
			[ProtoMember(24)]
			[XmlAttribute] 
			public bool Clamped;
		}
	}
}
