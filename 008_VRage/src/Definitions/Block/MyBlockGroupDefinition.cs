/*
 * Builds a block group definition from its object builder. The listed block ids are copied exactly
 * as given. When the group has no display name, description or icons of its own, it borrows them
 * from the definition of the first listed block.
 */
using System.Collections.Generic;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Definitions.Block;

namespace VRage.Definitions.Block
{
	[MyDefinitionType(typeof(MyObjectBuilder_BlockGroupDefinition))]
	[MyDependency(typeof(MyBlockDefinition), Recursive = true)]
	public class MyBlockGroupDefinition : MyVisualDefinitionBase
	{
		List<MyDefinitionId> m_blocks = new List<MyDefinitionId>();

		public IReadOnlyList<MyDefinitionId> Blocks => m_blocks;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var objBuilder = builder as MyObjectBuilder_BlockGroupDefinition;

			// Clearing first keeps a repeated Init from appending to ids left by an earlier call.
			m_blocks.Clear();
			if (objBuilder.Blocks != null)
			{
				foreach (var blockDef in objBuilder.Blocks)
					m_blocks.Add(blockDef);
			}

			if (m_blocks.Count > 0)
			{
				// Only the first id is resolved. If it has no definition, Init returns early and
				// nothing is borrowed.
				var first = MyDefinitionManager.Get<MyBlockDefinition>(m_blocks[0]);
				if (first == null)
					return;

				if (string.IsNullOrWhiteSpace(objBuilder.DisplayName))
				{
					DisplayNameEnum = first.DisplayNameEnum;
					DisplayNameString = first.DisplayNameString;
				}

				if (string.IsNullOrWhiteSpace(objBuilder.Description))
				{
					DescriptionEnum = first.DescriptionEnum;
					DescriptionString = first.DescriptionString;
				}

				if (Icons == null)
				{
					Icons = first.Icons;
				}
			}
		}
	}
}
