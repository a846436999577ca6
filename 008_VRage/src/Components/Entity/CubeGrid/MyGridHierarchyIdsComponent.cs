/*
 * Keeps a map from block ids to entity ids for the grid's hierarchy and carries it through save
 * and load. TryGetEntityId reads the map, Serialize writes each pair as raw id values into the
 * object builder, and Deserialize refills the map from that list.
 */
using VRage.ObjectBuilders.Components.Entity.Grid;
using System.Collections.Generic;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Scene;

namespace VRage.Components.Entity.CubeGrid
{
	/// <summary>
	/// This component tracks information about block-entity references in the same IMyEntity hierarchy.
	/// For efficiency all block-entity mappings are stored in a dictionary within this component in its
	/// root(?) entity (cube grid).
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_GridHierarchyIdsComponent))]
	public class MyGridHierarchyIdsComponent: MyHierarchyComponent
	{
		/// <summary>
		/// Keyed with BlockId.Comparer; within this class only Deserialize writes to it.
		/// </summary>
		private readonly Dictionary<BlockId, EntityId> m_blockToEntityId = new Dictionary<BlockId, EntityId>( BlockId.Comparer );

		public bool TryGetEntityId( BlockId blockId, out EntityId entityId )
		{
			// Returns false and a default EntityId when the block has no recorded entity.
			return m_blockToEntityId.TryGetValue( blockId, out entityId );
		}

		public override MyObjectBuilder_EntityComponent Serialize( bool copy = false)
		{
			var builder = (MyObjectBuilder_GridHierarchyIdsComponent)base.Serialize( copy );
			// Capacity is preset to the map's count, and pairs are written in the dictionary's
			// enumeration order.
			builder.BlockToEntityMap = new VRage.ObjectBuilder.MySerializableList<MyObjectBuilder_GridHierarchyIdsComponent.BlockToEntity>(m_blockToEntityId.Count);
			foreach ( var blockToEntityId in m_blockToEntityId )
			{
				var blockToEntity = new MyObjectBuilder_GridHierarchyIdsComponent.BlockToEntity( blockToEntityId.Key.Value,
				                                                                                 blockToEntityId.Value.Value );
				builder.BlockToEntityMap.Add( blockToEntity );
			}

			return builder;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);

			foreach ( var blockToEntity in ((MyObjectBuilder_GridHierarchyIdsComponent)builder).BlockToEntityMap )
			{
				// Assigning through the indexer lets a later duplicate block id overwrite an
				// earlier one, and entries already present are kept rather than cleared first.
				m_blockToEntityId[blockToEntity.BlockId] = blockToEntity.EntityId;
			}
		}

		public override bool IsSerialized
		{
			get
			{
				// Reports the component as serialized whether or not the map has entries.
				return true;
			}
		}
	}
}
