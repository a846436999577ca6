using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Character
{
	using System.ComponentModel;

	/// <summary>
	/// Definition of the render component for character.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_RenderComponentCharacterDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// Structure with info about the damage effect.
		/// </summary>
		public struct DamageEffect
		{
			/// <summary>
			/// Name of the damage type these data are about.
			/// </summary>
			[XmlAttribute]
			public string DamageType;

			/// <summary>
			/// On screen effect to play when this type of damage is dealt to the character.
			/// </summary>
			[XmlAttribute]
			public string ScreenEffect;
		}

		/// <summary>
		/// Scaling overlay effect.
		/// </summary>
		public struct ScalingOverlayData
		{

			/// <summary>
			/// On screen during effect occurs.
			/// </summary>
			[XmlAttribute]
			public string ScreenEffect;
			/// <summary>
			/// Effect's intensity can be scaled with stat.
			/// </summary>
			public StatScalingData? StatScaling;
			/// <summary>
			/// Effect's intensity can be scaled with duration of another effect.
			/// </summary>
			public EffectDurationScalingData? EffectDurationScaling;

			/// <summary>
			/// Definition of duration scaling.
			/// </summary>
			public struct EffectDurationScalingData
			{
				/// <summary>
				/// Type of targeted effect.
				/// </summary>
				[XmlAttribute]
				public string Type;

				/// <summary>
				/// Subtype of targeted effect.
				/// </summary>
				[XmlAttribute]
				public string Subtype;

				/// <summary>
				/// Category of targeted effect.
				/// </summary>
				[XmlAttribute]
				public string Category;

				/// <summary>
				/// Min duration of targeted effect that start to affect on the strength modulation.
				/// </summary>
				[XmlAttribute]
				public float RangeMin;

				/// <summary>
				/// Duration of targeted effect that give the max strength to modulation.
				/// </summary>
				[XmlAttribute]
				public float RangeMax;
			}

			/// <summary>
			/// Definition of stat scaling.
			/// </summary>
			public struct StatScalingData
			{
				/// <summary>
				/// Name of entity's stat to track.
				/// </summary>
				[XmlAttribute]
				public string Stat;

				/// <summary>
				/// Minimum value of the stat to start effect.
				/// </summary>
				[XmlAttribute]
				public float RangeMin;

				/// <summary>
				/// Value of the stat to get max intensity in effect.
				/// </summary>
				[XmlAttribute]
				public float RangeMax;
			}
		}

		/// <summary>
		/// List of materials that should be disabled when the character is possessed and the camera is
		/// in first person mode.
		/// </summary>
		[XmlArrayItem("Material")]
		public string[] MaterialsDisabledIn1st;

		/// <summary>
		/// List of damage effects, on screen screen effects to be played when the character is affected by associted damage type.
		/// </summary>
		[XmlElement("DamageEffect")]
		public DamageEffect[] DamageEffects;

		/// <summary>
		/// Name of the on screen effect to display when the entity dies.
		/// </summary>
		public string DeathOverlay;

		/// <summary>
		/// Scaling overlays.
		/// </summary>
		[XmlElement("ScalingOverlay")]
		public ScalingOverlayData[] ScalingOverlays;

		/// <summary>
		/// List of bone names that allow for applying a decal. If null, every bone should work.
		/// </summary>
		[XmlArrayItem("AllowedDecalBone")]
		public string[] AllowedDecalBones;
	}
}
