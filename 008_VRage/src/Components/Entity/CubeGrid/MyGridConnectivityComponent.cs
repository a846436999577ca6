/*
 * Keeps an undirected graph of which blocks on a grid touch each other, keyed by block id, and
 * splits the grid into separate entities when removals break that graph apart. Added blocks
 * reported by MyGridDataComponent are handed to MyBlockAdjacencyResolve together with this
 * component. Removed blocks are unlinked from every neighbour, and then DetectSplits runs. On the
 * server, DetectSplits flood-fills tags to count the connected pieces and keeps piece 0 in place.
 * For every other piece it creates and replicates a new grid, tells clients to repeat the move
 * through PerformSplit_Client, and runs MyGridSplitting. The m_merging and m_splitting flags and a
 * suspend counter hold back these reactions while blocks are moved in bulk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using VRage.Components.Entity.Camera;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ModAPI;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Library.Threading;
using VRage.Logging;
using VRage.Manager;
using VRage.Network;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Systems.CoordinateSystem;
using VRage.Utils;
using VRage.Voxels;
using VRageMath;
using VRageRender;
using Color = VRageMath.Color;

namespace VRage.Components.Entity.CubeGrid
{
    using ObjectBuilders.Components.Entity.Grid;

    /// <summary>
    /// Component containing info about adjacency between blocks on grid.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_GridConnectivityComponent))]
    [MyDependency(typeof(MyGridDataComponent))]
    [ReplicatedComponent]
    public class MyGridConnectivityComponent : MyEntityComponent, IComponentDebugDraw
    {
        /// <summary>
        /// Shared by BeforeGridSplit and AfterGridSplit; blocksMoved is the list of blocks taken
        /// from originalEntity into splitEntity.
        /// </summary>
        public delegate void GridSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved);

        /// <summary>
        /// Raised by MyGridSplitting.Perform on the source component once blocks have moved, the
        /// split shape has been rebuilt and the pruning structure updated, but before the server
        /// copies velocities or the coordinate system.
        /// </summary>
        public event GridSplit AfterGridSplit;
        
        /// <summary>
        /// Raised on the source component before any adjacency or block data has moved, so handlers
        /// see both grids in their pre-split state.
        /// </summary>
        public event GridSplit BeforeGridSplit;
        
        public delegate void ConnectivityChanged(BlockAdjacency blockAdjacency1, BlockAdjacency blockAdjacency2,
            ref BoundingBox connectionBB);

        /// <summary>
        /// Raised only from ConnectBlocks, and only when a new pair is linked; a pair that is
        /// already neighbours raises nothing.
        /// </summary>
        public event ConnectivityChanged OnBlocksConnected;

        /// <summary>
        /// When set, CanConnectAdjacentBlocks returns this resolver's answer and box instead of the
        /// default midpoint box.
        /// </summary>
        public AdjacencyResolverDelegate AdjacencyResolver;

        public delegate bool AdjacencyResolverDelegate(MyBlock block1, MyBlock block2,
            out BoundingBox outConnectionBBox);
        
        /// <summary>
        /// Structure that marks a connection to an adjacent block.
        /// </summary>
        public struct BlockAdjacencyConnection
        {
            /// <summary>
            /// Adjacent block adjacency.
            /// </summary>
            public BlockAdjacency Adjacency;
            
            /// <summary>
            /// Bounding box of connected blocks in our block's local space.
            /// </summary>
            public BoundingBox BoundingBox;

            /// <summary>
            /// Creates construction adjacency with given block adjacency and connection bounding box values.
            /// </summary>
            /// <param name="adjacency">Other block adjacency.</param>
            /// <param name="connectionBoundingBox">Connection bounding box in our block's local space.</param>
            public BlockAdjacencyConnection(BlockAdjacency adjacency, ref BoundingBox connectionBoundingBox)
            {
                Adjacency = adjacency;
                BoundingBox = connectionBoundingBox;
            }
        }

        /// <summary>
        /// Defines construction adjacency between a block and another block.
        /// </summary>
        public class BlockAdjacency
        {
            /// <summary>
            /// Represented block.
            /// </summary>
            public readonly MyBlock Self;

            /// <summary>
            /// List of connected blocks.
            /// </summary>
            public readonly List<BlockAdjacencyConnection> Connections = new List<BlockAdjacencyConnection>();

            /// <summary>
            /// Tag that can be used to tag blocks in an independent clusters. For example, graph component id when
            /// computing independent components of the graph.
            /// </summary>
            public int Tag;

            /// <summary>
            /// Create construction adjacency object for given block.
            /// </summary>
            /// <param name="self"></param>
            public BlockAdjacency(MyBlock self)
            {
                // Self can be null, because GetBlockAdjacency hands out such unregistered objects
                // for null blocks.
                Self = self;
            }

            public override string ToString()
            {
                return $"Adj. of {Self.Id} ({Connections.Count} blocks)";
            }
        }
        
        /// <summary>
        /// Map between block id and their adjacency.
        /// </summary>
        private readonly Dictionary<BlockId, BlockAdjacency> m_blockAdjacencies = new Dictionary<BlockId, BlockAdjacency>(BlockId.Comparer);

        /// <summary>
        /// Component containing info about blocks saved in the container.
        /// </summary>
        private MyGridDataComponent m_gridDataComp;

        /// <summary>
        /// True from OnBeforeMerge until partway through OnAfterMerge. While it is set,
        /// OnBlockAdded ignores blocks, so merged blocks are not resolved before the other grid's
        /// adjacencies have been taken over.
        /// </summary>
        private bool m_merging;

        /// <summary>
        /// Set on both the source and split components by MyGridSplitting.Perform while blocks
        /// move. It stops OnBlockAdded from resolving and stops removals from running split
        /// detection.
        /// </summary>
        private bool m_splitting;

        /// <summary>
        /// Used to optimize extremely huge number of disconnects (when the split is not needed).
        /// </summary>
        private int m_suspendSplitDetectionCounter = 0;

        /// <summary>
        /// True if the optimization failed and the subgrids remain connected through the RemoveBlock sequence.
        /// </summary>
        private bool m_missedConnectivityRemoval = false;

        /// <summary>
        /// Gets adjacencies between given block and all of its physically connected neighbours.
        /// </summary>
        /// <param name="block">Block to get neighbours for.</param>
        /// <returns>List of neighbours in construction adjacency form.</returns>
        public BlockAdjacency GetBlockAdjacency(MyBlock block)
        {
            // A null block gets a fresh object that is not stored in the map and has an empty
            // Connections list, so callers can loop over it without a null check.
            if (block == null)
                return new BlockAdjacency(null);
            BlockAdjacency adj;
            // A missing entry is created and stored, so even a plain query registers the block. An
            // entry with no connections counts as its own piece in RecomputeGraphComponents.
            if (m_blockAdjacencies.TryGetValue(block.Id, out adj))
                return adj;

            adj = new BlockAdjacency(block);
            m_blockAdjacencies.Add(block.Id, adj);
            return adj;
        }

        /// <summary>
        /// Tests physical adjacency between given blocks.
        /// </summary>
        /// <param name="block1"></param>
        /// <param name="block2"></param>
        /// <returns></returns>
        public bool AreNeighbours(MyBlock block1, MyBlock block2)
        {
            if (block1 == null || block2 == null)
                return false;
            // Looks the block up (creating an entry if needed) and scans its connections linearly,
            // comparing block objects by reference.
            var connectivityComponent = GetBlockAdjacency(block1);
            foreach (var blockAdjacencyConnection in connectivityComponent.Connections)
            {
                if (blockAdjacencyConnection.Adjacency.Self == block2)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Connects given blocks in adjacency.
        /// </summary>
        /// <param name="block1">Block 1.</param>
        /// <param name="block2">Block 2.</param>
        public void ConnectBlocks(MyBlock block1, MyBlock block2, ref BoundingBox connectionBB)
        {
            if (block1 == null || block2 == null)
                return;
            // The duplicate guard keeps each link listed exactly once on each side and stops
            // OnBlocksConnected from firing twice for one pair.
            if (AreNeighbours(block1, block2))
                return;
            var adj1 = GetBlockAdjacency(block1);
            var adj2 = GetBlockAdjacency(block2);
            // Both sides store the same box in this grid's local space; the link is mirrored so
            // the graph stays undirected.
            adj1.Connections.Add(new BlockAdjacencyConnection(adj2, ref connectionBB));
            adj2.Connections.Add(new BlockAdjacencyConnection(adj1, ref connectionBB));
            OnBlocksConnected?.Invoke(adj1, adj2, ref connectionBB);
        }

        /// <summary>
        /// Looks up or creates both adjacencies before unlinking them, so unknown blocks end up
        /// registered with no connections.
        /// </summary>
        public void DisconnectBlocks(MyBlock block1, MyBlock block2)
        {
            if (block1 == null || block2 == null)
                return;
            var adj1 = GetBlockAdjacency(block1);
            var adj2 = GetBlockAdjacency(block2);
            DisconnectBlocks(adj1, adj2);
        }

        public void DisconnectBlocks(BlockAdjacency blockAdj1, BlockAdjacency blockAdj2)
        {
            // Walks backwards so that removing entry i never skips an entry not yet checked; every
            // matching entry is removed, not just the first.
            for (int i = blockAdj1.Connections.Count - 1; i >= 0; i--)
            {
                if (blockAdj1.Connections[i].Adjacency == blockAdj2)
                {
                    blockAdj1.Connections.RemoveAtFast(i);
                }
            }
            for(int i = blockAdj2.Connections.Count - 1; i >= 0; i--)
            {
                if (blockAdj2.Connections[i].Adjacency == blockAdj1)
                {
                    blockAdj2.Connections.RemoveAtFast(i);
                }
            }
            // Links are always removed first. Split detection is skipped during a split, deferred
            // by setting m_missedConnectivityRemoval while suspended, and otherwise done as a full
            // recompute.
            if(m_splitting)
                return;
            if (m_suspendSplitDetectionCounter > 0)
            {
                m_missedConnectivityRemoval = true;
                return;
            }
            DetectSplits();
        }

        /// <summary>
        /// Without a resolver, the result is true for any two non-null blocks. The box is centred
        /// at the midpoint of their local positions with a half-extent of a quarter of the grid
        /// Size. Example: positions (0,0,0) and (2,0,0) with Size 2 give centre (1,0,0),
        /// half-extent 0.5, and x from 0.5 to 1.5.
        /// </summary>
        internal bool CanConnectAdjacentBlocks(MyBlock block1, MyBlock block2, out BoundingBox outConnectionBBox)
        {
            // The out box is set before the null check, so a false result always comes with an
            // empty box.
            outConnectionBBox = new BoundingBox();
            if (block1 == null || block2 == null)
                return false;
            if (AdjacencyResolver != null)
                return AdjacencyResolver(block1, block2, out outConnectionBBox);
            var block1LocalPos = m_gridDataComp.GetBlockLocalTransform(block1).Position;
            var block2LocalPos = m_gridDataComp.GetBlockLocalTransform(block2).Position;
            var avgPos = (block1LocalPos + block2LocalPos) * 0.5f;
            var size = m_gridDataComp.Size * 0.25f;
            outConnectionBBox = BoundingBox.CreateFromHalfExtent(avgPos, size);
            return true;
        }

        /// <summary>
        /// Recomputes the connection graph components.
        /// </summary>
        /// <returns>Number of graph components.</returns>
        private int RecomputeGraphComponents()
        {
            // The stack is borrowed from the pool for every flood fill and returned at the end;
            // FloodFillTag clears it on entry and exit.
            var stack = PoolManager.Get<Stack<BlockAdjacency>>();
            
            // -1 marks an entry as unvisited. Piece numbers start at 0, so the tags end up as
            // 0..n-1, which the overload below uses as list indices.
            ResetBlockTags(-1);

            int graphComponents = 0;
            // Each entry still at -1 starts a new fill, while entries reached by earlier fills
            // already carry a tag. Example: A–B linked and C alone gives A and B tag 0, C tag 1,
            // and a return of 2. An empty map returns 0.
            foreach (var pair in m_blockAdjacencies.Values)  
            {
                if (pair.Tag == -1)
                {
                    FloodFillTag(pair, graphComponents, stack);
                    graphComponents++;
                }
            }

            PoolManager.Return(ref stack);

            return graphComponents;
        }

        /// <summary>
        /// Recomputes the connection graph components and writes them into the list.
        /// </summary>
        /// <param name="connectedComponents">The list to write the disconnected components into.</param>
        /// <param name="thresholdToFillList">If the number of components is below this value, nothing is written into the list and null is returned.</param>
        /// <returns></returns>
        private int RecomputeGraphComponents(out List<ConnectedGraphComponent> connectedComponents, int thresholdToFillList = 2)
        {
            // With the default threshold of 2, a grid that is still one piece allocates no list
            // and gets null.
            int componentCount = RecomputeGraphComponents();
            if (componentCount >= thresholdToFillList)
            {
                connectedComponents = new List<ConnectedGraphComponent>(componentCount);
                for (int i = 0; i < componentCount; i++)
                {
                    connectedComponents.Add(new ConnectedGraphComponent());
                }
                foreach (var blockAdjacency in m_blockAdjacencies.Values)
                {
                    // Depends on the tags 0..count-1 just written by the recompute; the order of
                    // blocks in a piece follows dictionary enumeration.
                    connectedComponents[blockAdjacency.Tag].Blocks.Add(blockAdjacency.Self);
                }
            }
            else
            {
                connectedComponents = null;
            }
            return componentCount;
        }

        /// <summary>
        /// Calls nest and each one must be matched by ResumeSplitDetection; while the counter is
        /// above zero, removals only set m_missedConnectivityRemoval.
        /// </summary>
        public void SuspendSplitDetection()
        {
            ++m_suspendSplitDetectionCounter;
        }

        /// <summary>
        /// Caller should assert whether the connectivity grid is connected.
        /// </summary>
        /// <returns>True if full re-computation of the subgrids was performed.</returns>
        public bool ResumeSplitDetection()
        {
            // A resume with no matching suspend triggers Debug.Fail and returns true without
            // touching the counter.
            if (m_suspendSplitDetectionCounter == 0)
            {
                Debug.Fail("Connectivity - no split detection to resume");
                return true;
            }
            --m_suspendSplitDetectionCounter;
            // Only the outermost resume runs the deferred DetectSplits, and only if a link or
            // block was removed while suspended; the flag is cleared afterwards.
            if (m_suspendSplitDetectionCounter == 0 && m_missedConnectivityRemoval)
            {
                DetectSplits();
                m_missedConnectivityRemoval = false;
            }
            // True whenever the counter reached zero, whether or not a detection ran.
            return m_suspendSplitDetectionCounter == 0;
        }

        /// <summary>
        /// Also called directly by Deserialize and OnAfterMerge with a null gridData; resolution
        /// always uses this component's m_gridDataComp.
        /// </summary>
        private void OnBlockAdded(MyBlock block, MyGridDataComponent gridData)
        {
            if (m_merging)
                return;
            if (m_splitting)
                return;
            ProfilerShort.Begin("Connectivity - OnBlockAdded");
            {
                // The resolver gets this component along with the block and grid data.
                var resolveAdjacency = new MyBlockAdjacencyResolve(block, m_gridDataComp, this);
                resolveAdjacency.Perform();
            }
            ProfilerShort.End();
        }

        private void OnBlockRemoved(MyBlock block, MyGridDataComponent gridData)
        {
            // A block with no entry skips the unlinking, but split detection below still runs.
            if (m_blockAdjacencies.TryGetValue(block.Id, out var blockAdj))
            {
                // Only the neighbours' back-references need removing; the block's own list is
                // dropped along with its map entry.
                foreach (var connection in blockAdj.Connections)
                {
                    var otherAdj = connection.Adjacency;
                    for(int i = otherAdj.Connections.Count - 1; i >= 0; i--)
                    {
                        if(otherAdj.Connections[i].Adjacency == blockAdj)
                        {
                            otherAdj.Connections.RemoveAtFast(i);
                        }
                    }
                }
                m_blockAdjacencies.Remove(block.Id);
            }
            // During a split, MyGridSplitting removes blocks whose adjacencies were already moved
            // to the other grid, so a recompute here would see a grid that is in the middle of
            // changing.
            if(m_splitting)
                return;
            if (m_suspendSplitDetectionCounter > 0)
            {
                m_missedConnectivityRemoval = true;
                return;
            }
            // Each removal that is not suspended triggers a full recompute over all adjacencies,
            // which is why bulk removals should be wrapped in Suspend/Resume.
            DetectSplits();
        }

        private void DetectSplits()
        {
            // Only the server decides splits. Clients do nothing here and instead repeat the
            // server's split when PerformSplit_Client arrives.
            if (MySession.Static.IsServer)
            {
                // Fewer than two pieces means the grid is still connected; graphComponents is null
                // in that case.
                if(RecomputeGraphComponents(out var graphComponents, 2) < 2)
                    return;

                PoolManager.Get(out List<BlockId> blockIdsToMove);

                // Example: three pieces create two new grids, for pieces 1 and 2, while piece 0
                // stays.
                for (int i = 1; i < graphComponents.Count; ++i) // i=1 - Keep the first component in the original grid
                {
                    // The new grid uses this grid's definition and world matrix, so the
                    // source-to-split transform in MyGridSplitting starts from matching frames.
                    var splitGrid = Scene.CreateEntity(m_gridDataComp.Entity.DefinitionId.Value);
                    splitGrid.PositionComp.SetWorldMatrix(Entity.WorldMatrix, null, false);
                    Scene.ActivateEntity(splitGrid);
                    // Replicate the empty entity.
                    MyMultiplayer.ReplicateImmediately(splitGrid, m_gridDataComp.Entity);

                    // One pooled id list is reused for each piece: it is cleared and its capacity
                    // grown to the piece size.
                    blockIdsToMove.Clear();
                    blockIdsToMove.Capacity = Math.Max(blockIdsToMove.Capacity, graphComponents[i].Blocks.Count);

                    foreach (var block in graphComponents[i].Blocks)
                        blockIdsToMove.Add(block.Id);

                    // On a replication server, the children of both grids' replicables are pushed
                    // before the block move and refreshed after it, which brackets the transfer.
                    if(MyMultiplayer.Static?.ReplicationLayer is MyReplicationServer replicationLayer)
                    {
                        replicationLayer.PushChildren(replicationLayer.GetProxyTarget(Entity) as IMyReplicable);
                        replicationLayer.PushChildren(replicationLayer.GetProxyTarget(splitGrid) as IMyReplicable);
                    }

                    // Sends the new grid id and the ids of the moving blocks. Clients look the
                    // blocks up by id in their own grid data, and this is raised before the server
                    // performs its own split below.
                    MyMultiplayer.RaiseBlockingEvent(this, splitGrid.Get<MyGridConnectivityComponent>(), x => x.PerformSplit_Client, splitGrid.Id, blockIdsToMove);
                    
                    // The server runs the same MyGridSplitting procedure that clients run from the
                    // event.
                    var splitting = new MyGridSplitting(Entity, splitGrid, graphComponents[i].Blocks);
                    splitting.Perform();

                    if(MyMultiplayer.Static?.ReplicationLayer is MyReplicationServer replicationLayerPost)
                    {
                        replicationLayerPost.Replicables.RefreshChildren(replicationLayerPost.GetProxyTarget(Entity) as IMyReplicable);
                        replicationLayerPost.Replicables.RefreshChildren(replicationLayerPost.GetProxyTarget(splitGrid) as IMyReplicable);
                    }
                }

                PoolManager.Return(ref blockIdsToMove);
            }
        }

        /// <summary>
        /// Split following our split procedure replicated from the server.
        /// </summary>
        [Event(null, 543), Reliable, Blocking, Broadcast]
        private void PerformSplit_Client(EntityId splitGridId, List<BlockId> blocksIdsToMove)
        {
            // Ids that do not resolve to a block in this client's grid data are skipped, so the
            // client moves only the blocks it knows.
            PoolManager.Get(out List<MyBlock> blocks);

            // If the split grid has not arrived on this client, it logs an error and does no
            // split.
            if (!Scene.TryGetEntity(splitGridId, out MyEntity splitGrid))
            {
                MyLog.Default.Error($"PerformSplit_Client: Entity {splitGridId} does not exist on the client!");
                return;
            }

            foreach (var id in blocksIdsToMove)
            {
                var block = m_gridDataComp.GetBlock(id);
                if(block != null)
                    blocks.Add(block);
            }

            MyGridSplitting splitting = new MyGridSplitting(Entity, splitGrid, blocks);
            splitting.Perform();

            PoolManager.Return(ref blocks);
        }

        /// <summary>
        /// Marks all reachable blocks with given tag. Tags will be overwritten with this clusters tag.
        /// </summary>
        /// <param name="initial">Starting point for search.</param>
        /// <param name="tag">Tag id.</param>
        private void FloodFillTag(BlockAdjacency initial, int tag, Stack<BlockAdjacency> pooledStack = null)
        {
            // Depth-first walk with an explicit stack, so no recursion depth builds up on large
            // grids; a new stack is made if none is passed.
            Stack<BlockAdjacency> stack = pooledStack ?? new Stack<BlockAdjacency>();
            
            stack.Clear();
            stack.Push(initial);
            
            while (stack.Count > 0)
            {
                BlockAdjacency blockAdjacency = stack.Pop();

                // A block can be pushed more than once through different neighbours, and later
                // pops are skipped. Any entry already holding this tag also stops the fill, which
                // is why RecomputeGraphComponents resets to -1 and uses fresh numbers.
                if(blockAdjacency.Tag == tag)
                    continue;

                blockAdjacency.Tag = tag;

                foreach (var connection in blockAdjacency.Connections)
                {
                    if (connection.Adjacency.Tag != tag)
                    {
                        stack.Push(connection.Adjacency);
                    }
                }
            }

            // Leaves a pooled stack empty for its next user.
            stack.Clear();
        }

        /// <summary>
        /// Resets all block tags to new value.
        /// </summary>
        /// <param name="newTagValue"></param>
        private void ResetBlockTags(int newTagValue)
        {
            foreach (var pair in m_blockAdjacencies.Values)
            {
                pair.Tag = newTagValue;
            }
        }

        public override bool IsSerialized
        {
            get { return true; }
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            // Rebuilds the adjacency by resolving every block in the grid data. It needs
            // m_gridDataComp, which is set in OnAddedToContainer, and does nothing for any block
            // while m_merging or m_splitting is true.
            foreach (var block in m_gridDataComp.Blocks)
            {
                OnBlockAdded(block, null);
            }
            
        }

        /// <summary>
        /// Structure for storing connected graph components.
        /// </summary>
        public class ConnectedGraphComponent
        {
            /// <summary>
            /// Filled by RecomputeGraphComponents; a piece's index in the list equals the Tag of
            /// its blocks.
            /// </summary>
            public readonly List<MyBlock> Blocks = new List<MyBlock>();
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // Relies on the declared MyGridDataComponent dependency being present; this
            // subscription is what drives all adjacency and split work.
            m_gridDataComp = Container.Get<MyGridDataComponent>();
            m_gridDataComp.BlockAdded += OnBlockAdded;
            m_gridDataComp.BlockRemoved += OnBlockRemoved;
            m_gridDataComp.BeforeMerge += OnBeforeMerge;
            m_gridDataComp.AfterMerge += OnAfterMerge;
        }

        private void OnBeforeMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            // Only raises the flag; OnAfterMerge clears it.
            m_merging = true;
        }

        private void OnAfterMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            // Takes over the other grid's BlockAdjacency objects themselves, not copies.
            // Dictionary.Add throws if a block id is already present here.
            var otherConnGrid = otherGridData.Container.Get<MyGridConnectivityComponent>();
            foreach (var adjacency in otherConnGrid.m_blockAdjacencies)
            {
                BlockAdjacency adj = adjacency.Value;
                for (int c = 0; c < adj.Connections.Count; c++)
                {
                    var conn = adj.Connections[c];
                    // Maps the other grid's local space into the final grid's local space: the
                    // other grid's world matrix times the final grid's inverse world matrix.
                    var wtx = otherGridData.Entity.WorldMatrix * finalGridData.Entity.PositionComp.WorldMatrixInvScaled;
                    // Because each link is listed on both sides, both sides' boxes get
                    // re-expressed in the final frame.
                    var localBox = (BoundingBox)conn.BoundingBox.Transform(ref wtx);
                    adj.Connections[c] = new BlockAdjacencyConnection(adj.Connections[c].Adjacency, ref localBox);
                }
                m_blockAdjacencies.Add(adjacency.Key, adjacency.Value);
            }
            // The flag is cleared before the other grid's blocks are re-added, so OnBlockAdded
            // resolves them and can link blocks across the former boundary.
            m_merging = false;
            foreach (var block in otherBlocks)
            {
                OnBlockAdded(block, null);
            }
        }

        /// <summary>
        /// Splitting work encapsulation.
        /// </summary>
        public struct MyGridSplitting
        {
            private readonly MyGridDataComponent m_sourceGridData;
            private readonly MyGridDataComponent m_splitGridData;
            private readonly MyGridConnectivityComponent m_sourceConnectivity;
            private readonly MyGridConnectivityComponent m_splitConnectivity;
            private readonly MyGridHierarchyComponent m_sourceHierarchy;
            private readonly MyGridHierarchyComponent m_splitHierarchy;
            private readonly List<MyBlock> m_blocksToExtract;
            /// <summary>
            /// Coordinate system id of the source, captured at construction and used on the server
            /// to register a static split grid.
            /// </summary>
            private readonly long m_coordSysOrig;
            
            /// <summary>
            /// Checks every component needed on both grids and throws ArgumentException naming the
            /// grid parameter; nothing changes until Perform is called.
            /// </summary>
            public MyGridSplitting(MyEntity sourceGrid, MyEntity splitGrid, List<MyBlock> blocksToExtract)
            {
                m_sourceGridData = sourceGrid.Components.Get<MyGridDataComponent>();
                if (m_sourceGridData == null)
                    throw new ArgumentException("GridSplitting initialization failed: Grid does not contain grid data component.",
                        "sourceGrid");
                m_splitGridData = splitGrid.Components.Get<MyGridDataComponent>();
                if (m_splitGridData == null)
                    throw new ArgumentException(
                        "GridSplitting initialization failed: Target split grid does not contain grid data component.", "splitGrid");
                m_sourceConnectivity = sourceGrid.Components.Get<MyGridConnectivityComponent>();
                if (m_sourceConnectivity == null)
                    throw new ArgumentException(
                        "GridSplitting initialization failed: Grid does not contain grid connectivity component.", "sourceGrid");
                m_splitConnectivity = splitGrid.Components.Get<MyGridConnectivityComponent>();
                if (m_splitConnectivity == null)
                    throw new ArgumentException(
                        "GridSplitting initialization failed: Target split grid does not contain grid connectivity component.",
                        "splitGrid");
                m_sourceHierarchy = sourceGrid.Components.Get<MyGridHierarchyComponent>();
                if (m_sourceHierarchy == null)
                    throw new ArgumentException(
                        "GridSplitting initialization failed: Grid does not contain grid hierarchy component.", "sourceGrid");
                m_splitHierarchy = splitGrid.Components.Get<MyGridHierarchyComponent>();
                if (m_splitHierarchy == null)
                    throw new ArgumentException(
                        "GridSplitting initialization failed: Target split grid does not contain grid hierarchy component.",
                        "splitGrid");
                m_blocksToExtract = blocksToExtract;
                if(m_blocksToExtract == null)
                    throw new ArgumentNullException("blocksToExtract");
                m_coordSysOrig = m_sourceGridData.CoordinateSystem;
            }

            public void Perform()
            {
                var original = m_sourceGridData.Entity;
                var split = m_splitGridData.Entity;

                // Throws before any event is raised or any data moves.
                if (!original.DefinitionId.HasValue)
                {
                    throw new InvalidOperationException();
                }

                m_sourceConnectivity.BeforeGridSplit?.Invoke(original, split, m_blocksToExtract);

                // Stop the graph dependent components from resetting anything (again, this is just an optimization).
                m_sourceConnectivity.m_splitting = true;
                // Both flags are set so that the RemoveBlock and AddBlock calls below trigger no
                // resolution or split detection on either side.
                m_splitConnectivity.m_splitting = true;

                // Maps source-local coordinates to split-local coordinates, used to re-express the
                // moved connection boxes.
                MatrixD sourceToSplit = original.PositionComp.WorldMatrix * split.PositionComp.WorldMatrixInvScaled;

                // Adjacency objects move across with their links intact; a block with no entry
                // here moves only in the block data pass below.
                foreach (var block in m_blocksToExtract)
                {
                    BlockAdjacency blockAdjacency;
                    if (m_sourceConnectivity.m_blockAdjacencies.TryGetValue(block.Id, out blockAdjacency))
                    {
                        for (int i = 0; i < blockAdjacency.Connections.Count; ++i)
                        {
                            var conn = blockAdjacency.Connections[i];
                            var localBox = (BoundingBox)conn.BoundingBox.Transform(ref sourceToSplit);
                            blockAdjacency.Connections[i] = new BlockAdjacencyConnection(blockAdjacency.Connections[i].Adjacency, ref localBox);
                        }
                        // Add throws if the split component already holds this id.
                        m_splitConnectivity.m_blockAdjacencies.Add(block.Id, blockAdjacency);
                        m_sourceConnectivity.m_blockAdjacencies.Remove(block.Id);
                    }
                }

                // Block data moves in a second pass, after all the adjacency entries have moved.
                foreach (var block in m_blocksToExtract)
                {
                    m_sourceGridData.RemoveBlock(block, false);
                    m_splitGridData.AddBlock(block, false);
                }

                // Only the split grid's shape is rebuilt here.
                var physicsShape = m_splitGridData.Entity.Get<MyGridPhysicsShapeComponent>();
                physicsShape?.RegenerateShapeNow();

                // The flags are cleared before AfterGridSplit runs, so handlers that add or remove
                // blocks get normal connectivity handling.
                m_sourceConnectivity.m_splitting = false;
                m_splitConnectivity.m_splitting = false;
                
                MyGamePruningStructure.MoveNow(m_splitGridData.Entity);
                
                m_sourceConnectivity.AfterGridSplit?.Invoke(original, split, m_blocksToExtract);
                
                if (MySession.Static.IsServer)
                {
                    // On the server, a static split grid joins the source's coordinate system if
                    // that system still exists, while a dynamic one takes the source's linear and
                    // angular velocity.
                    var splitPhysComp = m_splitConnectivity.Entity.Components.Get<MyPhysicsComponentBase>();
                    
                    if(splitPhysComp.IsStatic)
                    {
                        if (MyCoordinateSystem.Static.GetCoordSysById(m_coordSysOrig) != null)
                            MyCoordinateSystem.Static.RegisterCubeGrid(m_splitConnectivity.Entity, m_coordSysOrig);
                    }
                    else
                    {
                        splitPhysComp.AngularVelocity = original.Physics.AngularVelocity;
                        splitPhysComp.LinearVelocity = original.Physics.LinearVelocity;
                    }
                }
            }
        }

        /// <summary>
        /// Draws only blocks whose squared distance to the camera is at most 100, which is within
        /// 10 units. Each link is drawn as a line from 10% to 90% of the way between the two block
        /// centres, in grid world space.
        /// </summary>
        public void DebugDraw()
        {
            var camera = MyCameraComponent.ActiveCamera;
            var cameraPosition = camera.GetPosition();
            const float depthTestMax = 100;

            var wtx = Entity.PositionComp.WorldMatrix;
            foreach (var adj in m_blockAdjacencies.Values)
            {
                var selfWtx = m_gridDataComp.GetBlockLocalMatrix(adj.Self);
                var selfCenter = Vector3D.Transform(Vector3.Transform(adj.Self.Model.BoundingBox.Center, ref selfWtx),
                    ref wtx);
                if (!((cameraPosition - selfCenter).LengthSquared() > depthTestMax))
                {
                    Color selfColor = new Color();
                    // The colour comes from the low 32 bits of the block id, with alpha forced
                    // opaque; the neighbour's colour keeps its own alpha.
                    selfColor.PackedValue = (uint)adj.Self.Id.Value;
                    selfColor.A = 255;
                    foreach (var conn in adj.Connections)
                    {
                        var otherAdj = conn.Adjacency;
                        Color otherColor = new Color();
                        otherColor.PackedValue = (uint)otherAdj.Self.Id.Value;
                        var otherWtx = m_gridDataComp.GetBlockLocalMatrix(otherAdj.Self);
                        var otherCenter =
                            Vector3D.Transform(
                                Vector3.Transform(otherAdj.Self.Model.BoundingBox.Center, ref otherWtx), ref wtx);
                        // A link with an invalid box still gets its line, but no box; a valid box
                        // is drawn as an oriented box in the grid's frame, coloured with the
                        // average of the two block colours.
                        if (conn.BoundingBox.IsValid())
                        {
                            MyRenderProxy.DebugDrawLine3D(Vector3D.Lerp(selfCenter, otherCenter, 0.1),
                                Vector3D.Lerp(selfCenter, otherCenter, 0.9), selfColor, otherColor, false, false);
                            var bb = new OrientedBoundingBoxD(conn.BoundingBox, wtx);
                            Color connectionColor = new Color((selfColor.R + otherColor.R) / 2, (selfColor.G + otherColor.G) / 2,
                                (selfColor.B + otherColor.B) / 2);
                            connectionColor.A = 255;
                            MyRenderProxy.DebugDrawOBB(bb, connectionColor, 0.5f, false, true, false);
                        }
                        else
                        {
                            MyRenderProxy.DebugDrawLine3D(Vector3D.Lerp(selfCenter, otherCenter, 0.1),
                                Vector3D.Lerp(selfCenter, otherCenter, 0.9), selfColor, otherColor, false, false);
                        }
                    }
                }
            }
        }
    }
}
