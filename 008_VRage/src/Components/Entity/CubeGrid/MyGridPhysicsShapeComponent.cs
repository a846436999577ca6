using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VRage.Components.Physics;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions.Cube;
using VRage.Game.ObjectBuilders.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.Library.Collections;
using VRage.ModAPI;
using VRage.Models;
using VRage.Profiler;
using VRage.Utils;
using VRageMath;
using VRageRender;
using Color = VRageMath.Color;
using Havok;

namespace VRage.Components.Entity.CubeGrid
{
	/// <summary>
	/// Entity's physics shape. Deals with blocks and their physical presence.
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_GridPhysicsShapeComponent))]
	[MyDependency(typeof(MyGridDataComponent))]
	public class MyGridPhysicsShapeComponent : MyPhysicsShapeComponentBase, IComponentDebugDraw
	{
		/// <summary>
		/// One pending insertion of a block into a cell. BlockMinCellCoord is the cell holding the
		/// block's minimum corner, so every cell a block spans stores an equal value, and removal
		/// can find it by equality.
		/// </summary>
		private struct CellBlockAddition : IEquatable<CellBlockAddition>
		{
			public readonly MyBlock Block;
			public readonly Vector3I BlockMinCellCoord;

			public CellBlockAddition(MyBlock block, Vector3I blockMinCellCoord)
			{
				Block = block;
				BlockMinCellCoord = blockMinCellCoord;
			}

			public bool Equals(CellBlockAddition other)
			{
				return Equals(Block, other.Block) && BlockMinCellCoord.Equals(other.BlockMinCellCoord);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj)) return false;
				return obj is CellBlockAddition && Equals((CellBlockAddition)obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// 397 is an odd multiplier that mixes the block hash with the coordinate hash;
					// the unchecked block lets the product wrap instead of throwing.
					return ((Block != null ? Block.GetHashCode() : 0) * 397) ^ BlockMinCellCoord.GetHashCode();
				}
			}

			public static bool operator ==(CellBlockAddition left, CellBlockAddition right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(CellBlockAddition left, CellBlockAddition right)
			{
				return !left.Equals(right);
			}
		}

		/// <summary>
		/// Pending changes for one cell, held until the next regeneration. A block removed before
		/// it was ever built only cancels its addition and never reaches Removals.
		/// </summary>
		private class CellModification
		{
			public readonly List<CellBlockAddition> Additions = new List<CellBlockAddition>();
			public readonly List<BlockId> Removals = new List<BlockId>();
		}

		/// <summary>Mass properties for a sparse-grid cell</summary>
		private class CellMassProperties
		{
			public HkMassElement MassElement { get; private set; }
			public readonly Dictionary<BlockId, HkMassElement> BlockToMassProperties = new Dictionary<BlockId, HkMassElement>(BlockId.Comparer);

			/// <summary>Update MM based on block info</summary>
			public void RecomputeMassProperties()
			{
				var elements = PoolManager.Get<List<HkMassElement>>();
				elements.Clear();
				// Setting Capacity before filling avoids regrowing the pooled list. The list is
				// cleared again before it goes back to the pool, so the pool never holds stale
				// entries.
				elements.Capacity = BlockToMassProperties.Count;
				foreach (var mass in BlockToMassProperties.Values)
					elements.Add(mass);

				MassElement = new HkMassElement
				{
					Properties = HkInertiaTensorComputer.CombineMassProperties(elements),
					Tranform = Matrix.Identity,
				};

				elements.Clear();
				PoolManager.Return(ref elements);
			}
		}

		/// <summary>
		/// Do not iterate over the contents of this Dictionary, it contains all iterables in the grid.
		/// </summary>
		private readonly Dictionary<Vector3I, CellModification> m_sparseGridModifications = new Dictionary<Vector3I, CellModification>(new Vector3I.EqualityComparer());

		/// <summary>
		/// Do not iterate over the contents of this Dictionary, it contains all iterables in the grid.
		/// </summary>
		private readonly Dictionary<Vector3I, CellMassProperties> m_sparseGridMass = new Dictionary<Vector3I, CellMassProperties>(new Vector3I.EqualityComparer());

		/// <summary>
		/// Do not iterate over the contents of this Dictionary, it contains all iterables in the grid.
		/// </summary>
		private readonly Dictionary<BlockId, MyBlockAdditionalMassProvider> m_blockAdditionalMassProviders = new Dictionary<BlockId, MyBlockAdditionalMassProvider>(BlockId.Comparer);

		public delegate float MyBlockAdditionalMassProvider(MyGridDataComponent gridData, MyBlock block);

		/// <summary>Entity's physics shape</summary>
		/// <remarks>Null when entity does not have a physics shape</remarks>
		public override HkShape Shape
		{
			get
			{
				// Readers get a shape that reflects every queued block change, even if the
				// scheduled callback has not run yet.
				if(m_regenerationScheduled)
					RegenerateShape(0);
				return m_sparseGrid;
			}
		}

		/// <summary>Mass properties of the entity</summary>
		/// <remarks>
		/// Null when entity has no physics (shape). Note that Inertia Tensor (only) is used
		/// when component is a child in a HkRigidBody simulation (otherwise Havok uses the
		/// inertia tensor from the rigid body). The rest of the mass properties are used always.
		/// Center of mass is used to set the origin for the mass properties. Each entity needs
		/// to ensure that all components on the entity is using a common origin for mass
		/// (in real-world coordinates); or, use MultiplyMassProperties to place u forward
		/// in a common origin.
		/// </remarks>
		public override HkMassProperties MassProperties
		{
			get
			{
				if(m_regenerationScheduled)
					RegenerateShape(0);
				return m_massProperties;
			}
		}

		private MyGridDataComponent m_gridData;
		private MyGridPhysicsShapeComponentDefinition m_definition;
		private bool m_regenerationScheduled;

		private HkMassProperties m_massProperties;
		private HkSparseGridShape m_sparseGrid;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = (MyGridPhysicsShapeComponentDefinition) definition;
		}

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();

			m_gridData = Entity.Components.Get<MyGridDataComponent>();
			m_gridData.BlockAdded += GridDataOnBlockAdded;
			m_gridData.BlockChanged += GridDataOnBlockChanged;
			m_gridData.BlockRemoved += GridDataOnBlockRemoved;

			int cellSize = m_definition.GridCellSize;
			// The sparse grid cell edge is the block size times GridCellSize, measured in local
			// units. For example, a size of 2.5 with 4 blocks per cell gives cells 10 units wide.
			m_sparseGrid = new HkSparseGridShape(m_gridData.Size * cellSize, HkReferencePolicy.None);

			var supportDefinition = MyDefinitionManager.Get<MyPhysicsSupportDefinition>("CubeGrid", false)
			                        ?? MyDefinitionManager.Get<MyPhysicsSupportDefinition>(MyStringHash.NullOrEmpty, false);
			if(supportDefinition != null)
			{
				var shape = m_sparseGrid.Base;
				if(shape.IsValid)
					HkShape.SetUserData(m_sparseGrid, HkGridShape.GetCubeInfoId(supportDefinition.Index));
			}
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			if(m_gridData.BlockCount > 0)
			{
				m_regenerationScheduled = true;
				// This regenerates at once rather than waiting for a callback, so a grid with
				// blocks has a shape as soon as it enters the scene.
				RegenerateShape(0); // Invalidate() might not AddScheduledCallback, since this the SceneAdded may happen too early
			}
		}

		public override void OnBeforeRemovedFromContainer()
		{
			// The shape is deleted before the handlers are detached, so the block events that
			// arrive in between return early on the invalid grid shape.
			DeleteShape();

			m_gridData.BlockAdded -= GridDataOnBlockAdded;
			m_gridData.BlockChanged -= GridDataOnBlockChanged;
			m_gridData.BlockRemoved -= GridDataOnBlockRemoved;

			base.OnBeforeRemovedFromContainer();
		}

		/// <summary>
		/// Invalidates the current shape and recreates it next frame. Used after block creation / removal /change.
		/// </summary>
		public void Invalidate()
		{
			// At most one regeneration is queued at a time. Later invalidations only add to
			// m_sparseGridModifications, which that pass will process.
			if(m_regenerationScheduled)
				return;

			m_regenerationScheduled = true;

			// With no scheduler, the flag stays set and the Shape or MassProperties getters
			// rebuild on demand.
			if(Scheduler != null)
				AddScheduledCallback(RegenerateShape, 1);
		}

		public void InvalidateBlockMass(MyBlock block)
		{
			// A block change re-queues the block as a removal followed by an addition, so its mass
			// is recomputed with the current provider.
			GridDataOnBlockChanged(block, null);
		}

		public void SetBlockAdditionalMassProvider(MyBlock block, MyBlockAdditionalMassProvider provider)
		{
			if(provider != null)
				m_blockAdditionalMassProviders[block.Id] = provider;
			else
				m_blockAdditionalMassProviders.Remove(block.Id);
		}

		public void RegenerateShapeNow()
		{
			m_regenerationScheduled = true;
			RegenerateShape(0);
		}

		public void SetBlockEnabled(BlockId blockId, bool enabled)
		{
			var block = m_gridData.GetBlock(blockId);
			if(block != null)
			{
				if(enabled)
				{ // Don't service a schedule just for this, let the Invalidate register
					// On enable, the block is removed first so that an addition already pending is
					// not queued twice. The re-add then triggers Invalidate when the entity is in
					// the scene.
					GridDataOnBlockRemovedInternal(block);
					GridDataOnBlockAdded(block, null);
				}
				else
					GridDataOnBlockRemovedInternal(block);
			}
		}

		/// <summary>
		/// Regenerates a shape from blocks. Must be called after block mutation is complete, but before any physics simulation tick
		/// </summary>
		[Update(false)]
		private void RegenerateShape(long intervalMs = 0)
		{
			// The flag is cleared before the work begins. Shape, which CheckIfValid reads, calls
			// back into this method, and the cleared flag stops that call from recursing.
			if(!m_regenerationScheduled || Entity == null || Entity.Closed)
				return;
			
			ProfilerShort.Begin("Grid RegenerateShape");
			ProfilerShort.Begin("GridBlockCount", m_gridData.BlockCount);
			ProfilerShort.End();

			m_regenerationScheduled = false;
			bool changed = false;
			// Only cells that were touched are rebuilt. The total mass is recombined from all
			// cells, but only when at least one cell's mass changed.
			foreach(Vector3I cellId in m_sparseGridModifications.Keys)
			{
				ProfilerShort.Begin("Regenerate cell shape");
				RegenerateCell(cellId);
				ProfilerShort.End();

				ProfilerShort.Begin("Regenerate cell mass");
				changed |= RegenerateCellMass(cellId);
				ProfilerShort.End();
			}

			if(changed)
			{
				ProfilerShort.Begin("Recompute total mass");
				// Merge mass elements of all cells to get the mass element of the entire grid
				var massElements = PoolManager.Get<List<HkMassElement>>();
				massElements.Clear();
				massElements.Capacity = m_sparseGridMass.Count;
				foreach(CellMassProperties cellProperties in m_sparseGridMass.Values)
					massElements.Add(cellProperties.MassElement);
				m_massProperties = HkInertiaTensorComputer.CombineMassProperties(massElements);

				massElements.Clear();
				PoolManager.Return(ref massElements);
				ProfilerShort.End();
			}
			// Pending changes are dropped only after both shape and mass have consumed them,
			// because RegenerateCellMass reads the same entries.
			m_sparseGridModifications.Clear();

			CheckIfValid();

			if(m_sparseGrid.Base.IsValid)
				RaiseShapeChanged();
			ProfilerShort.End();
		}

		private void CheckIfValid()
		{
			Vector4 min = default(Vector4), max = default(Vector4);
			// The result of this call is discarded.
			Shape.GetLocalAABB(0, ref min, ref max);
		}

		private void DeleteShape()
		{
			var shape = m_sparseGrid.Base;
			if (shape.IsValid)
			{
				// After RemoveReference the handle is reset to default, so a second DeleteShape
				// call is a no-op.
				shape = m_sparseGrid.Base;
				shape.RemoveReference();
				m_sparseGrid = default(HkSparseGridShape);
			}
		}

		/// <summary>Adds a block to the mesh.</summary>
		/// <param name="myBlock">Block to be added</param>
		private void GridDataOnBlockAdded(MyBlock myBlock, MyGridDataComponent gridData)
		{
			ProfilerShort.Begin("Grid Physics Shape - OnBlockAdded");
			try
			{
				if (myBlock == null || myBlock.Model == null || Entity == null || !m_sparseGrid.Base.IsValid)
					return;

				myBlock.GetRange(out var min, out var max);
				// Block coordinates are scaled by the block size into local position before
				// conversion to a cell. max is exclusive, so max - One is the last block the range
				// covers.
				var cubeIndexLow = m_sparseGrid.posToCell(m_gridData.Size * min);
				var cubeIndexHigh = m_sparseGrid.posToCell(m_gridData.Size * (max - Vector3I.One));

				var rangeIterator = new Vector3I_RangeIterator(ref cubeIndexLow, ref cubeIndexHigh);
				for (Vector3I cubeIndex = rangeIterator.Current; rangeIterator.IsValid(); rangeIterator.GetNext(out cubeIndex))
				{
					if (!m_sparseGridModifications.TryGetValue(cubeIndex, out CellModification modification))
					{
						modification = new CellModification();
						m_sparseGridModifications.Add(cubeIndex, modification);
					}

					// The addition is recorded in every cell the block overlaps, all with the same
					// minimum cell, so each of those cells builds its shape. Only the minimum cell
					// counts its mass.
					modification.Additions.Add(new CellBlockAddition(myBlock, cubeIndexLow));
				}

				// Outside the scene the addition is only queued; OnAddedToScene regenerates
				// everything at once.
				if (Entity?.InScene ?? false)
					Invalidate();
			}
			finally
			{
				ProfilerShort.End();
			}
		}

		/// <summary>Removes a block from the mesh.</summary>
		/// <param name="myBlock"></param>
		private void GridDataOnBlockRemoved(MyBlock myBlock, MyGridDataComponent gridData)
		{
			GridDataOnBlockRemovedInternal(myBlock);
			SetBlockAdditionalMassProvider(myBlock, null);
		}

		private void GridDataOnBlockRemovedInternal(MyBlock myBlock)
		{
			if(myBlock == null || Entity == null || !m_sparseGrid.Base.IsValid)
				return;

			myBlock.GetRange(out var min, out var max);
			var cubeIndexLow = m_sparseGrid.posToCell(m_gridData.Size * min);
			var cubeIndexHigh = m_sparseGrid.posToCell(m_gridData.Size * (max - Vector3I.One));

			var rangeIterator = new Vector3I_RangeIterator(ref cubeIndexLow, ref cubeIndexHigh);
			for(Vector3I cubeIndex = rangeIterator.Current; rangeIterator.IsValid(); rangeIterator.GetNext(out cubeIndex))
			{
				if(!m_sparseGridModifications.TryGetValue(cubeIndex, out CellModification modification))
				{
					modification = new CellModification();
					m_sparseGridModifications.Add(cubeIndex, modification);
				}

				// If a pending addition is found, it is cancelled. Otherwise the block is already
				// built, and its id is queued for removal from the existing shape and mass.
				if(!modification.Additions.Remove(new CellBlockAddition(myBlock, cubeIndexLow)))
					modification.Removals.Add(myBlock.Id);
				// A cell whose pending changes cancelled out entirely is dropped, so regeneration
				// skips it.
				if(modification.Additions.Count == 0 && modification.Removals.Count == 0)
					m_sparseGridModifications.Remove(cubeIndex);
			}

			Invalidate();
		}

		/// <summary>Merges data of a block when <paramref name="myBlock"/> is changed.</summary>
		/// <param name="myBlock">Block</param>
		private void GridDataOnBlockChanged(MyBlock myBlock, MyGridDataComponent gridData)
		{
			GridDataOnBlockRemovedInternal(myBlock);
			GridDataOnBlockAdded(myBlock, gridData);
		}

		private void RegenerateCell(Vector3I cell)
		{
			if(!m_sparseGridModifications.TryGetValue(cell, out var modification))
				return;			

			var shapeList = new List<HkShape>();

			// Existing child shapes are kept unless their user data, the block id set in
			// GenerateBlockShape, is queued for removal. Each kept child gets AddReference because
			// the new list shape takes it over.
			long cellKey = m_sparseGrid.cellToCellKey(cell);
			{
				HkShape key = m_sparseGrid.GetShape(cellKey);
				if(key.IsValid)
				{
					if(key.IsContainer())
					{
						HkShapeContainerIterator containerIterator = key.GetContainer();
						while(containerIterator.IsValid)
						{
							var blockId = (long) containerIterator.CurrentValue.UserData;
							if(!modification.Removals.Contains((BlockId) blockId))
							{
								shapeList.Add(containerIterator.CurrentValue);
								containerIterator.CurrentValue.AddReference();
							}

							containerIterator.Next();
						}
					}
				}
			}

			foreach(CellBlockAddition addition in modification.Additions)
			{
				// A fractured model with no collision shapes adds no geometry. Any other model
				// always gets a shape.
				if(!(addition.Block.Model is MyFracturedCompoundModel model) || model.CollisionShapes.Any())
				{
					HkShape shape = GenerateBlockShape(addition.Block);
					shapeList.Add(shape);
				}
			}

			// Clean up the leftover shapes in the cell
			if(shapeList.Count > 4)
			{
				var settings = HkMoppBuildParameters.Default;
				settings.AbsoluteFitToleranceOfInternalNodes = m_gridData.Size / 5f;
				settings.AbsoluteFitToleranceOfTriangles = m_gridData.Size / 10f;

				var listShape = new HkListShape(shapeList.ToArray(), HkReferencePolicy.None);
				var mopp = new HkMoppBvTreeShape(listShape, HkReferencePolicy.None, ref settings);
				m_sparseGrid.SetShape(cellKey, mopp);
				// The sparse grid holds its own reference from SetShape, so the creation reference
				// is released here.
				mopp.Base.RemoveReference();
			}
			else if(shapeList.Count > 0)
			{
				var listShape = new HkListShape(shapeList.ToArray(), HkReferencePolicy.None);
				m_sparseGrid.SetShape(cellKey, listShape);
				listShape.Base.RemoveReference();
			}
			else
				m_sparseGrid.SetShape(cellKey, HkShape.Empty);
		}

		private bool RegenerateCellMass(Vector3I cell)
		{
			if(!m_sparseGridModifications.TryGetValue(cell, out var modification))
				return false;

			if(!m_sparseGridMass.TryGetValue(cell, out var cellProperties))
			{
				cellProperties = new CellMassProperties();
				m_sparseGridMass.Add(cell, cellProperties);
			}

			bool changed = false;
			foreach(BlockId removed in modification.Removals)
				changed |= cellProperties.BlockToMassProperties.Remove(removed);

			foreach(CellBlockAddition addition in modification.Additions)
			{
				// Don't compute mass of blocks we don't reside in (partial overlaps)
				if(addition.BlockMinCellCoord != cell)
					continue;

				HkMassElement massElement = ComputeBlockMassElement(addition.Block, m_gridData.GetBlockLocalMatrix(addition.Block), this);
				cellProperties.BlockToMassProperties[addition.Block.Id] = massElement;

				changed = true;
			}

			if(changed)
				cellProperties.RecomputeMassProperties();

			return changed;
		}

		/// <summary>Creates the mesh shape of <paramref name="myBlock"/> using geometry and materials of the block.</summary>
		/// <param name="myBlock">Block</param>
		/// <returns>TriangleMeshShape</returns>
		private HkShape GenerateBlockShape(MyBlock myBlock)
		{
			HkShape multiShape = myBlock.GetCollisionShapeSafe();
			// Reference counting is switched off on the shared model shape before it is wrapped.
			if(multiShape.ReferenceCount > 0)
				multiShape.DisableRefCount();

			var worldMatrix = m_gridData.GetBlockLocalMatrix(myBlock);

			var xform = new HkTransformShape(multiShape, ref worldMatrix);
			ulong blockId = myBlock.Id.Value;
			// The block id is stored as user data, which RegenerateCell later reads to decide
			// which children survive a removal.
			HkShape.SetUserData(xform.Base, blockId);

			return xform;
		}

		public HkMassElement ComputeBlockMassElement(MyBlock block, Matrix blockLocalTranform, MyGridPhysicsShapeComponent shapeComponent)
		{
			var element = new HkMassElement
			{
				Properties = block.Definition.MassProperties,
				Tranform = blockLocalTranform,
			};

			if(m_blockAdditionalMassProviders.TryGetValue(block.Id, out MyBlockAdditionalMassProvider provider))
				element.Properties.Mass += provider(m_gridData, block);

			return element;
		}

		public override bool IsSerialized => true;

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);

			// All pending work is discarded and every block is re-queued as an addition.
			m_sparseGridModifications.Clear();

			foreach(var block in m_gridData.Blocks)
				GridDataOnBlockAdded(block, null);
		}

		public void DebugDraw()
		{
			// SparseGrid AABB
			if(m_gridData != null && m_gridData.Entity != null && m_gridData.Entity.Physics != null)
				m_sparseGrid.DebugDraw(m_gridData.Entity.Physics.RigidBody.GetRigidBodyMatrix());

			// Cells
			Vector3I cubeIndexLow = m_sparseGrid.posToCell(m_gridData.LocalBoundingBox.Min);
			// The range is inclusive of the cell that holds the box maximum.
			Vector3I cubeIndexHigh = m_sparseGrid.posToCell(m_gridData.LocalBoundingBox.Max);

			var rangeIterator = new Vector3I_RangeIterator(ref cubeIndexLow, ref cubeIndexHigh);
			for(Vector3I cubeIndex = rangeIterator.Current; rangeIterator.IsValid(); rangeIterator.GetNext(out cubeIndex))
			{
				if (m_sparseGrid.GetShape(m_sparseGrid.cellToCellKey(cubeIndex)).IsValid)
				{
					Vector3 min = m_sparseGrid.cellKeyToPos(m_sparseGrid.cellToCellKey(cubeIndex));
					// The cell's far corner is the key position of the next diagonal cell.
					Vector3 max = m_sparseGrid.cellKeyToPos(m_sparseGrid.cellToCellKey(cubeIndex + Vector3I.One));

					var boundingBox = new BoundingBox(min, max);
					MyRenderProxy.DebugDrawOBB(new OrientedBoundingBoxD(boundingBox, Entity.WorldMatrix), Color.AliceBlue, 0.1f, true, false, false);
				}
			}
		}
	}
}
