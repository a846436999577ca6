/*
 * Turns grid blocks into fractured compound models and removes or chips off their pieces, taking a
 * block out of the grid data once its model has no collision shape left. For each block, the
 * indices of fractured parts whose model is null are saved by block id and replayed on load.
 * Blocks left empty during load are queued and removed by a callback that is scheduled when the
 * component enters the scene. During grid merges and splits, a before-event hands the fractured
 * models of moving blocks to the receiving entity and records them in a shared list. The matching
 * after-event then reattaches those models to the blocks in the target grid data. Fractured models
 * owned by the grid entity are disposed when blocks are removed, when a block's model is replaced,
 * or when the component leaves its container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Session;
using Havok;
using VRage.Collections;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.ModAPI;
using VRage.Models;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.Physics;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRageMath;
using VRageRender;
using Color = VRageMath.Color;

namespace VRage.Components.Entity.CubeGrid
{
	[MyComponent(typeof(MyObjectBuilder_GridBlockFracturingComponent))]
	[MyDependency(typeof(MyGridDataComponent))]
	public class MyGridBlockFracturingComponent : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent
	{
		[Automatic]
		private readonly MyGridDataComponent m_gridData;

		/// <summary>
		/// Checked for null before use: without it, merge and split handlers are not registered and
		/// RemoveInvalidGridConnections returns at once.
		/// </summary>
		[Automatic]
		private readonly MyGridConnectivityComponent m_gridConnectivity;

		/// <summary>
		/// Filled by CollectDeferredModelUpdates in a before-merge or before-split handler and
		/// drained by ApplyDeferredModelUpdates in the matching after-handler; it is created on
		/// first use and reused afterwards.
		/// </summary>
		private List<MyDeferredModelUpdate> m_deferredModelUpdates;

		/// <summary>
		/// Blocks whose pieces were all removed while deserializing. Deserialize only queues them
		/// here, and RemoveAfterDeserialization removes them later; the field is null when nothing
		/// is pending.
		/// </summary>
		private List<MyBlock> m_blocksRemovedDuringDeserialization;

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
			// Kept for the whole time the component is in a container, so every block removal gets
			// a chance to dispose a fractured model owned by this entity.
			m_gridData.BlockRemoved += OnBlockRemoved;
		}

		public override void OnBeforeRemovedFromContainer()
		{
			m_gridData.BlockRemoved -= OnBlockRemoved;

			// free fractures
			foreach (var b in m_gridData.Blocks)
			{
				// Every block still in the grid gets its fractured model disposed, with this
				// entity passed as the owner.
				var fm = b.Model as MyFracturedCompoundModel;
				fm?.Dispose(Entity);
			}

			base.OnBeforeRemovedFromContainer();
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			if (m_gridConnectivity != null)
			{
				// Merge and split handlers work as pairs: each before-handler collects models and
				// the matching after-handler applies them, so all four are added and removed
				// together.
				m_gridData.BeforeMerge += OnBeforeMerge;
				m_gridData.AfterMerge += OnAfterMerge;
				m_gridConnectivity.BeforeGridSplit += BeforeGridSplit;
				m_gridConnectivity.AfterGridSplit += OnAfterGridSplit;
			}

			if (m_blocksRemovedDuringDeserialization != null)
			{
				// Blocks are not removed inside Deserialize; removal happens in this scheduled
				// callback once the component is in the scene.
				AddScheduledCallback(RemoveAfterDeserialization, 17);
			}
		}

		public override void OnRemovedFromScene()
		{
			if (m_gridConnectivity != null)
			{
				m_gridData.BeforeMerge -= OnBeforeMerge;
				m_gridData.AfterMerge -= OnAfterMerge;
				m_gridConnectivity.BeforeGridSplit -= BeforeGridSplit;
				m_gridConnectivity.AfterGridSplit -= OnAfterGridSplit;
			}

			base.OnRemovedFromScene();
		}

		public override bool IsSerialized
		{
			// Always serialized, even when no block is fractured; in that case BlockStates stays
			// null.
			get { return true; }
		}

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var ob = (MyObjectBuilder_GridBlockFracturingComponent)base.Serialize(copy);

			// Only fractured blocks with at least one removed part are written. Example: a
			// fractured block with 5 parts whose parts 1 and 3 have null models writes BlockId
			// with RemovedFractures [1, 3].
			foreach (var b in m_gridData.Blocks)
			{
				var m = b.Model as MyFracturedCompoundModel;
				if (m != null)
				{
					if (ob.BlockStates == null)
					{
						ob.BlockStates = new List<MyObjectBuilder_GridBlockFracturingComponent.BlockState>();
					}

					var s = new MyObjectBuilder_GridBlockFracturingComponent.BlockState();
					s.BlockId = b.Id.Value;

					for (int i = 0; i < m.ModelPartCount; ++i)
					{
						// A null part model marks a piece that has been removed; its index in
						// ModelPartsList is what gets stored.
						if (m.ModelPartsList[i].Model == null)
						{
							if (s.RemovedFractures == null)
							{
								s.RemovedFractures = new List<uint>(m.ModelPartCount);
							}

							s.RemovedFractures.Add((uint)i);
						}
					}

					if (s.RemovedFractures != null)
					{
						ob.BlockStates.Add(s);
					}
				}
			}

			return ob;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			var ob = (MyObjectBuilder_GridBlockFracturingComponent)builder;
			base.Deserialize(ob);

			// No saved states means no block was written as fractured, so nothing needs to be
			// rebuilt.
			if (ob.BlockStates == null)
			{
				return;
			}

			foreach (var s in ob.BlockStates)
			{
				if (s.RemovedFractures != null)
				{
					// convert grid to fractured -> removed pieces, instead of removing fractured blocks, we should excluded the SK pieces

					var block = m_gridData.GetBlock((BlockId)s.BlockId);
					// Ids that no longer resolve to a block are skipped.
					if (block != null)
					{
						// Conversion must come first, because RemoveFracturedPieces throws when
						// the block model is not fractured.
						ConvertToFracturedBlock(block);

						// Saved indices may exceed the rebuilt part count. Example: with 4 parts,
						// saved indices [1, 4, 7] shrink to [1].
						var fracturedBlockModel = (MyFracturedCompoundModel)block.Model;
						//remove InvalidIndices
						s.RemovedFractures.RemoveAll((x) => x >= fracturedBlockModel.ModelPartCount);

						// Passing true for deserializing makes blocks left without a shape be
						// queued instead of removed during load.
						RemoveFracturedPieces(block, s.RemovedFractures, true);
					}
				}
			}
		}

		public void ConvertToFracturedBlock(MyBlock block)
		{
			if (block == null)
			{
				throw new ArgumentNullException(nameof(block));
			}

			// If the factory returns the block's current model, the block stays unchanged and no
			// handler is attached.
			var fractured = MyFracturedModelFactory.Static.Create(Entity, block.Model, true);
			if (fractured == block.Model)
			{
				return;
			}

			m_gridData.ChangeModel(block, fractured);
			// Subscribing after ChangeModel means the handler gets no event raised during this
			// swap; afterwards the handler keeps itself subscribed while the model stays
			// fractured.
			block.OnModelChanged += OnBlockModelChanged;
		}

		/// <returns>true if the fracture left the block without any valid shape</returns>
		public bool RemoveFracturedPiece(MyBlock block, uint sk, bool deferBlockRemoval = true)
		{
			if (block == null)
			{
				throw new ArgumentNullException(nameof(block));
			}

			if (block.Model == null)
			{
				throw new InvalidOperationException("Block model is null.");
			}

			var fracturedModel = block.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
			{
				throw new InvalidOperationException("Block model is not fractured.");
			}

			ProfilerShort.Begin("RemoveFracturedPiece");

			// The block counts as destroyed once the model has no collision shapes left, whatever
			// parts remain.
			fracturedModel.RemoveModelPart(sk);

			bool hasValidShape = fracturedModel.CollisionShapes.Any();
			if (!hasValidShape)
			{
				// With deferBlockRemoval set, the block stays in the grid and the true return
				// tells the caller to remove it.
				if (!deferBlockRemoval)
				{
					m_gridData.RemoveBlock(block);
				}
			}
			else
			{
				// A block that still has a shape stays in place, and the grid data is told its
				// model changed.
				m_gridData.NotifyBlockChanged(block);
			}

			ProfilerShort.End();

			return !hasValidShape;
		}

		public void RemoveFracturedPieces(MyBlock block, List<uint> skList, bool deserializing = false)
		{
			if (block == null)
			{
				throw new ArgumentNullException(nameof(block));
			}

			if (block.Model == null)
			{
				throw new InvalidOperationException("Block model is null.");
			}

			var fracturedModel = block.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
			{
				throw new InvalidOperationException("Block model is not fractured.");
			}

			ProfilerShort.Begin("RemoveFracturedPieces");

			// Invalid indices are pruned from the caller's list before any parts are removed.
			fracturedModel.PruneInvalidIndices(skList);
			fracturedModel.RemoveModelParts(skList);

			// While deserializing, blocks are only queued, because RemoveAfterDeserialization
			// removes them after the component enters the scene.
			if (deserializing)
			{
				bool hasValidShape = fracturedModel.CollisionShapes.Any();
				if (!hasValidShape)
				{
					if (m_blocksRemovedDuringDeserialization == null)
					{
						m_blocksRemovedDuringDeserialization = new List<MyBlock>();
					}

					m_blocksRemovedDuringDeserialization.Add(block);
				}
			}
			else
			{
				bool hasValidShape = fracturedModel.CollisionShapes.Any();
				if (!hasValidShape)
				{
					m_gridData.RemoveBlock(block);
				}
				else
				{
					m_gridData.NotifyBlockChanged(block);
				}
			}

			ProfilerShort.End();
		}

		/// <remarks>
		/// The returned Entity (if != null) will need synced to clients, as its created on server only.
		/// </remarks>
		public MyEntity ChipOffFracturedPiece(MyBlock block, uint sk, bool deferBlockRemoval, out bool destroyed)
		{
			if (block == null)
			{
				throw new ArgumentNullException(nameof(block));
			}

			if (block.Model == null)
			{
				throw new InvalidOperationException("Block model is null.");
			}

			var fractured = block.Model as MyFracturedCompoundModel;
			if (fractured == null)
			{
				throw new InvalidOperationException("Block model is not fractured.");
			}

			ProfilerShort.Begin("ChipOffFracturedPiece");

			// sk indexes ModelPartsList directly. A part whose model is already null spawns
			// nothing, but RemoveFracturedPiece is still called for it.
			var modelPart = fractured.ModelPartsList[(int)sk];
			MyEntity spawnedPieceEntity = null;

			// spawn chip entity
			if (modelPart.Model != null)
			{
				spawnedPieceEntity = SpawnFracturedPieceEntity(block, modelPart);
			}

			// remove chip from model
			destroyed = RemoveFracturedPiece(block, sk, deferBlockRemoval);

			ProfilerShort.End();
			return spawnedPieceEntity;
		}

		/// <remarks>
		/// The returned Entities (if != null) will need synced to clients, as they are created on server only.
		/// </remarks>
		public void ChipOffFracturedPieces(MyBlock block, List<uint> skList, bool deferBlockRemoval, out bool destroyed, List<MyEntity> outFracturedPieces = null)
		{
			// Set before the argument checks because it is an out parameter; it is updated once the
			// pieces are removed.
			destroyed = false;

			if (block == null)
			{
				throw new ArgumentNullException(nameof(block));
			}

			if (block.Model == null)
			{
				throw new InvalidOperationException("Block model is null.");
			}

			var fracturedModel = block.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
			{
				throw new InvalidOperationException("Block model is not fractured.");
			}

			ProfilerShort.Begin("ChipOffFracturedPieces");

			// spawn chip entities
			if (skList != null)
			{
				foreach (uint sk in skList)
				{
					var modelPart = fracturedModel.ModelPartsList[(int)sk];
					if (modelPart.Model != null)
					{
						MyEntity chipEntity = SpawnFracturedPieceEntity(block, modelPart);
						// Spawned entities are added to outFracturedPieces only when the caller
						// passed a list.
						outFracturedPieces?.Add(chipEntity);
					}
				}
			}
			else
			{
				foreach (var modelPart in fracturedModel.ModelPartsList)
				{
					if (modelPart.Model != null)
					{
						MyEntity spawnedPieceEntity = SpawnFracturedPieceEntity(block, modelPart);
						outFracturedPieces?.Add(spawnedPieceEntity);
					}
				}
			}

			//remove chips from model
			fracturedModel.PruneInvalidIndices(skList);
			fracturedModel.RemoveModelParts(skList);

			bool hasValidShape = fracturedModel.CollisionShapes.Any();
			// destroyed reports the missing shape even when deferBlockRemoval keeps the block in
			// the grid.
			destroyed = !hasValidShape;
			if (!hasValidShape)
			{
				if (!deferBlockRemoval)
				{
					m_gridData.RemoveBlock(block);
				}
			}
			else
			{
				m_gridData.NotifyBlockChanged(block);
			}

			ProfilerShort.End();
		}

		/// <summary>
		/// Drops each connection of the block whose box touches none of the remaining pieces'
		/// boxes; all boxes are compared in the block's local space from GetBlockLocalMatrix.
		/// </summary>
		public void RemoveInvalidGridConnections(MyBlock block)
		{
			if (m_gridConnectivity == null)
			{
				return;
			}

			var fm = block?.Model as MyFracturedCompoundModel;
			if (fm == null)
			{
				return;
			}

			var blockMatrix = m_gridData.GetBlockLocalMatrix(block);

			List<BoundingBox> fracturedPieceBoundaries;
			PoolManager.Get(out fracturedPieceBoundaries);

			foreach (var p in fm.ModelPartsList)
			{
				if (p.Model != null)
				{
					BoundingBox bb;
					// Parts with an invalid collision shape add no box, so they cannot keep a
					// connection alive.
					if (p.Model.CollisionShape.IsValid)
					{
						bb = p.Model.BoundingBox;
						if (p.Model.CollisionShape.IsConvex)
						{
							// Havok adds a small margin to convex shapes. We must add that margin as well.
							bb.Inflate(p.Model.CollisionShape.ConvexRadius * 2f);
						}

						// Part matrix first, then block matrix: the box moves from part space into
						// block placement in the grid.
						var modelPartMatrix = p.Matrix * blockMatrix;
						bb = bb.Transform(ref modelPartMatrix);

						fracturedPieceBoundaries.Add(bb);
					}
				}
			}

			// Split detection is paused for the whole loop and resumed only after all weak
			// connections have been handled.
			m_gridConnectivity.SuspendSplitDetection();
			var blockAdjacency = m_gridConnectivity.GetBlockAdjacency(block);
			// a advances only for kept connections. After DisconnectBlocks the same index is read
			// again, so the loop relies on that call removing the entry from Connections.
			for (int a = 0; a < blockAdjacency.Connections.Count;)
			{
				var connection = blockAdjacency.Connections[a];

				bool isStrong = false;
				foreach (var fracturedpieceBB in fracturedPieceBoundaries)
				{
					if (connection.BoundingBox.Intersects(fracturedpieceBB))
					{
						isStrong = true;
						break;
					}
				}

				if (isStrong)
				{
					++a;
					continue;
				}

				m_gridConnectivity.DisconnectBlocks(blockAdjacency, connection.Adjacency);
			}
			m_gridConnectivity.ResumeSplitDetection();

			// The pooled list goes back to the pool on every path past the early returns.
			PoolManager.Return(ref fracturedPieceBoundaries);
		}

		[Update(false)]
		private void RemoveAfterDeserialization(long deltaFrames)
		{
			foreach (var block in m_blocksRemovedDuringDeserialization)
			{
				m_gridData.RemoveBlock(block);
			}

			m_blocksRemovedDuringDeserialization = null;
		}

		private MyEntity SpawnFracturedPieceEntity(MyBlock block, MyModelPart modelPart)
		{
			// The part matrix is applied on top of the block world matrix, so the chip starts
			// exactly where its piece sat in the block.
			var blockMatrix = m_gridData.GetBlockWorldMatrix(block, localRotationCenter: true);

			var chipMatrix = modelPart.Matrix * blockMatrix;
			// The piece is static only if grid physics exists, is static and the chip overlaps
			// voxel ground; otherwise it is created as a dynamic piece.
			var isStatic = m_gridData.Entity.Physics != null && m_gridData.Entity.Physics.IsStatic && TestIntersectionWithGround(chipMatrix, modelPart.Model.CollisionShape);

			var definitionId = new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), isStatic ? "FracturedPieceStatic" : "FracturedPiece");
			var entity = Scene.CreateEntity(definitionId);

			// This need to happen before SetModel, SetModel force sync postion, setworldmatrix does not
			entity.PositionComp.SetWorldMatrix(chipMatrix);
			entity.ModelComp.SetModel(modelPart.Model);
			entity.Physics.MaterialType = block.Definition.PhysicalMaterial.Id.SubtypeId;
			entity.Physics.RigidBody.ContactSoundCallbackEnabled = true;
			// On a multiplayer server, Replicate is set to false before activation; per the
			// remarks above, the caller must sync the returned entity.
			if (MyMultiplayer.Static != null && MySession.Static.IsServer)
			{
				entity.Replicate = false;
			}

			// Activation comes last, after world matrix, model and physics settings are in place.
			Scene.ActivateEntity(entity);

			return entity;
		}

		private bool TestIntersectionWithGround(MatrixD worldMatrix, HkShape shape)
		{
			var pos = worldMatrix.Translation;
			var rot = Quaternion.CreateFromRotationMatrix(worldMatrix);

			List<HkBodyCollision> penetrations;
			PoolManager.Get(out penetrations);
			// Penetrations are gathered for the shape at the chip's position and rotation. The
			// result is true as soon as one colliding body is a voxel.
			MyPhysics.GetPenetrationsShape(shape, ref pos, ref rot, penetrations, 28);
			// test for intersection with ground
			bool intersectingGround = false;
			foreach (var pen in penetrations)
			{
				var bodyInfo = pen.GetCollisionEntity();
				if (bodyInfo is IMyVoxelBase)
				{
					intersectingGround = true;
					break;
				}
			}
			PoolManager.Return(ref penetrations);

			return intersectingGround;
		}

		private void OnBlockRemoved(MyBlock block, MyGridDataComponent gridData)
		{
			var fracturedModel = block.Model as MyFracturedCompoundModel;
			var modelOwner = fracturedModel?.Owner;
			// Only models owned by this entity are disposed; models whose ownership was moved to
			// another entity are left alone.
			if (modelOwner != null && modelOwner == Entity)
			{
				fracturedModel.Dispose(this.Entity);
			}
		}

		/// <summary>
		/// Whenever a block is fractured, we get the model changed event, but with the old model. 
		/// We must release said model if this entity owns it.
		/// </summary>
		private void OnBlockModelChanged(MyBlock.ModelChangedArgs modelChangedArgs)
		{
			var fracoldmodel = modelChangedArgs.OldModel as MyFracturedCompoundModel;
			var frac_modelOwner = fracoldmodel?.Owner;
			// The old model is also kept if it is still the block's current model, because
			// disposing it would free a model in use.
			if (frac_modelOwner != null && frac_modelOwner == Entity && !ReferenceEquals(fracoldmodel, modelChangedArgs.Block.Model))
			{
				fracoldmodel.Dispose(this.Entity);
			}

			// The handler removes itself and re-adds only while the new model is fractured, so it
			// never ends up subscribed twice.
			modelChangedArgs.Block.OnModelChanged -= OnBlockModelChanged;

			if (modelChangedArgs.Block.Model is MyFracturedCompoundModel)
			{
				modelChangedArgs.Block.OnModelChanged += OnBlockModelChanged;
			}
		}

		private void OnBeforeMerge(MyGridDataComponent finalgriddata, MyGridDataComponent othergriddata, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
		{
			// Merge: blocks of the other grid hand their fractured models from the other entity to
			// the final one.
			CollectDeferredModelUpdates(finalgriddata.Entity, othergriddata.Entity, othergriddata.Blocks);
		}

		private void OnAfterMerge(MyGridDataComponent finalgriddata, MyGridDataComponent othergriddata, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
		{
			ApplyDeferredModelUpdates(finalgriddata);
		}

		private void BeforeGridSplit(MyEntity originalentity, MyEntity splitentity, List<MyBlock> blocksmoved)
		{
			// Split: moved blocks hand their fractured models from the original entity to the
			// split entity.
			CollectDeferredModelUpdates(splitentity, originalentity, blocksmoved);
		}

		private void OnAfterGridSplit(MyEntity originalentity, MyEntity splitentity, List<MyBlock> blocksmoved)
		{
			// The split blocks now live in the split entity, so its grid data is the one looked up
			// by id.
			ApplyDeferredModelUpdates(splitentity.Get<MyGridDataComponent>());
		}

		private void CollectDeferredModelUpdates(MyEntity finalEntity, MyEntity sourceEntity, IEnumerable<MyBlock> blocks)
		{
			// Entries from an earlier merge or split are discarded before collecting.
			m_deferredModelUpdates?.Clear();

			if (m_deferredModelUpdates == null)
			{
				m_deferredModelUpdates = new List<MyDeferredModelUpdate>();
			}

			foreach (var block in blocks)
			{
				var fracturedModel = block.Model as MyFracturedCompoundModel;
				if (fracturedModel != null)
				{
					// Ownership changes before the blocks move, and each model is remembered by
					// block id so ApplyDeferredModelUpdates can reattach it afterwards.
					fracturedModel.SetOwnership(sourceEntity, finalEntity);
					m_deferredModelUpdates.Add(new MyDeferredModelUpdate(block.Id, fracturedModel));
				}
			}
		}

		private void ApplyDeferredModelUpdates(MyGridDataComponent targetGridDataComp)
		{
			foreach (var upd in m_deferredModelUpdates)
			{
				// Ids missing in the target grid are skipped; the list is cleared either way.
				var block = targetGridDataComp.GetBlock(upd.Id);
				if (block != null)
				{
					targetGridDataComp.ChangeModel(block, upd.Model);
				}
			}

			m_deferredModelUpdates.Clear();
		}

		public void DebugDraw()
		{
			// For each fractured block it draws an orange sphere at each part's bounds center, a
			// yellow box around the part's bounds inflated by the convex margin, and lines for
			// bonds with positive strength.
			var blockSpace = new MyGridWorldGeometry(m_gridData.Size, m_gridData.Min, m_gridData.Max, m_gridData.Entity.PositionComp);

			// blocks
			foreach (var block in m_gridData.Blocks)
			{
				var fm = block.Model as MyFracturedCompoundModel;
				if (fm != null)
				{
					var blocMMatrix = blockSpace.BlockWorldTransform(block.Position, block.Orientation);

					// model parts
					foreach (var p in fm.ModelPartsList)
					{
						if (p.Model != null)
						{
							// draw debug point for model origin
							var origin = Vector3D.Transform(Vector3D.Transform((Vector3D)p.Model.BoundingBox.Center, p.Matrix), ref blocMMatrix);
							MyRenderProxy.DebugDrawSphere(origin, 0.1f, Color.Orange, 1f, false, false);

							var boundary = p.Model.BoundingBox;
							if (p.Model.CollisionShape.IsConvex)
							{
								boundary.Inflate(p.Model.CollisionShape.ConvexRadius * 2f);
							}

							// draw debug AABB
							var obb = new OrientedBoundingBoxD(boundary, blocMMatrix);
							MyRenderProxy.DebugDrawOBB(obb, Color.Yellow, 0.05f, false, true, false);
						}
					}

					// bonds
					for (int i = 0; i < fm.ModelPartsList.Count; ++i)
					{
						// Every ordered pair i, j is visited, including i equal to j.
						for (int j = 0; j < fm.ModelPartsList.Count; ++j)
						{
							var edge = fm.ConnectionEdges[i, j];
							if (edge.Strength <= 0)
								continue; // skip disconnected pieces

							var partA = fm.ModelPartsList[i];
							var partB = fm.ModelPartsList[j];

							var pA = Vector3D.Transform(Vector3D.Transform((Vector3D)partA.Model.BoundingBox.Center, partA.Matrix), ref blocMMatrix);
							var pB = Vector3D.Transform(Vector3D.Transform((Vector3D)partB.Model.BoundingBox.Center, partB.Matrix), ref blocMMatrix);

							// Strength is divided by 10 and clamped to [0, 1] before being used as
							// the second HSV component. Example: strength 5 gives 0.5, and 25
							// gives 1.
							float hue = MathHelper.Clamp(edge.Strength / 10f, 0f, 1f);
							var lineColor = ColorExtensions.HSVtoColor(new Vector3(1f, hue, 0.9f));
							MyRenderProxy.DebugDrawLine3D(pA, pB, lineColor, lineColor, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pairs a block id with the fractured model to reattach after a merge or split; the id is
		/// resolved again in the target grid.
		/// </summary>
		private struct MyDeferredModelUpdate
		{
			public readonly BlockId Id;
			public readonly MyFracturedCompoundModel Model;

			public MyDeferredModelUpdate(BlockId id, MyFracturedCompoundModel model)
			{
				Id = id;
				Model = model;
			}
		}
	}
}
