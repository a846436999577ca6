/*
 * Turns an entity's model into a fractured compound model whose parts are addressed by shape key,
 * the part's index, and removes, chips off or splits those parts. Every change goes through the
 * model component and ends by raising its model-changed event, which this component also handles
 * so that a replaced fractured model is disposed. Serialization saves the original model asset and
 * the indices of removed parts, and deserialization re-fractures the original and removes them
 * again. The Sync methods run only on the server: they apply changes locally and then raise
 * network events that repeat them on clients.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Session;
using VRage.Entity.EntityComponents;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions.Physics;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Game.ModAPI;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Models;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Components.Entity.Destruction;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace VRage.Components.Entity.Destruction
{
	[MyComponent(typeof(MyObjectBuilder_EntityFracturingComponent))]
	[MyDependency(typeof(MyModelComponent), Critical = true)]
	[ReplicatedComponent]
	public class MyEntityFracturingComponent : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent
	{
		#region Components

		/// <summary>
		/// Starts as null and is dereferenced without checks everywhere below, so it must be
		/// assigned before use; the class declares a Critical dependency on MyModelComponent.
		/// </summary>
		[Automatic]
		private readonly MyModelComponent m_modelComp = null;

		#endregion

		#region Serialization

		public override bool IsSerialized => true;

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var builder = (MyObjectBuilder_EntityFracturingComponent)base.Serialize(copy);

			// For a model that is not fractured the builder gets neither field set, and
			// Deserialize then stops at the RemovedFractures null check.
			MyFracturedCompoundModel model = m_modelComp.Model as MyFracturedCompoundModel;
			if (model != null)
			{
				//fractured
				builder.OriginalModel = model.OriginalModel?.AssetName;

				//removed pieces
				for (int i = 0; i < model.ModelPartCount; ++i)
				{
					// A part whose Model is null has been removed, and its index is recorded.
					// Example: four parts with parts 1 and 3 null give RemovedFractures = {1, 3}.
					// The list is created lazily, so with no removed parts it stays null and
					// Deserialize leaves the loaded model as it is.
					if (model.ModelPartsList[i].Model != null)
						continue;
					if (builder.RemovedFractures == null)
						builder.RemovedFractures = new List<uint>();
					builder.RemovedFractures.Add((uint)i);
				}
			}

			return builder;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			var fracturingBuilder = (MyObjectBuilder_EntityFracturingComponent)builder;

			base.Deserialize(fracturingBuilder);

			//fractured
			if (fracturingBuilder.RemovedFractures == null)
				return;

			// Reloads the original asset so ConvertToFracturedEntity fractures the same source
			// model that the saved indices came from.
			if (fracturingBuilder.OriginalModel != null)
				m_modelComp.SetModel(fracturingBuilder.OriginalModel);

			if (m_modelComp.Model != null)
			{
				ConvertToFracturedEntity();
				RemoveFracturedPiecesLocal(fracturingBuilder.RemovedFractures);
			}
		}

		#endregion

		#region Events

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
			m_modelComp.ModelChanged += OnModelChanged;
		}

		public override void OnBeforeRemovedFromContainer()
		{
			// Disposes a fractured model still held by the entity, passing this component, before
			// the handler is detached.
			MyFracturedCompoundModel oldModel = Entity.Model as MyFracturedCompoundModel;
			if (oldModel != null)
			{
				oldModel.Dispose(this);
			}
			m_modelComp.ModelChanged -= OnModelChanged;
			base.OnBeforeRemovedFromContainer();
		}

		private void OnModelChanged(MyModelComponent.ModelChangedArgs modelChangedArgs)
		{
			// The old model is disposed only when it was actually replaced. The old collision
			// model is skipped when it is the same object as the old model, so one model is never
			// disposed twice.
			if (!ReferenceEquals(modelChangedArgs.OldModel, modelChangedArgs.Model))
				(modelChangedArgs.OldModel as MyFracturedCompoundModel)?.Dispose(this);

			if (!ReferenceEquals(modelChangedArgs.OldModelCollision, modelChangedArgs.ModelCollision) && !ReferenceEquals(modelChangedArgs.OldModel, modelChangedArgs.OldModelCollision))
				(modelChangedArgs.OldModelCollision as MyFracturedCompoundModel)?.Dispose(this);
		}

		#endregion

		#region Public Methods

		public void ConvertToFracturedEntity()
		{
			// When the factory hands back the model it was given, nothing is set and no
			// model-changed event is raised.
			IMyModel model = MyFracturedModelFactory.Static.Create(this, m_modelComp.Model, removeEmptyParts: true);
			if (ReferenceEquals(model, m_modelComp.Model))
				return; // empty model, it might be already destructed

			m_modelComp.SetModel(model);
		}

		/// <summary>
		/// Removes one part locally and raises model-changed; nothing is sent over the network.
		/// </summary>
		public void RemoveFracturedPiece(uint sk)
		{
			if (m_modelComp.Model == null)
				throw new InvalidOperationException("Entity model is null.");

			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				throw new InvalidOperationException("Entity model is not fractured.");

			ProfilerShort.Begin("RemoveFracturedPiece");
			fracturedModel.RemoveModelPart(sk);
			m_modelComp.RaiseModelChanged();
			ProfilerShort.End();
		}

		/// <summary>
		/// RemoveFracturedPiecesLocal may modify the list, so clients receive it as the local
		/// removal left it, through a reliable broadcast.
		/// </summary>
		public void RemoveFracturedPiecesSync(List<uint> skList)
		{
			if (!MySession.Static.IsServer)
				throw new InvalidOperationException("MyEntityFracturingComponent.RemoveFracturedPieces is server-side method!");

			RemoveFracturedPiecesLocal(skList);

			MyMultiplayer.RaiseEvent(this, x => x.RemoveFracturedPiecesClient, skList);
		}

		[Event, Reliable, Broadcast]
		private void RemoveFracturedPiecesClient(List<uint> skList)
		{
			if (MySession.Static.IsServer)
				throw new InvalidOperationException("MyEntityFracturingComponent.RemoveFracturedPiecesClient is client-side method!");

			RemoveFracturedPiecesLocal(skList);
		}

		/// <summary>
		/// Raised only through RaiseBlockingEvent together with the split entity, at the end of
		/// SplitByShapeKeysSync.
		/// </summary>
		[Event, Reliable, Broadcast, Blocking]
		private void RemoveFracturedPiecesClientBlocking(List<uint> skList)
		{
			if (MySession.Static.IsServer)
				throw new InvalidOperationException("MyEntityFracturingComponent.RemoveFracturedPiecesClient is client-side method!");

			RemoveFracturedPiecesLocal(skList);
		}

		/// <param name="skList">will be modified</param>
		public void RemoveFracturedPiecesLocal(List<uint> skList)
		{
			// Prunes invalid keys from the caller's list before removing the parts, then raises
			// model-changed once for the whole batch. It does no networking and performs no server
			// or client check.
			if (m_modelComp.Model == null)
				throw new InvalidOperationException("Entity model is null.");

			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				throw new InvalidOperationException("Entity model is not fractured.");

			ProfilerShort.Begin("RemoveFracturedPiece");
			fracturedModel.PruneInvalidIndices(skList);
			fracturedModel.RemoveModelParts(skList);
			m_modelComp.RaiseModelChanged();
			ProfilerShort.End();
		}

		/// <summary>
		/// This function removes given fractured piece from this entity and spawns new entity with same the fractured piece.
		/// </summary>
		public MyEntity ChipOffFracturedPiece(uint sk)
		{
			if (m_modelComp.Model == null)
				throw new InvalidOperationException("Entity model is null.");

			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				throw new InvalidOperationException("Entity model is not fractured.");

			// The piece entity is spawned first, while the part still has its model and matrix;
			// RemoveFracturedPiece comes afterwards, and removed parts are the ones left with a
			// null Model.
			ProfilerShort.Begin("ChipOffFracturedPiece");
			MyModelPart chippingModel = fracturedModel.ModelPartsList[(int)sk];
			MyEntity entity = SpawnFracturedPieceEntity(chippingModel);
			this.RemoveFracturedPiece(sk);
			ProfilerShort.End();
			return entity;
		}

		/// <summary>
		/// This function removes given fractured piece from this entity and spawns new entity with those fractured pieces.
		/// </summary>
		/// <param name="skList">Shape keys list, pass null if you want all pieces</param>
		/// <param name="outFracturedPieces">Optional output list which contains spawned fractured entities</param>
		public void ChipOffFracturedPieces(List<uint> skList, List<MyEntity> outFracturedPieces = null)
		{
			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				throw new InvalidOperationException("Entity model is not fractured.");

			// Every requested piece is spawned before any part is removed, and then removal and a
			// single model-changed event cover the whole batch. A null skList spawns an entity for
			// every entry in ModelPartsList.
			ProfilerShort.Begin("ChipOffFracturedPieces");
			if (skList != null)
			{
				foreach (var key in skList)
				{
					MyModelPart chippingModel = fracturedModel.ModelPartsList[(int)key];
					MyEntity entity = SpawnFracturedPieceEntity(chippingModel);
					if (outFracturedPieces != null)
						outFracturedPieces.Add(entity);
				}
			}
			else
			{
				foreach (var piece in fracturedModel.ModelPartsList)
				{
					MyEntity entity = SpawnFracturedPieceEntity(piece);
					if (outFracturedPieces != null)
						outFracturedPieces.Add(entity);
				}
			}

			fracturedModel.PruneInvalidIndices(skList);
			fracturedModel.RemoveModelParts(skList);
			m_modelComp.RaiseModelChanged();
			ProfilerShort.End();
		}

		/// <summary>
		/// Parts whose centres lie on the positive side of the plane move to a new entity. It
		/// returns false when at most one part is enabled, or when the plane puts no part or every
		/// part on that side. Example: five enabled parts with two centres in front split off those
		/// two keys, while five in front returns false.
		/// </summary>
		public bool SplitByPlane(ref Plane plane, out MyEntity splitEntity)
		{
			splitEntity = null;

			if (!Entity.DefinitionId.HasValue)
				throw new InvalidOperationException("Entity has no definition id, it cannot be split.");

			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				throw new InvalidOperationException("Entity model is not fractured.");

			int enabledPartsCount = fracturedModel.EnabledModelPartsCount;

			if (enabledPartsCount <= 1)
			{
				// nothing to split
				return false;
			}

			List<uint> toSplitShapeKeys = PoolManager.Get<List<uint>>();

			splitEntity = null;
			for (int i = 0; i < fracturedModel.ModelPartsList.Count; ++i)
			{
				MyModelPart modelPart = fracturedModel.ModelPartsList[i];
				if (modelPart.Model == null)
					continue;

				// The part's local box centre is moved by the part matrix into the entity's local
				// frame, so the plane is tested in that frame.
				Vector3 modelPartCenter = (Vector3)Vector3D.Transform(modelPart.Model.BoundingBox.Center, modelPart.Matrix);
				if (plane.DotCoordinate(modelPartCenter) > 0)
				{
					toSplitShapeKeys.Add((uint)i);
				}
			}

			if (toSplitShapeKeys.Count == 0 || toSplitShapeKeys.Count == enabledPartsCount)
			{
				// nothing to split
				PoolManager.Return(ref toSplitShapeKeys);
				return false;
			}

			// SplitByShapeKeysSync throws when not on the server, so a split that gets this far is
			// server-only as well.
			SplitByShapeKeysSync(toSplitShapeKeys, out splitEntity);

			PoolManager.Return(ref toSplitShapeKeys);

			return true;
		}

		/// <summary>
		/// Clones the entity by serializing its components and deserializing them into a new entity
		/// of the same definition placed at the same world matrix. Only the split group is kept on
		/// the clone, and this entity loses that group. Example: six parts with part 2 already
		/// removed and split {1, 4} give otherShapeKeys {2, 0, 3, 5}. The clone then keeps {1, 4},
		/// and this entity keeps {0, 3, 5}.
		/// </summary>
		public void SplitByShapeKeysSync(List<uint> splitGroupShapeKeys, out MyEntity outSplitEntity)
		{
			if (!MySession.Static.IsServer)
				throw new InvalidOperationException("MyEntityFracturingComponent.RemoveFracturedPieces is server-side method!");

			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				throw new InvalidOperationException("Entity model is not fractured.");

			if (!Entity.DefinitionId.HasValue)
				throw new InvalidOperationException("Entity has no definition id, it cannot be split.");

			MyObjectBuilder_ComponentContainer entityClone = Entity.Components.Serialize(copy: false);
			outSplitEntity = Scene.CreateEntity(Entity.DefinitionId.Value);
			outSplitEntity.Components.Deserialize(entityClone);
			outSplitEntity.PositionComp.SetWorldMatrix(Entity.PositionComp.WorldMatrix);

			MyModelComponent modelComp = outSplitEntity.Get<MyModelComponent>();
			MyEntityFracturingComponent fracturingComp = outSplitEntity.Get<MyEntityFracturingComponent>();
			if (modelComp == null || fracturingComp == null)
				throw new InvalidOperationException("Cloned entity must contain model component and entity fracturing component!");

			// The clone's own deserialization may already have re-fractured the model from the
			// saved RemovedFractures; if it did not, a fractured model is built from this entity's
			// original model.
			MyFracturedCompoundModel splitModel = modelComp.Model as MyFracturedCompoundModel;
			if (splitModel == null)
			{
				//generate from original
				splitModel = MyFracturedModelFactory.Static.Create(fracturingComp, fracturedModel.OriginalModel, removeEmptyParts: true) as MyFracturedCompoundModel;
			}
			if (splitModel == null)
				throw new InvalidOperationException("Cannot create fractured model for split entity.");

			// Starts with the keys of parts already removed here, and
			// FillListWithComplementaryKeys then appends the live parts outside the split group.
			List<uint> otherShapeKeys = PoolManager.Get<List<uint>>();
			for (int i = 0; i < fracturedModel.ModelPartsList.Count; ++i)
			{
				MyModelPart modelPart = fracturedModel.ModelPartsList[i];
				if (modelPart.Model == null)
					otherShapeKeys.Add((uint)i);
			}
			this.FillListWithComplementaryKeys(splitGroupShapeKeys, otherShapeKeys);

			splitModel.RemoveModelParts(otherShapeKeys);
			modelComp.SetModel(splitModel, null);

			PoolManager.Return(ref otherShapeKeys);
			// The clone is activated and replicated before the blocking event is raised against
			// both this component and the clone. That event carries the split keys as
			// RemoveFracturedPiecesLocal left them.
			Scene.ActivateEntity(outSplitEntity);
			RemoveFracturedPiecesLocal(splitGroupShapeKeys);
			MyMultiplayer.ReplicateImmediately(outSplitEntity);
			MyMultiplayer.RaiseBlockingEvent(this, outSplitEntity, x => x.RemoveFracturedPiecesClientBlocking, splitGroupShapeKeys);
		}

		#endregion

		#region Debug

		public void DebugDraw()
		{
			// Each live part gets a box, a centre sphere and its asset name in a colour derived
			// from its index, with channels from 55 to 254. Example: i = 1 gives (188, 166, 166),
			// and i = 2 gives (121, 77, 77).
			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				return;

			MatrixD worldMatrix = Entity.PositionComp.WorldMatrix;

			int partsCount = fracturedModel.ModelPartsList.Count;

			for (int i = 0; i < partsCount; ++i)
			{
				MyModelPart part = fracturedModel.ModelPartsList[i];
				if (part.Model == null)
					continue;

				Color partColor = Color.White;
				partColor.R = (byte)(i * 133 % 200 + 55);
				partColor.G = (byte)(i * 1711 % 200 + 55);
				partColor.B = (byte)(i * 2311 % 200 + 55);
				partColor.A = 255;
				Matrix modelPartMatrix = part.Matrix;
				if (MyDebugDrawSettings.FRACTURED_PIECES_RENDER_OFFSET)
					MyFracturedCompoundModel.ApplyModelPartDebugRenderOffset(part.Model.BoundingBox.Center, ref modelPartMatrix);

				// The part matrix is local to the entity, so multiplying it by the entity's world
				// matrix places the box in world space.
				OrientedBoundingBoxD modelPartOBB = new OrientedBoundingBoxD((BoundingBoxD)part.Model.BoundingBox, modelPartMatrix * Entity.WorldMatrix);
				MyRenderProxy.DebugDrawOBB(modelPartOBB, partColor, 0.4f, depthRead: false, smooth: true, cull: false);
				MyRenderProxy.DebugDrawSphere(modelPartOBB.Center, 0.02f, partColor, 1f, false, false, true, false);
				MyRenderProxy.DebugDrawText3D(modelPartOBB.Center, part.Model.AssetName, partColor, 1.0f, true, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
			}

			//Draw edges
			for (int p1i = 0; p1i < partsCount; ++p1i)
			{
				// ConnectionEdges is indexed by part pair. Each pair with positive strength gets a
				// line between the part centres, shading from red to yellow as strength goes from
				// 0 to 10. Example: strength 5 gives t = 0.5, which is orange.
				for (int p2i = 0; p2i < partsCount; ++p2i)
				{
					if (fracturedModel.ConnectionEdges == null)
						continue;

					MyFracturedCompoundModel.ConnectionData connection = fracturedModel.ConnectionEdges[p1i, p2i];
					if (connection.Strength <= 0)
						continue;

					MyModelPart part1 = fracturedModel.ModelPartsList[p1i];
					MyModelPart part2 = fracturedModel.ModelPartsList[p2i];

					Matrix modelPartMatrix1 = part1.Matrix;
					Matrix modelPartMatrix2 = part2.Matrix;
					if (MyDebugDrawSettings.FRACTURED_PIECES_RENDER_OFFSET)
					{
						MyFracturedCompoundModel.ApplyModelPartDebugRenderOffset(part1.Model.BoundingBox.Center, ref modelPartMatrix1);
						MyFracturedCompoundModel.ApplyModelPartDebugRenderOffset(part2.Model.BoundingBox.Center, ref modelPartMatrix2);
					}

					Vector3D part1Pos = Vector3D.Transform(Vector3D.Transform((Vector3D)part1.Model.BoundingBox.Center, modelPartMatrix1), ref worldMatrix);
					Vector3D part2Pos = Vector3D.Transform(Vector3D.Transform((Vector3D)part2.Model.BoundingBox.Center, modelPartMatrix2), ref worldMatrix);

					float t = MathHelper.Clamp(connection.Strength / 10.0f, 0, 1);
					Color edgeColor = new Color(1.0f, t, 0.0f);
					MyRenderProxy.DebugDrawLine3D(part1Pos, part2Pos, edgeColor, edgeColor, false, false);
				}
			}
		}

		#endregion

		#region Private Methods

		private MyEntity SpawnFracturedPieceEntity(MyModelPart modelPart)
		{
			// Every chipped piece becomes an entity of the "FracturedPiece" definition, placed at
			// the part's local matrix times this entity's world matrix.
			MyDefinitionId fracturedPieceDefId = new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "FracturedPiece");
			MyEntity spawnedEntity = this.Scene.CreateEntity(fracturedPieceDefId);
			spawnedEntity.PositionComp.SetWorldMatrix(modelPart.Matrix * this.Entity.PositionComp.WorldMatrix);
			spawnedEntity.ModelComp.SetModel(modelPart.Model);
			Scene.ActivateEntity(spawnedEntity);

			// Linear velocity is copied after activation, and only when both entities have
			// physics.
			if (spawnedEntity.Physics != null && this.Entity.Physics != null)
				spawnedEntity.Physics.LinearVelocity = this.Entity.Physics.LinearVelocity;

			return spawnedEntity;
		}

		/// <summary>
		/// Appends to the list without clearing it, so entries the caller already added are kept.
		/// Contains is a linear search, so the cost grows with the number of parts times the number
		/// of split keys.
		/// </summary>
		private void FillListWithComplementaryKeys(List<uint> splitShapeKeys, List<uint> complementaryShapeKeys)
		{
			MyFracturedCompoundModel fracturedModel = m_modelComp.Model as MyFracturedCompoundModel;
			if (fracturedModel == null)
				throw new InvalidOperationException("Entity model is not fractured.");

			for (int i = 0; i < fracturedModel.ModelPartsList.Count; ++i)
			{
				MyModelPart modelPart = fracturedModel.ModelPartsList[i];
				uint shapeKey = (uint)i;
				if (modelPart.Model != null && !splitShapeKeys.Contains(shapeKey))
				{
					complementaryShapeKeys.Add(shapeKey);
				}
			}
		}

		#endregion
	}
}
