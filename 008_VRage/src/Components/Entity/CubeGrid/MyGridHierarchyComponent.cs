/*
 * Keeps one child entity for each grid block whose definition is a container definition, maps
 * block ids to those entities, and keeps that map in step with the grid. Events from the grid data
 * component drive block add and remove and grid merges; events from the connectivity component
 * drive splits. During a merge both grids are flagged, so entities are moved into the surviving
 * map instead of being closed and recreated. Serialize and Deserialize carry each entity's builder
 * with its block id. On clients, builders pushed by the server wait in a second map until their
 * block is added.
 */
using System.Collections.Generic;
using VRage.Components.Block;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.Replication;
using VRageMath;
using VRage.Session;

namespace VRage.Components.Entity.CubeGrid
{
    [MyComponent(typeof(MyObjectBuilder_GridHierarchyComponent))]
    [MyDependency(typeof(MyGridDataComponent), Critical = true)]
    [ReplicatedComponent]
    public class MyGridHierarchyComponent : MyHierarchyComponent, IMyEventProxy, IMyEventOwner
    {
        /// <summary>
        /// Grid data component this one depends on, declared critical above; its events drive every
        /// change to the block map.
        /// </summary>
        [Automatic]
        readonly MyGridDataComponent m_gridDataComp;

        /// <summary>
        /// True on both grids between BeforeMerge and AfterMerge; while set, OnBlockRemoved keeps
        /// entities alive and OnBlockAdded creates none, so entities carried across the merge are
        /// moved rather than closed and rebuilt.
        /// </summary>
        bool m_merging;

        /// <summary>
        /// At most one child entity per block id, and only for blocks whose definition id is a
        /// container definition; removing the block closes its entity.
        /// </summary>
        readonly Dictionary<BlockId, MyEntity> m_blockToEntity = new Dictionary<BlockId, MyEntity>(BlockId.Comparer);
        /// <summary>
        /// Entity builders pushed by the server for blocks not yet added; each is consumed once by
        /// OnBlockAdded.
        /// </summary>
        readonly Dictionary<BlockId, MyObjectBuilder_EntityBase> m_blockToEntityOb = new Dictionary<BlockId, MyObjectBuilder_EntityBase>(BlockId.Comparer);

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // Each subscription here must have a matching unsubscription in
            // OnBeforeRemovedFromContainer, or the grid data component keeps calling into this
            // component after removal.
            m_gridDataComp.BlockAdded += OnBlockAdded;
            m_gridDataComp.BlockRemoved += OnBlockRemoved;
            m_gridDataComp.BeforeMerge += OnBeforeMerge;
            m_gridDataComp.AfterMerge += OnAfterMerge;
            {
                // Splits are only observed when the entity also has a connectivity component.
                MyGridConnectivityComponent connectivity = Container.Get<MyGridConnectivityComponent>();
                if (connectivity != null)
                {
                    connectivity.BeforeGridSplit += BeforeSplit;
                    connectivity.AfterGridSplit += OnAfterSplit;
                }
            }

            // initialize components
            foreach (var kv in m_blockToEntity)
            {
                // Entities already in the map, such as those Deserialize loaded, are bound to
                // their blocks and attached now, keeping their current world position.
                AddToHierarchy(kv.Value, kv.Key, true);
            }
        }

        public override void OnBeforeRemovedFromContainer()
        {
            m_gridDataComp.BlockAdded -= OnBlockAdded;
            m_gridDataComp.BlockRemoved -= OnBlockRemoved;
            m_gridDataComp.BeforeMerge -= OnBeforeMerge;
            m_gridDataComp.AfterMerge -= OnAfterMerge;
            {
                MyGridConnectivityComponent connectivity = Container.Get<MyGridConnectivityComponent>();
                if (connectivity != null)
                {
                    connectivity.BeforeGridSplit -= BeforeSplit;
                    connectivity.AfterGridSplit -= OnAfterSplit;
                }
            }
            
            base.OnBeforeRemovedFromContainer();
        }

        /// <summary>
        /// Flags both grids so the removals and additions the merge raises do nothing here; if the
        /// other grid has no hierarchy component, neither flag is set and the usual add and remove
        /// paths apply.
        /// </summary>
        void OnBeforeMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            if (otherGridData.Container.Get<MyGridHierarchyComponent>() == null)
                return;
            m_merging = true;
            ((MyGridHierarchyComponent)otherGridData.Container.Get<MyGridHierarchyComponent>()).m_merging = true;
        }

        /// <summary>
        /// Moves the other grid's block entities into this map and under this hierarchy, then binds
        /// each to this grid's data. Blocks without an entity are skipped: if the other grid holds
        /// A with an entity and B without, only A ends up in the map and in result.
        /// </summary>
        void OnAfterMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            MyGridHierarchyComponent otherHierarchy = otherGridData.Container.Get<MyGridHierarchyComponent>();
            if (otherHierarchy == null)
                return;
            List<BlockId> result = PoolManager.Get<List<BlockId>>();
            foreach (MyBlock block in otherBlocks)
            {
                if (otherHierarchy.m_blockToEntity.TryGetValue(block.Id, out MyEntity entity))
                {
                    m_blockToEntity[block.Id] = entity;
                    AddChild(entity, true, false);
                    // cannot change dictionary while iterating over it
                    result.Add(block.Id);
                }
            }
            // Binding runs in a second pass, after every moved entity is already in the map and
            // attached.
            foreach (BlockId id in result)
            {
                m_blockToEntity[id].Components.Get<MyBlockComponent>()?.SetBlock(id, m_gridDataComp);
            }
            PoolManager.Return(ref result);
            // Cleared rather than closed, since the entities now belong to this component and the
            // other map must no longer refer to them.
            otherHierarchy.m_blockToEntity.Clear();
            // Both flags are cleared only here; until AfterMerge runs, block removals on either
            // grid close no entities.
            m_merging = false;
            otherHierarchy.m_merging = false;
        }

        /// <summary>
        /// Runs before the blocks leave this grid. Each moved block's entity is transferred to the
        /// split grid's map and reparented there, keeping its world position, so a later removal of
        /// that block from this grid finds no entity to close.
        /// </summary>
        void BeforeSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
        {
            MyGridHierarchyComponent splitHierarchy = splitEntity.Get<MyGridHierarchyComponent>();
            if (splitHierarchy == null)
                return;
            foreach (MyBlock block in blocksMoved)
            {
                if (m_blockToEntity.TryGetValue(block.Id, out MyEntity entity))
                {
                    splitHierarchy.m_blockToEntity[block.Id] = entity;
                    splitHierarchy.AddChild(entity, true, false);
                    m_blockToEntity.Remove(block.Id);
                }
            }
        }

        /// <summary>
        /// Binding is kept apart from the transfer in BeforeSplit and uses the split grid's data
        /// component once the split has finished.
        /// </summary>
        void OnAfterSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
        {
            MyGridHierarchyComponent splitHierarchy = splitEntity.Get<MyGridHierarchyComponent>();
            if (splitHierarchy == null)
                return;
            foreach (MyBlock block in blocksMoved)
            {
                if (splitHierarchy.m_blockToEntity.TryGetValue(block.Id, out MyEntity entity))
                {
                    entity.Components.Get<MyBlockComponent>()?.SetBlock(block.Id, splitHierarchy.m_gridDataComp);
                }
            }
        }

        /// <summary>
        /// Closes and forgets the entity of a removed block; skipped during a merge so that
        /// OnAfterMerge can move the entity instead.
        /// </summary>
        void OnBlockRemoved(MyBlock myBlock, MyGridDataComponent gridData)
        {
            if (m_merging)
                return;
            if (!m_blockToEntity.TryGetValue(myBlock.Id, out MyEntity entity))
                return;
            m_blockToEntity.Remove(myBlock.Id);
            entity.Close();
        }

        void OnBlockAdded(MyBlock myBlock, MyGridDataComponent gridData)
        {
            // A block already in the map, such as one moved in by BeforeSplit or loaded by
            // Deserialize, gets no second entity.
            if (m_blockToEntity.ContainsKey(myBlock.Id))
                return;
            
            if (m_merging)
            {
                return;
            }

            // Blocks whose definition id is not a registered container definition get no entity.
            if (!MyDefinitionManager.Contains<MyContainerDefinition>(myBlock.DefinitionId))
            {
                return;
            }

            MyEntity entity;
            // server previously sent the entity ob
            if (m_blockToEntityOb.TryGetValue(myBlock.Id, out var ob))
            {
                // The stored builder is used once and removed, so a later re-add of the same block
                // id builds a fresh entity from the definition.
                entity = Scene.LoadEntity(ob, null);
                m_blockToEntityOb.Remove(myBlock.Id);
            }
            else
            {

                entity = Scene.CreateEntity(myBlock.DefinitionId);
            }
            // Save is turned off on the entity; its state is written through this component's
            // Serialize instead, as a BlockToEntity entry.
            entity.Save = false;
            // Matrix and bounds come from the block's placement in the grid, so the entity is
            // positioned in grid-local space.
            Matrix localMatrix = m_gridDataComp.GetBlockLocalMatrix(myBlock);
            BoundingBox localBounds = m_gridDataComp.GetBlockLocalBounds(myBlock);
            entity.PositionComp.LocalAABB = localBounds;
            entity.PositionComp.SetLocalMatrix(localMatrix);
            m_blockToEntity.Add(myBlock.Id, entity);
            // Attached with preserveWorldPos false, unlike the container-add, merge and split
            // paths, which pass true.
            AddToHierarchy(entity, myBlock.Id);
            
            // Only the server turns off object-builder streaming for the new entity.
            if (!MySession.Static.IsServer)
            {
                return;
            }
            if (MyExternalReplicable.FindByObject(entity) is MyEntityReplicable<MyEntity> entityReplicable)
            {
                entityReplicable.ShouldStreamObjectBuilder = false;
            }


            IMyMultiplayerComponent entityMultiplayer = entity.Get<IMyMultiplayerComponent>();
            if (entityMultiplayer != null)
            {
                entityMultiplayer.ShouldStreamEntityObjectBuilder = false;
            }
        }

        /// <summary>
        /// Binds the entity's block component, if it has one, to this grid and block, then attaches
        /// the entity as a child; the third AddChild argument is true here but false in the merge
        /// and split paths.
        /// </summary>
        void AddToHierarchy(MyEntity blockEntity, BlockId blockId, bool preserveWorldPos = false)
        {
            blockEntity.Components.Get<MyBlockComponent>()?.SetBlock(blockId, m_gridDataComp);
            AddChild(blockEntity, preserveWorldPos, true);
        }

        public bool Contains(MyBlock block)
        {
            return m_blockToEntity.ContainsKey(block.Id);
        }

        /// <summary>
        /// Returns null for blocks without an entity, including every block whose definition is not
        /// a container definition.
        /// </summary>
        public MyEntity GetBlockEntity(BlockId blockId)
        {
            if (m_blockToEntity.TryGetValue(blockId, out MyEntity entity))
                return entity;
            return null;
        }

        /// <summary>
        /// Each direct child is tested in its own local space against its local AABB; hits are
        /// added and then searched recursively with the original world box. A missed child is not
        /// descended into, so its children are never reported.
        /// </summary>
        public override void QueryBounds(in BoundingBoxD bounds, List<MyEntity> result)
        {
            foreach (MyHierarchyComponent child in Children)
            {
                // The world box is turned into an identity-oriented box and moved by the inverse
                // world matrix, so a rotated child is tested against its exact local bounds.
                OrientedBoundingBoxD localObb = new OrientedBoundingBoxD(bounds.Center, bounds.HalfExtents, Quaternion.Identity);
                MatrixD worldMatrixInv = child.Entity.PositionComp.WorldMatrixInvScaled;
                localObb.Transform(ref worldMatrixInv);
                BoundingBox localBounds = child.Entity.PositionComp.LocalAABB;
                if (!localObb.Intersects(ref localBounds))
                    continue;
                result.Add(child.Entity);
                if (child.Entity?.Hierarchy?.ChildCount > 0)
                    child.Entity.Hierarchy.QueryBounds(bounds, result);
            }
        }

        public override void QueryLine(in LineD line, List<MyLineSegmentOverlapResult<MyEntity>> result)
        {
            // distance is shared across children; each hit records the value the intersection
            // wrote for that child, measured in that child's local space.
            float distance = 0;
            foreach (MyHierarchyComponent child in Children)
            {
                // Narrowed to single precision after the transform to match LocalAABB.
                Line localLine = (Line)line.Transform(child.Entity.PositionComp.WorldMatrixInvScaled);
                if (!child.Entity.PositionComp.LocalAABB.Intersects(localLine, ref distance))
                    continue;
                result.Add(new MyLineSegmentOverlapResult<MyEntity>
                {
                    Distance = distance,
                    Element = child.Entity
                });
                if (child.Entity?.Hierarchy?.ChildCount > 0)
                    child.Entity.Hierarchy.QueryLine(line, result);
            }
        }

        public override void QuerySphere(in BoundingSphereD sphere, List<MyEntity> result)
        {
            foreach (MyHierarchyComponent child in Children)
            {
                // Same local-space test with a sphere, narrowed to single precision to match
                // LocalAABB.
                BoundingSphereD localSphere = sphere.Transform(child.Entity.PositionComp.WorldMatrixInvScaled);
                if (!child.Entity.PositionComp.LocalAABB.Intersects((BoundingSphere)localSphere))
                    continue;
                result.Add(child.Entity);
                if (child.Entity?.Hierarchy?.ChildCount > 0)
                    child.Entity.Hierarchy.QuerySphere(sphere, result);
            }
        }

        /// <summary>
        /// Writes one BlockToEntity per mapped block, holding the raw id value and the entity's
        /// builder; blocks without an entity are not written.
        /// </summary>
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_GridHierarchyComponent ob = (MyObjectBuilder_GridHierarchyComponent) base.Serialize(copy);
            ob.BlockToEntityMap = new MySerializableList<MyObjectBuilder_GridHierarchyComponent.BlockToEntity>(m_blockToEntity.Count);
            foreach (var kv in m_blockToEntity)
            {
                MyObjectBuilder_GridHierarchyComponent.BlockToEntity t = new MyObjectBuilder_GridHierarchyComponent.BlockToEntity
                {
                    BlockId = kv.Key.Value,
                    Entity = kv.Value.GetObjectBuilder(false)
                };
                ob.BlockToEntityMap.Add(t);
            }
            return ob;
        }

        /// <summary>
        /// A builder whose block already has an entity is re-applied with Init. Otherwise an entity
        /// is loaded only if the grid already has the block; entries for unknown blocks are dropped
        /// and not kept in m_blockToEntityOb.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            var ob = (MyObjectBuilder_GridHierarchyComponent) builder;
            foreach (MyObjectBuilder_GridHierarchyComponent.BlockToEntity bte in ob.BlockToEntityMap)
            {
                if (m_blockToEntity.TryGetValue((BlockId)bte.BlockId, out var entity))
                {
                    entity.Init(bte.Entity);
                }
                else
                {
                    MyObjectBuilder_EntityBase entityOb = bte.Entity;
                    // A builder with no position gets the block's local matrix, so the loaded
                    // entity starts at its block.
                    if (entityOb.PositionAndOrientation == null)
                    {
                        // put in local positions if block not loaded yet
                        MyBlock myBlock = m_gridDataComp.GetBlock((BlockId)bte.BlockId);
                        if (myBlock != null)
                        {
                            Matrix localMatrix = m_gridDataComp.GetBlockLocalMatrix(myBlock);
                            entityOb.PositionAndOrientation = new MyPositionAndOrientation(localMatrix);
                        }
                    }

                    // Looked up again because the lookup above only runs when the builder had no
                    // position.
                    MyBlock block = m_gridDataComp.GetBlock((BlockId)bte.BlockId);

                    if (block != null)
                    {
                        // Unlike OnBlockAdded, the entity is not passed through AddToHierarchy
                        // here; OnAddedToContainer does that for every mapped entity.
                        MyEntity blockEntity = Scene.LoadEntity(bte.Entity, this, recursively: true);
                        BoundingBox localBounds = m_gridDataComp.GetBlockLocalBounds(block);
                        blockEntity.PositionComp.LocalAABB = localBounds;
                        m_blockToEntity.Add((BlockId)bte.BlockId, blockEntity);
                        blockEntity.Components.Get<MyBlockComponent>()?.SetBlock((BlockId)bte.BlockId, m_gridDataComp);
                        // just loaded entity ob, no need to stream it again
                        if (MyExternalReplicable.FindByObject(blockEntity) is MyEntityReplicable<MyEntity> entityReplicable)
                        {
                            entityReplicable.ShouldStreamObjectBuilder = false;
                        }
                        
                        // just loaded entity ob, no need to stream it again
                        IMyMultiplayerComponent entityMultiplayer = blockEntity.Get<IMyMultiplayerComponent>();
                        if (entityMultiplayer != null)
                        {
                            entityMultiplayer.ShouldStreamEntityObjectBuilder = false;
                        }
                    }
                }
            }
        }

        public override bool IsSerialized => true;

        /// <summary>
        /// Network event: stores the builder sent for a block, replacing any earlier one, so
        /// OnBlockAdded loads the entity from it instead of creating one from the definition. A
        /// builder for a block that already has an entity is stored but never used.
        /// </summary>
        [Event, Reliable, Broadcast]
        void PushEntityToClient(BlockId blockId, MyObjectBuilder_EntityBase entityOb)
        {
            m_blockToEntityOb[blockId] = entityOb;
        }
    }
}
