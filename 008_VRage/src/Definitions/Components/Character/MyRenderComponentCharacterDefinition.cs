/*
 * Defines how a character is rendered: materials hidden in first person, screen effects per damage
 * type, a death overlay, overlays scaled by a stat or by an effect's duration, and the bones that
 * accept decals. Init translates each builder entry into runtime form. It hashes string keys with
 * MyStringHash and resolves effect type names into definition ids. Overlay entries whose effect
 * scaling is malformed are logged and dropped entirely. IsDecalBonePermitted answers lookups
 * against the bone set.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Definitions.Components.Character;
using VRage.Utils;

namespace VRage.Definitions.Components.Character
{
	[MyDefinitionType(typeof(MyObjectBuilder_RenderComponentCharacterDefinition))]
	public class MyRenderComponentCharacterDefinition : MyEntityComponentDefinition
	{
		public string[] MaterialsDisabledIn1st;
		Dictionary<MyStringHash, string> m_damageEffects = new Dictionary<MyStringHash, string>();
		public IReadOnlyDictionary<MyStringHash, string> DamageEffects { get { return m_damageEffects; } }

		public string DeathOverlay { get; private set; }
		/// <summary>
		/// One overlay entry: its screen effect plus optional stat scaling and optional effect
		/// duration scaling, each with a min and max range.
		/// </summary>
		public struct ScalingOverlayData
		{
			public string ScreenEffect { get; internal set; }

			public struct StatScalingData
			{
				public MyStringHash Stat { get; internal set; }
				public float RangeMin { get; internal set; }
				public float RangeMax { get; internal set; }
			}

			public StatScalingData? StatScaling { get; internal set; }

			public struct EffectDurationScalingData
			{
				/// <summary>
				/// Init sets either Effect or Category. A non-blank category wins, and Effect then
				/// stays null.
				/// </summary>
				public MyDefinitionId? Effect { get; internal set; }
				public MyStringHash Category { get; internal set; }
				public float RangeMin { get; internal set; }
				public float RangeMax { get; internal set; }
			}

			public EffectDurationScalingData? EffectDurationScaling { get; internal set; }
		}

		public IReadOnlyList<ScalingOverlayData> ScalingOverlays => m_scalingOverlays;

		List<ScalingOverlayData> m_scalingOverlays = new List<ScalingOverlayData>();
		HashSet<string> m_decalBones = new HashSet<string>();
		public IReadOnlyCollection<string> DecalBones { get { return m_decalBones; } }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			var objBuilder = (MyObjectBuilder_RenderComponentCharacterDefinition)builder;
			base.Init(builder);
			MaterialsDisabledIn1st = objBuilder.MaterialsDisabledIn1st;

			// Later entries with the same damage type overwrite earlier ones.
			if (objBuilder.DamageEffects != null)
			{
				foreach (var damageEffect in objBuilder.DamageEffects)
				{
					var stringHash = MyStringHash.GetOrCompute(damageEffect.DamageType);
					m_damageEffects[stringHash] = damageEffect.ScreenEffect;
				}
			}

			// Starts as the blood texture and is replaced only by a non-blank builder value.
			DeathOverlay = @"Textures\Gui\ScreenEffect_Blood.png";
			if (!string.IsNullOrWhiteSpace(objBuilder.DeathOverlay))
			{
				DeathOverlay = objBuilder.DeathOverlay;
			}

			m_scalingOverlays.Clear();

			if (objBuilder.ScalingOverlays != null)
			{
				foreach (var scalingOverlay in objBuilder.ScalingOverlays)
				{
					var src = scalingOverlay;
					var dst = new ScalingOverlayData
					{
						ScreenEffect = src.ScreenEffect,
					};

					if (src.StatScaling.HasValue)
					{
						var statScalingData = src.StatScaling.Value;
						dst.StatScaling = new ScalingOverlayData.StatScalingData
						{
							Stat = MyStringHash.GetOrCompute(statScalingData.Stat),
							RangeMin = statScalingData.RangeMin,
							RangeMax = statScalingData.RangeMax,
						};
					}

					if (src.EffectDurationScaling.HasValue)
					{
						var effectScalingData = src.EffectDurationScaling.Value;
						var doo = default(ScalingOverlayData.EffectDurationScalingData);
						// A blank category requires both Type and Subtype. For example, an empty
						// Category with a valid Type and a set Subtype gives an Effect id, while a
						// missing Subtype logs an error.
						if (string.IsNullOrWhiteSpace(effectScalingData.Category))
						{
							if (!string.IsNullOrWhiteSpace(effectScalingData.Type) && !string.IsNullOrWhiteSpace(effectScalingData.Subtype))
							{
								MyObjectBuilderType typeHash;
								if (!MyObjectBuilderType.TryParse(effectScalingData.Type, out typeHash))
								{
									MyDefinitionBase.Log.Error("RenderComponentCharacter: Invalid effect type!");
									// This continue skips adding the whole overlay, including any
									// stat scaling already set on dst.
									continue;
								}

								doo.Effect = new MyDefinitionId(typeHash, effectScalingData.Subtype);
							}
							else
							{
								MyDefinitionBase.Log.Error("RenderComponentCharacter: Missing effect type and/or subtype for effect scaling!");
								continue;
							}
						}
						else
						{
							doo.Category = MyStringHash.GetOrCompute(effectScalingData.Category);
						}

						doo.RangeMin = effectScalingData.RangeMin;
						doo.RangeMax = effectScalingData.RangeMax;
						dst.EffectDurationScaling = doo;
					}

					m_scalingOverlays.Add(dst);
				}
			}

			// A HashSet, so repeated bone names collapse to one entry, and lookups compare names
			// case-sensitively.
			m_decalBones.Clear();
			if (objBuilder.AllowedDecalBones != null)
			{
				foreach (var bone in objBuilder.AllowedDecalBones)
				{
					m_decalBones.Add(bone);
				}
			}
		}

		public bool IsDecalBonePermitted(string bone)
		{
			return m_decalBones.Contains(bone);
		}
	}
}
