using ProtoBuf;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// A prefab entry with a weight multiplier for weighted random selection.
	/// </summary>
	[ProtoContract]
	public class MyGridPrefabEntry
	{
		/// <summary>
		/// The name of the prefab.
		/// </summary>
		[ProtoMember(1)]
		[XmlAttribute]
		public string PrefabName;

		/// <summary>
		/// Weight multiplier of this prefab.
		/// </summary>
		[ProtoMember(4)]
		[DefaultValue(1f)]
		[XmlAttribute]
		public float WeightMultiplier = 1f;
	}
}
