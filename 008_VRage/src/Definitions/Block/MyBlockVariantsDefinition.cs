/*
 * Resolves each listed block id into its block definition and keeps the results in list order.
 * When the builder leaves display name, description or icons unset, they are filled in from the
 * first resolved block. Contains then answers membership against that resolved list.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Block;
using System.Runtime.CompilerServices;
using VRage.Components;

namespace VRage.Definitions.Block
{
	[MyDefinitionType(typeof(MyObjectBuilder_BlockVariantsDefinition))]
	[MyDependency(typeof(MyBlockDefinition), Recursive = true)]
	public class MyBlockVariantsDefinition : MyVisualDefinitionBase
	{
		List<MyBlockDefinition> m_blocks = new List<MyBlockDefinition>();
		public IReadOnlyList<MyBlockDefinition> Blocks => m_blocks;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var objBuild = (MyObjectBuilder_BlockVariantsDefinition)builder;
			m_blocks.Clear();

			foreach (var blockDefId in objBuild.Blocks)
			{
				var blockDef = MyDefinitionManager.Get<MyBlockDefinition>(blockDefId);
				// Unknown ids are logged together with this variant's id and then skipped. As a
				// result, Blocks can be shorter than the builder's list, and its first entry may
				// not match the first listed id.
				if (blockDef == null)
				{
					Log.Error(FormattableStringFactory.Create("Could not find a block definition with the id {0}. Block Variant Defintion Id: {1}", blockDefId, objBuild.Id));
					continue;
				}
				m_blocks.Add(blockDef);
			}

			if (m_blocks.Count > 0)
			{
				if (string.IsNullOrWhiteSpace(objBuild.DisplayName))
				{
					DisplayNameEnum = m_blocks[0].DisplayNameEnum;
					DisplayNameString = m_blocks[0].DisplayNameString;
				}

				if (string.IsNullOrWhiteSpace(objBuild.Description))
				{
					DescriptionEnum = m_blocks[0].DescriptionEnum;
					DescriptionString = m_blocks[0].DescriptionString;
				}

				if (Icons == null)
				{
					Icons = m_blocks[0].Icons;
				}
			}
		}

		/// <summary>
		/// Linear search over the resolved definitions.
		/// </summary>
		public bool Contains(MyBlockDefinition blockDef)
		{
			return m_blocks.Contains(blockDef);
		}
	}
}
