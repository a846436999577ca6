/*
 * Holds named attachment points for a model. Each point gives a bone, an optional double-precision
 * offset, an optional single-precision rotation and an optional default entity id. A nullable flag
 * can turn dynamic physics off.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRageMath;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ModelAttachmentComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// Name and Bone are XML attributes. The other members are child elements that stay null
		/// when absent.
		/// </summary>
		public class AttachmentPoint
		{
			[XmlAttribute]
			public string Name;
			[XmlAttribute]
			public string Bone;

			public SerializableVector3D? Offset;
			public SerializableVector3? Rotation;

			public SerializableDefinitionId? DefaultEntity;
		}

		[XmlElement("Attachment")]
		public AttachmentPoint[] Attachments;

		/// <summary>
		/// Null when the data leaves it out, which is kept apart from an explicit false.
		/// </summary>
		public bool? DisableDynamicPhysics;
	}
}
