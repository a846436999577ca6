using System.ComponentModel;
using ProtoBuf;
using VRage.ObjectBuilders;
using VRageMath;
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.Game
{
	/// <summary>
	///     Defines the visual appearance of faction station advertisement billboards.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_FactionStationAdvertDefinition : MyObjectBuilder_DefinitionBase
	{
		/// <summary>
		///     An entry for the text of the advert.
		/// </summary>
		[ProtoContract]
		public class AdvertTextEntry
		{
			/// <summary>
			///     Position of the text relative to the center of the board.
			/// </summary>
			[ProtoMember(1)]
			public Vector2 Position;

			/// <summary>
			///     Key into <see cref="T:VRage.Game.MyTexts" />.
			/// </summary>
			[ProtoMember(5)]
			public string LocalizationId;

			/// <summary>
			///     Scale of the displayed text.
			/// </summary>
			[ProtoMember(10)]
			[DefaultValue(1f)]
			public float FontSize = 1f;
		}

		/// <summary>
		///     The background board of the advert.
		/// </summary>
		[ProtoMember(1)]
		public string BackgroundSprite;

		/// <summary>
		///     The foreground sprite of the advert. Can be used for logos and other static images. Position is in the upper left
		///     hand corner.
		/// </summary>
		[ProtoMember(5)]
		public string ForegroundSprite;

		/// <summary>
		///     Field containing the different fields for the advert.
		/// </summary>
		[ProtoMember(10)]
		[XmlArrayItem("TextEntry")]
		public AdvertTextEntry[] TextEntries;
	}
}
