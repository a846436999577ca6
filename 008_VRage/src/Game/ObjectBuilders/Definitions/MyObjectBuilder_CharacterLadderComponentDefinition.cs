/*
 * Holds settings for a character ladder component definition: a constraint break threshold of 200
 * by default and five animation names, each defaulting to its field name minus the Animation
 * suffix.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// Defines ladder component properties.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterLadderComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
	{
		/// <summary>
		/// Changing these protobuf member numbers breaks reading of previously serialized data.
		/// </summary>
		[ProtoMember(4)]
		public float ConstraintBreakThreshold = 200f;

		[ProtoMember(5)]
		public string GetOnLadderAnimation = "GetOnLadder";

		[ProtoMember(6)]
		public string GetOffLadderAnimation = "GetOffLadder";

		[ProtoMember(7)]
		public string LadderUpAnimation = "LadderUp";

		[ProtoMember(8)]
		public string LadderDownAnimation = "LadderDown";

		[ProtoMember(9)]
		public string LadderOutAnimation = "LadderOut";
	}
}
