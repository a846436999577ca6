/*
 * Keeps the block set of a cube grid entity and answers spatial questions about it. Blocks are
 * indexed twice: by BlockId in m_blocks, and by every grid cell they cover in m_posToBlocks.
 * m_blockPlaneCounter tracks the occupied extent, which becomes Min and Max; those bounds and the
 * definition's cell Size feed MyGridGeometry and MyGridWorldGeometry for all transforms, bounds
 * and cell enumeration. AddBlock and RemoveBlock update all three structures together, raise the
 * block events and, on the server, replicate the change through reliable broadcast events that
 * clients apply through the same methods. Merge moves another grid's blocks into this one through
 * an integer cell transform, and Serialize and Deserialize round-trip the blocks together with the
 * coordinate system id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage.Components.Entity.Camera;
using VRage.Components.Physics;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Library.Utils;
using VRage.Models;
using VRage.Network;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.Profiler;
using VRage.Scene;
using VRage.Serialization;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using Havok;
using VRage.Game.Models;

namespace VRage.Components.Entity.CubeGrid
{
    /// <summary>
    /// Init must run before any method that reads m_definition, which includes OnAddedToContainer,
    /// Size and every geometry helper. A definition of any other type leaves m_definition null.
    /// </summary>
    [ReplicatedComponent]
    [MyComponent(typeof(MyObjectBuilder_GridDataComponent))]
    public class MyGridDataComponent : MyEntityComponent, IMyEventProxy, IComponentDebugDraw
    {
        /// <summary>
        /// Signature shared by the per-block instance events; the handler receives the affected
        /// block and the grid that raised the event.
        /// </summary>
        public delegate void BlockDelegate(MyBlock block, MyGridDataComponent grid);

        /// <summary>
        /// Raised by Merge before any block moves. thisBlocks and otherBlocks are pooled snapshots
        /// of both grids that go back to the pool after AfterMerge, so handlers must not keep them.
        /// </summary>
        public delegate void BeforeMergeDelegate(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks = null, List<MyBlock> otherBlocks = null);

        /// <summary>
        /// Raised by Merge once every block of the other grid has been transformed and added here;
        /// thisBlocks still holds only the blocks this grid had before the merge.
        /// </summary>
        public delegate void AfterMergeDelegate(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks = null, List<MyBlock> otherBlocks = null);

        public struct MergeBlockPair
        {
            public long OldBlockId;
            public long NewBlockId;
        }

        /// <summary>
        /// Raised by AddBlock on every grid after the instance BlockAdded event, including adds
        /// made by Merge and by AddBlockClient. Deserialize does not raise it because it calls
        /// AddBlockInternal directly.
        /// </summary>
        public static event Action<MyGridDataComponent, MyBlock> BlockBuilt;
        public event BlockDelegate BlockAdded;
        /// <summary>
        /// BeforeBlockRemoved fires while the block is still present in every index. BlockRemoved
        /// fires after the block has been dropped and, for a server-side RemoveBlock, after the
        /// client event has been raised.
        /// </summary>
        public event BlockDelegate BeforeBlockRemoved;
        public event BlockDelegate BlockRemoved;
        /// <summary>
        /// Raised by NotifyBlockChanged only when every cell the block reports still lists that
        /// block.
        /// </summary>
        public event BlockDelegate BlockChanged;
        public event BeforeMergeDelegate BeforeMerge;
        public event AfterMergeDelegate AfterMerge;

        //holds all grid cells as key, block as value
        private readonly MyListDictionary<Vector3I, MyBlock> m_posToBlocks = new MyListDictionary<Vector3I, MyBlock>(Vector3I.Comparer);
        /// <summary>
        /// Id lookup that defines the grid's block set. BlockCount, Blocks, Serialize and the
        /// empty-grid checks all read this map, so it must stay in step with m_posToBlocks.
        /// </summary>
        private readonly Dictionary<BlockId, MyBlock> m_blocks = new Dictionary<BlockId, MyBlock>(m_initialStorageCapacity, BlockId.Comparer);
        /// <summary>
        /// Counts blocks per cell plane so that Min and Max follow the occupied extent. It holds an
        /// inclusive maximum, which the Max property turns into an exclusive one.
        /// </summary>
        private readonly MyGridDataBlockPlaneCounter m_blockPlaneCounter = new MyGridDataBlockPlaneCounter();

        private const int m_initialStorageCapacity = 32;
        private MyGridDataComponentDefinition m_definition;

        public MyGridDataComponent()
        {
        }

        /// <summary>
        /// On clients, an empty grid schedules SelfDestruct with a delay value of 1000.
        /// SelfDestruct checks the count again, so blocks added before it runs keep the entity
        /// open. Servers close emptied grids in RemoveBlock and ClearBlocks instead.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // Suicide if grid not valid on client.
            if (m_blocks.Count == 0 && !MyMultiplayer.IsServer)
            {
                AddScheduledCallback(SelfDestruct, 1000);
            }
        }

        /// <summary>
        /// Scheduled callback; it ignores deltaFrames and closes the entity only if the grid is
        /// still empty when it runs.
        /// </summary>
        [Update(false)]
        private void SelfDestruct(long deltaFrames)
        {
            if (m_blocks.Count == 0)
            {
                Entity.Close();
            }
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // With blocks present, the local box spans the Min to Max cells. An empty grid gets a
            // one-cell cube at the origin, so Size 2.5 gives (0,0,0) to (2.5,2.5,2.5) and the
            // entity still has a nonzero box.
            if (m_blocks.Count > 0)
                Entity.PositionComp.LocalAABB = LocalBoundingBox;
            else
                Entity.PositionComp.LocalAABB = new BoundingBox(new Vector3(0,0,0),new Vector3(m_definition.Size,m_definition.Size,m_definition.Size));
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // The 'as' cast yields null for any other definition type, and later reads of
            // m_definition would then throw NullReferenceException.
            m_definition = definition as MyGridDataComponentDefinition;
        }

        /// <summary>
        /// Indexes the block and, on the server, broadcasts its serialized form to clients unless
        /// syncMp is false. It then raises BlockAdded followed by the static BlockBuilt. Merge
        /// passes false because clients replay the merge themselves through Merge_Client. The
        /// result comes from AddBlockInternal, which returns false when the block was already
        /// listed at one of its cells.
        /// </summary>
        public bool AddBlock(MyBlock block, bool syncMp = true)
        {
            ProfilerShort.Begin("Add block internal");
            bool added = AddBlockInternal(block);
            // MySession.Static.IsServer gates replication, so a client that calls this with syncMp
            // true sends nothing.
            if (MySession.Static.IsServer && syncMp)
                MyMultiplayer.RaiseEvent(this, x => x.AddBlockClient, block.Serialize());
            ProfilerShort.BeginNextBlock("Invoke Block Added");
            BlockAdded?.Invoke(block, this);
            ProfilerShort.BeginNextBlock("Invoke Block Built Static");
            BlockBuilt?.Invoke(this, block);
            ProfilerShort.End();
            return added;
        }

        /// <summary>
        /// The check pass covers every cell before anything is written, so a rejected block leaves
        /// all indexes untouched. A cell may hold several different blocks because each key maps to
        /// a list; only the same block instance twice at one cell is refused.
        /// </summary>
        bool AddBlockInternal(MyBlock block)
        {
            if (block == null) throw new ArgumentNullException("block");
            foreach (var pos in block.Definition.Positions)
            {
                var gridCoord = block.BlockToGridCoords(pos);
                if (m_posToBlocks.Keys.Contains(gridCoord) && m_posToBlocks[gridCoord].Contains(block))
                {
                    string debugMessage = string.Format("Block already exists at that position! Position:{0}, Block Type: {1}", gridCoord, block.GetType());
                    MyLog.Default.Error(debugMessage);
                    return false;
                }
            }
            // GetRange yields an exclusive max. For a block covering cells (0,0,0) to (1,0,2), min
            // is (0,0,0) and max is (2,1,3), so the counter grows to index (1,0,2), its last
            // occupied cell. Growing happens before the per-cell Add calls below.
            block.GetRange(out Vector3I min, out Vector3I max);
            m_blockPlaneCounter.GrowToIndex(min);
            m_blockPlaneCounter.GrowToIndex(max - Vector3I.One); // from exclusive max to inclusive max
            foreach (var pos in block.Definition.Positions)
            {
                var gridCoord = block.BlockToGridCoords(pos);
                m_posToBlocks.Add(gridCoord, block);
                m_blockPlaneCounter.Add(gridCoord);
            }
            // Block ids must be unique within the grid; Dictionary.Add throws ArgumentException on
            // a repeated id.
            m_blocks.Add(block.Id, block);

            // Entity can be null before the component joins a container; in that case
            // OnAddedToContainer sets the box from the blocks added so far.
            if (Entity != null)
                Entity.PositionComp.LocalAABB = LocalBoundingBox;

            return true;
        }

        [Event]
        [Reliable]
        [Broadcast]
        void AddBlockClient([Dynamic]MyObjectBuilder_Block blockOb)
        {
            // Client side of AddBlock: rebuilds the block from the object builder and adds it
            // through AddBlock, whose IsServer check stops a client from broadcasting it again.
            var block = MyBlock.Factory.CreateAndDeserialize(blockOb);
            AddBlock(block, syncMp: true);
        }

        /// <summary>
        /// Removes in three phases: checks that every cell lists the block, raises
        /// BeforeBlockRemoved, then removes the block from the indexes. The check pass returns
        /// early after logging an error, so a block that is not fully registered produces no events
        /// and no network traffic. Afterwards the server sends the id to clients, BlockRemoved
        /// fires, and a server grid left empty closes its entity.
        /// </summary>
        public void RemoveBlock(MyBlock block, bool syncMp = true)
        {
            foreach (var pos in block.Definition.Positions)
            {
                var gridCoord = block.BlockToGridCoords(pos);
                List<MyBlock> blocks;
                // TryGet fails for a cell with no blocks; the Contains check covers cells that
                // other blocks share.
                if (!m_posToBlocks.TryGet(gridCoord, out blocks) || !blocks.Contains(block))
                {
                    MyLog.Default.Error(string.Format("Block does not exist! Position (Before event): {0}, Block Type: {1}", gridCoord, block.GetType()));
                    return;
                }
            }
            if (BeforeBlockRemoved != null)
                BeforeBlockRemoved(block, this);
            foreach (var pos in block.Definition.Positions)
            {
                var gridCoord = block.BlockToGridCoords(pos);
                // This is needed because some one in the event removes the block
                if (!m_posToBlocks.ContainsKey(gridCoord))
                {
                    MyLog.Default.Error(string.Format("Block does not exist! Position (After event): {0}, Block Type: {1}", gridCoord, block.GetType()));
                }
                else
                {
                    // Empty lists are dropped so that IsAnyBlockAt, IsBlockInRange and
                    // BlockPositions treat the cell as free.
                    var blocks = m_posToBlocks[gridCoord];
                    blocks.Remove(block);
                    if (blocks.Count == 0)
                        m_posToBlocks.Remove(gridCoord);

                    // this just decreases the numbers at their respective indexes,
                    // shrinking only happens upon retrieval
                    m_blockPlaneCounter.Remove(gridCoord);
                }
            }
            m_blockPlaneCounter.TryShrink();
            // m_blocks is updated last, so BeforeBlockRemoved handlers can still look the block up
            // by id.
            m_blocks.Remove(block.Id);

            // The client handler looks the id up and calls RemoveBlock itself, so clients run the
            // same index updates and events.
            if (MySession.Static.IsServer && syncMp)
                MyMultiplayer.RaiseEvent(this, x => x.RemoveBlockClient, block.Id);

            if (BlockRemoved != null)
                BlockRemoved(block, this);

            // An emptied grid is closed here only on the server.
            if (MyMultiplayer.IsServer && BlockCount == 0)
                Entity.Close();
        }

        /// <summary>
        /// Client handler for RemoveBlock. An unknown id means the client's block set differs from
        /// the server's, so the handler logs and stops without touching the indexes.
        /// </summary>
        [Event]
        [Reliable]
        [Broadcast]
        void RemoveBlockClient(BlockId blockId)
        {
            MyBlock block;
            if (!m_blocks.TryGetValue(blockId, out block))
            {
                MyLog.Default.Error("Desynch. No block to remove!!");
                return;
            }
            RemoveBlock(block, true);
        }

        /// <summary>
        /// Drops every block at once. With callEvents, the blocks are first copied into a pooled
        /// list because m_blocks is cleared before BlockRemoved runs and the handlers still need
        /// the instances. Every BeforeBlockRemoved call happens before any index is cleared and
        /// every BlockRemoved call after. No network event is raised.
        /// </summary>
        private void ClearBlocks(bool callEvents = true)
        {
            List<MyBlock> blockList = null;
            if (callEvents)
            {
                PoolManager.Get(out blockList);
                blockList.AddRange(m_blocks.Values);
                foreach (var block in blockList)
                {
                    if (BeforeBlockRemoved != null)
                        BeforeBlockRemoved(block, this);
                }
            }
            m_posToBlocks.Clear();
            m_blockPlaneCounter.Clear();
            m_blocks.Clear();

            if (callEvents)
            {
                foreach (var block in blockList)
                {
                    if (BlockRemoved != null)
                        BlockRemoved(block, this);
                }
                PoolManager.Return(ref blockList);
            }

            // Close server grid on clear.
            if (MyMultiplayer.IsServer)
            {
                Entity.Close();
            }
        }

        /// <summary>
        /// Passes NotifyBlockChanged to SetModel as its callback, so BlockChanged goes through the
        /// membership check there.
        /// </summary>
        public void ChangeModel(MyBlock block, IMyModel newModel)
        {
            if (block == null) throw new ArgumentNullException("block");
            block.SetModel(newModel, NotifyBlockChanged);
        }

        /// <summary>
        /// Asks the block for the cells it occupies now and checks that this grid lists it at each
        /// one. The first missing cell logs an error and suppresses BlockChanged. The pooled list
        /// goes back to the pool before the event fires.
        /// </summary>
        public void NotifyBlockChanged(MyBlock block)
        {
            List<Vector3I> occupiedPos;
            PoolManager.Get(out occupiedPos);
            block.GetBlockGridCoords(occupiedPos);
            bool notify = true;
            foreach (var pos in occupiedPos)
            {
                if (!m_posToBlocks.Keys.Contains(pos) || !m_posToBlocks[pos].Contains(block))
                {
                    string debugMessage = string.Format("Trying to notify change on block that does not exist! Position:{0}, Block Type: {1}", pos, block.GetType());
                    MyLog.Default.Error(debugMessage);
                    notify = false;
                    break;
                }
            }
            PoolManager.Return(ref occupiedPos);
            if (notify && BlockChanged != null)
                BlockChanged(block, this);
        }

        /// <summary>
        /// Returns the center of the block's cell range in grid-local space, rotated by the block's
        /// orientation. For a 2x1x1 block over cells (0,0,0) and (1,0,0), the translation is the
        /// midpoint of the two cells, not the center of cell (0,0,0). A new MyGridGeometry is built
        /// from the current Min and Max on each call.
        /// </summary>
        public Matrix GetBlockLocalMatrix(MyBlock block)
        {
            var geometry = new MyGridGeometry(m_definition.Size, Min, Max);
            block.GetRange(out Vector3I min, out Vector3I max);
            var bounds = geometry.CalculateBounds(min, max);
            var center = bounds.Center;

            block.Orientation.GetMatrix(out var localMatrix);
            localMatrix.Translation = center;
            return localMatrix;
        }

        /// <summary>
        /// Same position as GetBlockLocalMatrix, with the orientation given as a quaternion inside
        /// a MyTransform.
        /// </summary>
        public MyTransform GetBlockLocalTransform(MyBlock block)
        {
            var geometry = new MyGridGeometry(m_definition.Size, Min, Max);
            block.GetRange(out Vector3I min, out Vector3I max);
            var bounds = geometry.CalculateBounds(min, max);
            var center = bounds.Center;

            block.Orientation.GetQuaternion(out var quaternion);
            var localTransform = new MyTransform { Position = center, Rotation = quaternion };
            return localTransform;
        }

        /// <summary>
        /// Places a single cell rather than a block: the translation is the geometry's position for
        /// gridPosition, so a multi-cell block placed with this matrix is not centered on its
        /// range.
        /// </summary>
        public Matrix GetGridPositionLocalMatrix(Vector3I gridPosition, MyBlockOrientation orientation)
        {
            var geometry = new MyGridGeometry(Size, Min, Max);
            orientation.GetMatrix(out var matrix);
            var gridPos = geometry.BlockPosition(gridPosition);
            matrix.Translation = gridPos;
            return matrix;
        }

        public MyTransform GetGridPositionLocalTransform(Vector3I gridPosition, MyBlockOrientation orientation)
        {
            var geometry = new MyGridGeometry(Size, Min, Max);
            orientation.GetQuaternion(out var quaternion);
            var gridPos = geometry.BlockPosition(gridPosition);
            var localTransform = new MyTransform { Position = gridPos, Rotation = quaternion };
            return localTransform;
        }

        /// <summary>
        /// With center true, the result is the block's range center carried into world space by the
        /// entity matrix. Otherwise it is the world transform of the block's Position cell, as
        /// returned by GetGridPositionWorldMatrix.
        /// </summary>
        public MatrixD GetBlockWorldMatrix(MyBlock block, bool center = false)
        {
            if (center)
                return GetBlockLocalMatrix(block) * Entity.WorldMatrix;

            return GetGridPositionWorldMatrix(block.Position, block.Orientation);
        }

        /// <summary>
        /// MyGridWorldGeometry combines the cell geometry with the entity's position component, so
        /// the result already includes the grid's world placement.
        /// </summary>
        public MatrixD GetGridPositionWorldMatrix(Vector3I gridPosition, MyBlockOrientation orientation)
        {
            var gridMatrix = new MyGridWorldGeometry(Size, Min, Max, Entity.PositionComp);
            return gridMatrix.BlockWorldTransform(gridPosition, orientation);
        }

        public OrientedBoundingBoxD GetBlockWorldBounds(MyBlock block)
        {
            var gridMatrix = new MyGridWorldGeometry(Size, Min, Max,Entity.PositionComp);
            Vector3I pos_min = Vector3I.Zero;
            Vector3I pos_max = Vector3I.Zero;
            // A null block leaves both corners at zero, so the bounds cover the range (0,0,0) to
            // (0,0,0) instead of throwing.
            block?.GetRange(out pos_min, out pos_max);
            return gridMatrix.CalculateBounds(pos_min, pos_max);
        }

        /// <summary>
        /// Grid-local axis-aligned box of the block's cell range; GetGridLocalBounds does the same
        /// for an explicit min and max.
        /// </summary>
        public BoundingBox GetBlockLocalBounds(MyBlock block)
        {
            var grid = new MyGridGeometry(Size, Min, Max);
            block.GetRange(out var min, out var max);
            return grid.CalculateBounds(min, max);
        }

        public BoundingBox GetGridLocalBounds(Vector3I min, Vector3I max)
        {
            var grid = new MyGridGeometry(Size, Min, Max);
           return grid.CalculateBounds(min, max);
        }

        /// <summary>
        /// Appends the blocks listed at one cell and skips any already in results, so several cells
        /// can be gathered in a row without repeats. results is not cleared here, and a free cell
        /// adds nothing.
        /// </summary>
        public void GetBlocks(Vector3I gridCoordinate, List<MyBlock> results)
        {
            List<MyBlock> blocks;
            m_posToBlocks.TryGet(gridCoordinate, out blocks);
            if (blocks != null)
            {
                foreach (var block in blocks)
                {
                    if (!results.Contains(block))
                        results.Add(block);
                }
            }
        }

        /// <summary>
        /// Matches on exact runtime type: when T is a base class, its subclasses are left out. The
        /// type filter runs before the duplicate check.
        /// </summary>
        public void GetBlocks<T>(Vector3I gridCoordinate, List<MyBlock> results)
            where T : MyBlock
        {
            List<MyBlock> blocks;
            m_posToBlocks.TryGet(gridCoordinate, out blocks);
            if (blocks != null)
            {
                foreach (var block in blocks)
                {
                    if (block.GetType() == typeof(T) && !results.Contains(block))
                        results.Add(block);
                }
            }
        }

        /// <summary>
        /// Same as the typed overload above, but collects ids and deduplicates them by BlockId
        /// equality.
        /// </summary>
        public void GetBlocks<T>(Vector3I gridCoordinate, List<BlockId> results)
        where T : MyBlock
        {
            List<MyBlock> blocks;
            m_posToBlocks.TryGet(gridCoordinate, out blocks);
            if (blocks != null)
            {
                foreach (var block in blocks)
                {
                    if (block.GetType() == typeof(T) && !results.Contains(block.Id))
                        results.Add(block.Id);
                }
            }
        }

        /// <summary>
        /// Untyped id variant: adds the id of every block at the cell, deduplicated by id.
        /// </summary>
        public void GetBlocks(Vector3I gridCoordinate, List<BlockId> results)
        {
            List<MyBlock> blocks;
            m_posToBlocks.TryGet(gridCoordinate, out blocks);
            if (blocks != null)
            {
                foreach (var block in blocks)
                {
                    if (!results.Contains(block.Id))
                        results.Add(block.Id);
                }
            }
        }

        /// <summary>
        /// Scans every block in the grid rather than one cell, and keeps those whose runtime type
        /// equals T exactly.
        /// </summary>
        public void GetBlocks<T>(List<T> results) where T : MyBlock
        {
            foreach (var block in m_blocks.Values)
            {
                if (block.GetType() == typeof(T) && !results.Contains(block))
                    results.Add(block as T);
            }
        }

        /// <summary>
        /// Returns null for an unknown id; TryGetBlock performs the same lookup and returns a
        /// success flag.
        /// </summary>
        public MyBlock GetBlock(BlockId blockId)
        {
            MyBlock block;
            m_blocks.TryGetValue(blockId, out block);
            return block;
        }

        public bool TryGetBlock(BlockId blockId, out MyBlock block)
        {
            return m_blocks.TryGetValue(blockId, out block);
        }

        public bool Contains(BlockId blockId)
        {
            return m_blocks.ContainsKey(blockId);
        }

        /// <summary>
        /// Returns element 0 of the cell's list, or null for a free cell.
        /// </summary>
        public MyBlock GetAnyBlock(Vector3I gridCoordinate)
        {
            List<MyBlock> blocks;
            m_posToBlocks.TryGet(gridCoordinate, out blocks);
            if (blocks != null && blocks.Count > 0)
                return blocks[0];
            return null;
        }

        /// <summary>
        /// Returns whichever entry the dictionary enumerates first, so callers should not rely on
        /// which block that is; returns null when the grid is empty.
        /// </summary>
        public MyBlock GetFirstBlock()
        {
            if (m_blocks.Count == 0)
                return null;
            return m_blocks.First().Value;
        }

        /// <summary>
        /// Visits every cell that Vector3I.EnumerateRange yields between min and max, so the cost
        /// grows with the volume of the range, not with the block count.
        /// </summary>
        public void GetBlocksInRange(Vector3I min, Vector3I max, List<MyBlock> results)
        {
            foreach (var pos in Vector3I.EnumerateRange(min, max))
            {
                if (m_posToBlocks.Keys.Contains(pos))
                {
                    foreach (var b in m_posToBlocks[pos])
                        if (!results.Contains(b))
                            results.Add(b);
                }
            }
        }

        /// <summary>
        /// Stops at the first occupied cell. The occupancy test relies on RemoveBlock dropping
        /// empty lists.
        /// </summary>
        public bool IsBlockInRange(Vector3I min, Vector3I max)
        {
            foreach (var pos in Vector3I.EnumerateRange(min, max))
            {
                if (m_posToBlocks.Keys.Contains(pos))
                    return true;
            }
            return false;
        }

        public bool IsAnyBlockAt(Vector3I gridCoord)
        {
            return m_posToBlocks.ContainsKey(gridCoord);
        }

        /// <summary>
        /// MyGridGeometry enumerates the cells touched by the oriented box; the blocks found in
        /// those cells are gathered without repeats.
        /// </summary>
        public void GetBlocksInBoundingBox(in OrientedBoundingBoxD box, List<MyBlock> results)
        {
            var cubesEnumerator = new MyGridGeometry(m_definition.Size, Min, Max).CubesInOBB(box);
            foreach (var pos in cubesEnumerator)
            {
                if (m_posToBlocks.Keys.Contains(pos))
                {
                    foreach (var b in m_posToBlocks[pos])
                        if (!results.Contains(b))
                            results.Add(b);
                }
            }
        }

        /// <summary>
        /// Cells come from the geometry's ray walk from line.From to line.To, and every block in
        /// those cells is collected once. No distance ordering is applied; GetFirstBlockInLine is
        /// the method that picks the nearest hit.
        /// </summary>
        public void GetBlocksInLine(LineD line, List<MyBlock> results)
        {
            var cubesEnumerator = new MyGridGeometry(m_definition.Size, Min, Max).RaycastBlocks(line.From, line.To);
            foreach (var pos in cubesEnumerator)
            {
                if (m_posToBlocks.Keys.Contains(pos))
                {
                    foreach (var b in m_posToBlocks[pos])
                        if (!results.Contains(b))
                            results.Add(b);
                }
            }
        }

        /// <summary>
        /// Will return the first block within the line while also calculating the exact distance to it
        /// </summary>
        /// <param name="line">Line to check</param>
        /// <param name="distance">Calculated distance to block</param>
        /// <returns>The first block in the line while also calculating the exact distance to it</returns>
        public MyBlock GetFirstBlockInLine(LineD line, out double distance)
        {
            // distance starts at double.MaxValue so the first real hit always wins. When nothing
            // is hit, distance keeps that value and the result stays null.
            distance = double.MaxValue;
            MyBlock result = null;
            // Max - Vector3I.One is the last occupied cell, because Max is exclusive.
            var cubesEnumerator = new MyGridGeometry(m_definition.Size, Min, Max - Vector3I.One).RaycastBlocks(line.From, line.To);
            foreach (var pos in cubesEnumerator)
            {
                // check if any block occupies this grid position
                if (m_posToBlocks.Keys.Contains(pos))
                {
                    // check each block that occupies the vector
                    foreach (var candidateBlock in m_posToBlocks[pos])
                    {
                        // The line is treated as grid-local: only the block's local matrix is
                        // inverted, which carries both ends into that block's space for the model
                        // and shape tests below.
                        var localMatrix = GetBlockLocalMatrix(candidateBlock);
                        Vector3D from = Vector3D.Transform(line.From, MatrixD.Invert(localMatrix));
                        Vector3D to = Vector3D.Transform(line.To, MatrixD.Invert(localMatrix));


                        // The model path applies only when the definition asks for it and the
                        // model is a MyModel; otherwise the collision shape path below handles the
                        // block.
                        if (candidateBlock.Definition.UseModelIntersection)
                        {
                            if ((candidateBlock.Model as MyModel) is { } m)
                            {
                                var localLine = new LineD(from, to);
                                var blockTuple = new GridBlockTuple(this, candidateBlock);
                                // With a block entity, the block's own model triangles are tested
                                // first. On a miss, each child entity that has a MyModel is
                                // tested, using the child's local matrix to carry the line
                                // further, and the first child hit ends the search.
                                if (blockTuple.TryGetBlockEntity(out var blockEntity))
                                {
                                    var r = m.GetTrianglePruningStructure().GetIntersectionWithLine(blockEntity, ref localLine, flags: IntersectionFlags.ALL_TRIANGLES);
                                    if (!r.HasValue)
                                    {
                                        foreach (var child in blockEntity.Hierarchy.GetAllChildren())
                                        {
                                            if (child.Entity?.Model is MyModel childModel)
                                            {
                                                var childMatrix = child.Entity.PositionComp.LocalMatrix;
                                                var childFrom = Vector3D.Transform(from, MatrixD.Invert(childMatrix));
                                                var childTo = Vector3D.Transform(to, MatrixD.Invert(childMatrix));
                                                var childLocalLine = new LineD(childFrom, childTo);
                                                r = childModel.GetTrianglePruningStructure()
                                                    .GetIntersectionWithLine(child.Entity, ref childLocalLine, flags: IntersectionFlags.ALL_TRIANGLES);
                                                if (r.HasValue)
                                                    break;
                                            }
                                        }
                                    }

                                    // A miss on the block and all of its children moves on to the
                                    // next candidate without trying the collision shape.
                                    if (!r.HasValue)
                                        continue;
                                    var v = r.Value.IntersectionPointInObjectSpace - from;
                                    var dist = v.Length();
                                    if (dist < distance)
                                    {
                                        result = candidateBlock;
                                        // The stored distance is pulled back by 2% of the cell
                                        // size, for example 0.05 for a 2.5 cell, while the
                                        // comparison above used the unadjusted length.
                                        distance = dist - (Size * 0.02f);
                                    }

                                    continue;
                                }

                                // Without a block entity, the same triangle test runs with the
                                // grid's entity as the owner argument and without the child
                                // fallback.
                                var intersection = m.GetTrianglePruningStructure().GetIntersectionWithLine(Entity, ref localLine, flags: IntersectionFlags.ALL_TRIANGLES);
                                if (!intersection.HasValue)
                                    continue;
                                var toIntersection = intersection.Value.IntersectionPointInObjectSpace - from;
                                var blDist = toIntersection.Length();
                                if (blDist < distance)
                                {
                                    result = candidateBlock;
                                    distance = blDist - (Size * 0.02f);
                                }

                                continue;
                            }
                        }

                        // Collision path, used for blocks without model intersection or whose
                        // model is not a MyModel.
                        var collision = candidateBlock.GetCollisionShapeSafe();


                        if (collision.IsValid)
                        {
                            float prevConvex = 0;
                            // A convex shape's radius is set to 1% of the cell size (0.025 for a
                            // 2.5 cell) for the cast and restored right after, so the shape is
                            // left as it was.
                            if (collision.IsConvex)
                            {
                                prevConvex = collision.ConvexRadius;
                                collision.ConvexRadius = Size * 0.01f;
                            }

                            HkShape.ShapeHitInfo rayHit = default;
                            // CastRay reports the hit in rayHit as a fraction of the from-to
                            // segment.
                            var intersects = collision.CastRay((Vector3)from, (Vector3)to, 0, ref rayHit);
                            if (collision.IsConvex)
                                collision.ConvexRadius = prevConvex;

                            // On a miss against the block's own shape, each child entity's rigid
                            // body shape is tried in that child's local space. The first hit ends
                            // the loop, and its fraction is used below.
                            if (!intersects)
                            {
                                var blockTuple = new GridBlockTuple(this, candidateBlock);
                                if (blockTuple.TryGetBlockEntity(out var blockEntity))
                                {
                                    // Cast ray on every child of rigidbody
                                    foreach (var child in blockEntity.Hierarchy.GetAllChildren())
                                    {
                                        if (child.Entity?.Physics?.RigidBody?.GetShape() is { } shape)
                                        {
                                            var localMatrix2 = child.Entity.PositionComp.LocalMatrix;
                                            var childFrom = Vector3D.Transform(from, MatrixD.Invert(localMatrix2));
                                            var childTo = Vector3D.Transform(to, MatrixD.Invert(localMatrix2));
                                            intersects = shape.CastRay((Vector3)childFrom, (Vector3)childTo, 0, ref rayHit);
                                            if (intersects)
                                                break;
                                        }
                                    }

                                }

                                if (!intersects)
                                    continue;
                            }

                            // Distance along the block-local segment: a 10 unit segment with
                            // HitFraction 0.3 gives 3. Unlike the model path, no size-based
                            // pullback is applied.
                            var v = to - from;
                            double dist = v.Length() * rayHit.HitFraction; // CastRay caluculated to hit fraction
                            if (dist < distance)
                            {
                                result = candidateBlock;
                                distance = dist; // update shortest distance
                            }

                            // Tie-break for overlapping large blocks. It runs when this hit did
                            // not win but lies less than 0.05 behind the best, for example best
                            // 3.00 and this hit 3.03. Both blocks' model-box centers are then
                            // compared by how closely their direction from line.From matches the
                            // line direction, and the more aligned block takes over along with its
                            // own distance.
                            if ((dist - distance < 0.05f) && result != candidateBlock) // fat block cheks
                            {
                                var matrix1 = GetBlockLocalMatrix(result);
                                var fromResult = Vector3.Normalize(Vector3D.Transform(result.Model.BoundingBox.Center, matrix1) - line.From);
                                var dot1 = Vector3.Dot((Vector3)line.Direction, fromResult);
                                var matrix2 = GetBlockLocalMatrix(candidateBlock);
                                var fromCandidate = Vector3.Normalize(Vector3D.Transform(candidateBlock.Model.BoundingBox.Center, matrix2) - line.From);
                                var dot2 = Vector3.Dot((Vector3)line.Direction, fromCandidate);
                                if (dot2 > dot1)
                                {
                                    result = candidateBlock;
                                    distance = dist;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects blocks from the cells the geometry reports inside the sphere; candidates come
        /// from cell enumeration, not from exact block shapes.
        /// </summary>
        public void GetBlocksInSphere(BoundingSphereD sphere, List<MyBlock> results)
        {
            var cubesEnumerator = new MyGridGeometry(m_definition.Size, Min, Max).CubesInSphere(sphere.Center, sphere.Radius);
            foreach (var pos in cubesEnumerator)
            {
                if (m_posToBlocks.Keys.Contains(pos))
                {
                    foreach (var b in m_posToBlocks[pos])
                        if (!results.Contains(b))
                            results.Add(b);
                }
            }
        }

        /// <summary>
        /// Lists the blocks touching the given block's cells, excluding the block itself; results
        /// are appended, not cleared. The pooled list is cleared when taken and again before it is
        /// returned, so no entries carry over between calls.
        /// </summary>
        public void GetNeighbors(MyBlock block, List<MyBlock> neighboringBlocks, bool checkEdges = false)
        {
            List<Vector3I> gridCoords = PoolManager.Get<List<Vector3I>>();
            gridCoords.Clear();

            foreach (var pos in block.Definition.Positions)
            {
                gridCoords.Add(block.BlockToGridCoords(pos));
            }
            GetNeighbors(gridCoords, neighboringBlocks, block, checkEdges);

            gridCoords.Clear();
            PoolManager.Return(ref gridCoords);
        }

        /// <summary>
        /// Appends every block at an occupied cell except block. Callers must check that the cell
        /// exists because the indexer is used directly. No duplicate check is made, so a block
        /// covering several visited cells is added once per cell.
        /// </summary>
        void CheckNeighbor(MyBlock block, Vector3I gridCoord, List<MyBlock> neighboringBlocks)
        {
            foreach (var curBlock in m_posToBlocks[gridCoord])
                if (curBlock != block)
                    neighboringBlocks.Add(curBlock);
        }

        /// <summary>
        /// For each input cell, visits the cell itself and its six face neighbours, plus the twelve
        /// edge-sharing neighbours when checkEdges is set, but not the eight corner neighbours.
        /// addedEntries stops any cell from being visited twice, yet a block covering several
        /// visited cells can still appear more than once in result. Blocks that share the input
        /// cells are included too.
        /// </summary>
        public void GetNeighbors(List<Vector3I> gridCoords, List<MyBlock> result, MyBlock ignoreBlock = null, bool checkEdges = false)
        {
            HashSet<Vector3I> addedEntries = PoolManager.Get<HashSet<Vector3I>>();
            foreach (var n in gridCoords)
            {
                if (m_posToBlocks.Keys.Contains(n) && !addedEntries.Contains(n))
                {
                    CheckNeighbor(ignoreBlock, n, result);
                    addedEntries.Add(n);
                }

                var checkPos = n + Vector3I.Left;
                if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                {
                    CheckNeighbor(ignoreBlock, checkPos, result);
                    addedEntries.Add(checkPos);
                }

                checkPos = n + Vector3I.Right;
                if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                {
                    CheckNeighbor(ignoreBlock, checkPos, result);
                    addedEntries.Add(checkPos);
                }

                checkPos = n + Vector3I.Down;
                if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                {
                    CheckNeighbor(ignoreBlock, checkPos, result);
                    addedEntries.Add(checkPos);
                }

                checkPos = n + Vector3I.Up;
                if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                {
                    CheckNeighbor(ignoreBlock, checkPos, result);
                    addedEntries.Add(checkPos);
                }

                checkPos = n + Vector3I.Forward;
                if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                {
                    CheckNeighbor(ignoreBlock, checkPos, result);
                    addedEntries.Add(checkPos);
                }

                checkPos = n + Vector3I.Backward;
                if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                {
                    CheckNeighbor(ignoreBlock, checkPos, result);
                    addedEntries.Add(checkPos);
                }

                // Each edge offset combines two unit axes: four lie in the X-Y plane, four in the
                // Z-Y plane and four in the X-Z plane.
                if (checkEdges)
                {
                    checkPos = n + Vector3I.Right + Vector3I.Up;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Left + Vector3I.Up;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Right + Vector3I.Down;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Left + Vector3I.Down;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Backward + Vector3I.Up;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Forward + Vector3I.Up;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Backward + Vector3I.Down;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Forward + Vector3I.Down;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Right + Vector3I.Backward;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Left + Vector3I.Backward;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Right + Vector3I.Forward;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }

                    checkPos = n + Vector3I.Left + Vector3I.Forward;
                    if (m_posToBlocks.Keys.Contains(checkPos) && !addedEntries.Contains(checkPos))
                    {
                        CheckNeighbor(ignoreBlock, checkPos, result);
                        addedEntries.Add(checkPos);
                    }
                }
            }

            PoolManager.Return(ref addedEntries);
        }

        /// <summary>
        /// Server-only setter; clients receive the id through SetCoordSystem_Client. An entity
        /// already marked for close updates its value locally but sends nothing.
        /// </summary>
        public void SetCoordSystem(long coordSystemId)
        {
            if (!MySession.Static.IsServer)
                return;

            CoordinateSystem = coordSystemId;

            if (!Entity.MarkedForClose)
            {
                MyMultiplayer.RaiseEvent(this, grid => grid.SetCoordSystem_Client, coordSystemId);
            }
        }

        /// <summary>
        /// Client handler; it assigns the received id without further checks.
        /// </summary>
        [Event]
        [Reliable]
        [BroadcastExcept]
        private void SetCoordSystem_Client(long coordSystemId)
        {
            CoordinateSystem = coordSystemId;
        }

        /// <summary>
        /// Snaps the world forward and up vectors to their nearest of the six axis directions.
        /// </summary>
        public MyBlockOrientation GetOrientationFromWorld(MatrixD orientationMatrix)
        {
            var forward = Base6Directions.GetClosestDirection(orientationMatrix.Forward);
            var up = Base6Directions.GetClosestDirection(orientationMatrix.Up);
            return new MyBlockOrientation(forward, up);
        }

        /// <summary>
        /// Three-line summary that DebugDraw also appends to the grid name text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"GridData[{Entity?.EntityId}]");
            sb.AppendLine($"Block Count: {BlockCount}");
            sb.AppendLine($"Grid Size: {Size}m");
            return sb.ToString();
        }

        /// <summary>
        /// Writes each block's own builder plus the coordinate system id. base.Serialize must
        /// return a MyObjectBuilder_GridDataComponent, or the cast throws.
        /// </summary>
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var component = (MyObjectBuilder_GridDataComponent)base.Serialize(copy);
            component.Blocks = new List<MyObjectBuilder_Block>(m_blocks.Count);
            foreach (var block in m_blocks.Values)
            {
                component.Blocks.Add(block.Serialize());
            }
            component.CoordinateSystem = CoordinateSystem;
            return component;
        }


        /// <summary>
        /// Restores the coordinate system first, then rebuilds the blocks through the factory.
        /// Blocks go through AddBlockInternal, so no events fire and nothing is sent over the
        /// network. Factory results that are null or carry BlockId.Null are skipped.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            var myOb = (MyObjectBuilder_GridDataComponent)builder;
            CoordinateSystem = myOb.CoordinateSystem;
            foreach (var blockOb in myOb.Blocks)
            {
                var block = MyBlock.Factory.CreateAndDeserialize(blockOb);
                if (block != null && block.Id != BlockId.Null)
                {
                    // We are trusting the save files because there can be mods change and things are not exactly the same as they
                    // where when the grid was saved. Like missing block definitions or some collision changed make some block bigger.
                    // Dealing with these is not simple.
                    AddBlockInternal(block);
                }
            }
        }

        /// <summary>
        /// Pulls every block of otherGridData into this grid. The cell offset and orientation
        /// mapping are computed from both entities' world matrices before anything changes. The
        /// server then raises blocking events so that clients run the same merge, and the blocks
        /// move last, between BeforeMerge and AfterMerge. The other grid's blocks are not removed
        /// from it here.
        /// </summary>
        public void Merge(MyGridDataComponent otherGridData)
        {
            ProfilerShort.Begin("Grid merge - Prepare");

            // The other grid's world matrix expressed in this grid's scale-free local frame; it is
            // sent to clients so they can place the other entity exactly before merging.
            Matrix thisToOther = (Matrix)(otherGridData.Entity.PositionComp.WorldMatrix * Entity.PositionComp.WorldMatrixInvScaled);
            var vecThisToOther = new MyTransform(ref thisToOther);

            //One corner is the middle point of the adjacent wall
            Vector3D thisCorner = Entity.GetPosition() + (-Entity.PositionComp.WorldMatrix.Forward + Entity.PositionComp.WorldMatrix.Right + Entity.PositionComp.WorldMatrix.Up) * Size * 0.5;
            // The corner-to-corner vector in this grid's local axes, divided by the cell size and
            // rounded to whole cells. Two aligned grids with cell size 2.5 whose corners are 5
            // apart along this grid's right axis give an offset of (2,0,0); rounding absorbs small
            // float drift.
            Vector3I offsetInLocalCS = Vector3I.Round(Vector3D.TransformNormal((otherGridData.Entity.GetPosition() 
                + (-otherGridData.Entity.PositionComp.WorldMatrix.Forward + otherGridData.Entity.PositionComp.WorldMatrix.Right + otherGridData.Entity.PositionComp.WorldMatrix.Up) * otherGridData.Size * 0.5) - thisCorner, Entity.PositionComp.WorldMatrixInvScaled) / Size);
            // Integer transform that combines the cell offset with the snapped relative
            // orientation; each block of the other grid is moved with it below.
            var mergeMat = CalculateMergeMatrix(otherGridData, offsetInLocalCS);

            ProfilerShort.End();

            // Runs only on the server. Clients reach Merge through Merge_Client, where this check
            // fails, so the events are not sent again.
            if (MySession.Static.IsServer)
            {
                ProfilerShort.Begin("Grid merge - MP");
                MyMultiplayer.RaiseBlockingEvent(this, otherGridData, x => x.Merge_Client, otherGridData.Entity.Id, vecThisToOther);
                MyMultiplayer.RaiseBlockingEvent(Entity, otherGridData.Entity, x => x.OnAddedToContainer);
                MyMultiplayer.RaiseBlockingEvent(otherGridData.Entity, Entity, x => x.OnAddedToContainer);
                ProfilerShort.End();
            }

            List<MyBlock> thisblocks;
            List<MyBlock> otherblocks;

            // The snapshots are taken before any block moves, so thisblocks lists only the
            // original blocks and otherblocks stays a stable copy while blocks are added here.
            PoolManager.Get(out thisblocks);
            PoolManager.Get(out otherblocks);

            thisblocks.AddRange(Blocks);
            otherblocks.AddRange(otherGridData.Blocks);

            ProfilerShort.Begin("Grid merge - Before Merge");

            BeforeMerge?.Invoke(this, otherGridData, thisblocks, otherblocks);

            ProfilerShort.End();
            ProfilerShort.Begin("Grid merge - Merge");

            // Each block is remapped into this grid's cells and added with syncMp false;
            // BlockAdded and BlockBuilt still fire for each block.
            foreach (var block in otherblocks)
            {
                block.Transform(ref mergeMat);
                AddBlock(block, false);
            }


            ProfilerShort.End();
            ProfilerShort.Begin("Grid merge - After Merge");

            AfterMerge?.Invoke(this, otherGridData, thisblocks, otherblocks);

            ProfilerShort.End();
            PoolManager.Return(ref thisblocks);
            PoolManager.Return(ref otherblocks);

        }

        /// <summary>
        /// Client replay of Merge. The other grid is looked up by entity id and ignored if missing.
        /// Its world matrix is then set from the server's relative transform, so the offset and
        /// orientation computed in Merge match the server's.
        /// </summary>
        [Event, Reliable, Broadcast, Blocking]
        void Merge_Client(EntityId otherEntityId, MyTransform thisToOther)
        {
            Scene.TryGetComponent(otherEntityId, out MyGridDataComponent otherGridData);

            // Ignore if bad sync
            if (otherGridData == null || otherGridData.Entity == null)
            {
                return;
            }

            otherGridData.Entity.PositionComp.SetWorldMatrix(thisToOther.TransformMatrix * Entity.WorldMatrix, this, true);

            Merge(otherGridData);
        }

        /// <summary>
        /// Expresses the other grid's forward and up in this grid's local frame and snaps each to
        /// the nearest axis. When both snap to the same axis, for example when both vectors lie
        /// about 45 degrees from it, up is replaced by a perpendicular direction so that MatrixI
        /// gets two different axes.
        /// </summary>
        public MatrixI CalculateMergeMatrix(MyGridDataComponent gridDataToMerge, Vector3I gridOffset)
        {
            var forward = (Vector3)Vector3D.TransformNormal(gridDataToMerge.Entity.WorldMatrix.Forward, Entity.PositionComp.WorldMatrixInvScaled);
            var up = (Vector3)Vector3D.TransformNormal(gridDataToMerge.Entity.WorldMatrix.Up, Entity.PositionComp.WorldMatrixInvScaled);
            var forwardDir = Base6Directions.GetClosestDirection(forward);
            var upDir = Base6Directions.GetClosestDirection(up);
            if (upDir == forwardDir)
            {
                upDir = Base6Directions.GetPerpendicular(forwardDir);
            }
            return new MatrixI(ref gridOffset, forwardDir, upDir);
        }

        public void DebugDraw()
        {
            Vector3D camera = MyCameraComponent.ActiveCamera.GetPosition();
            const float MAX_DISTANCE = 100;
            // Distances are compared squared against 100, so the bounding box and name text appear
            // only while the grid's box center is within 10 units of the camera. The other
            // sections apply the same limit to their own points.
            var cameraDistanceFlags = Vector3D.DistanceSquared(WorldBoundingBox.Center, camera) <= MAX_DISTANCE;
            // World matrix of cell (0,0,0) with identity orientation, used as the origin of the
            // axis arrows.
            var worldMatrix = GetGridPositionWorldMatrix(Vector3I.Zero, MyBlockOrientation.Identity);

            if (MyDebugDrawSettings.DEBUG_DRAW_GRID_BOUNDING_BOX && cameraDistanceFlags)
            {
                OrientedBoundingBoxD bbox = WorldBoundingBox;
                MyRenderProxy.DebugDrawSphere(bbox.Center, 0.2f, Color.Red, 0.02f, depthRead: true);
                MyRenderProxy.DebugDrawOBB(bbox, Color.Red, 0.02f, true, true);
            }

            if (MyDebugDrawSettings.DEBUG_DRAW_GRID_ORIGINS)
            {
                Vector3D origin = worldMatrix.Translation;
                if (Vector3D.DistanceSquared(origin, camera) <= MAX_DISTANCE)
                {
                    Vector3D r = worldMatrix.Translation + worldMatrix.Right;
                    Vector3D u = worldMatrix.Translation + worldMatrix.Up;
                    // The blue arrow points along -Forward, matching its Z (Backward) label.
                    Vector3D b = worldMatrix.Translation - worldMatrix.Forward;
                    MyRenderProxy.DebugDrawArrow3D(origin, r, Color.IndianRed, Color.IndianRed, depthRead: false, headLength: 0.1, text: "X (Right)", textScale: 0.5f);
                    MyRenderProxy.DebugDrawArrow3D(origin, u, Color.ForestGreen, Color.ForestGreen, depthRead: false, headLength: 0.1, text: "Y (Up)", textScale: 0.5f);
                    MyRenderProxy.DebugDrawArrow3D(origin, b, Color.SkyBlue, Color.SkyBlue, depthRead: false, headLength: 0.1, text: "Z (Backward)", textScale: 0.5f);
                }
            }

            if (MyDebugDrawSettings.DEBUG_DRAW_GRID_NAMES && cameraDistanceFlags)
            {
                StringBuilder text = new StringBuilder(Entity + ToString());
                var physics = Entity.Components.Get<MyPhysicsComponentBase>();
                if (physics != null)
                {
                    text.AppendLine().AppendLine("Is Static: " + physics.IsStatic);
                }
                text.AppendLine("LCS ID: " + CoordinateSystem);
                MyRenderProxy.DebugDrawText3D(WorldBoundingBox.Center, text.ToString(), Color.White, 0.5f, false);
            }

            // Draws one label per occupied cell, placed at the centered matrix of the first block
            // listed there. Block types whose name contains Generated are left out of the text.
            if (MyDebugDrawSettings.DEBUG_DRAW_BLOCK_INFO)
            {
                foreach (var kvp in m_posToBlocks)
                {
                    var bwm = GetBlockWorldMatrix(kvp.Value[0], true);
                    if (Vector3D.DistanceSquared(bwm.Translation, camera) > MAX_DISTANCE)
                        continue;
                    StringBuilder builder = new StringBuilder();

                    foreach (var block in kvp.Value)
                    {
                        var name = block.GetType().Name;
                        if (name.Contains("Generated"))
                            continue;
                        builder.AppendLine(block.Id.ToString());
                        builder.AppendLine("Mass: " + block.Definition.Mass);
                        builder.AppendLine("Block Type: " + name);
                    }

                    MyRenderProxy.DebugDrawText3D(bwm.Translation, builder.ToString(), Color.White, 0.5f, false);
                }
            }

            if (MyDebugDrawSettings.DEBUG_DRAW_SHOW_BLOCK_POSITIONS)
            {
                var grid = new MyGridWorldGeometry(Size, Min, Max,Entity.PositionComp);
                foreach (var block in Blocks)
                {
                    foreach (var p in block.Definition.Positions)
                    {
                        var pos = block.BlockToGridCoords(p);
                        // Draws the cell box from pos to pos + 1, labeled with the
                        // definition-local position p rather than the grid coordinate.
                        var bbox = grid.CalculateBounds(pos, pos + 1);
                        if (Vector3D.DistanceSquared(bbox.Center, camera) > MAX_DISTANCE)
                            continue;
                        MyRenderProxy.DebugDrawOBB(bbox, Color.Green, 0.02f, true, true);
                        MyRenderProxy.DebugDrawText3D(bbox.Center, p.ToString(), Color.Green, 0.5f, true);
                    }
                }
            }

            // Dummies and per-definition debug drawing run for every block regardless of camera
            // distance; DebugDrawDummies applies its own limit.
            foreach (var block in Blocks)
            {
                if (MyDebugDrawSettings.DEBUG_DRAW_MODEL_DUMMIES)
                {
                    DebugDrawDummies(block);
                }
                block?.Definition?.DebugDraw(this, block);
            }
        }

        /// <summary>
        /// Draws the named dummies of a block's MyModel in world space; blocks with any other model
        /// type are skipped.
        /// </summary>
        protected void DebugDrawDummies(MyBlock block)
        {
            var blockModel = block.Model as MyModel;
            if (blockModel == null)
            {
                return;
            }
            // dist stays 0 without an active camera, and a zero limit turns the distance filter
            // off. The setting is squared to compare with DistanceSquared, so a setting of 20
            // becomes 400.
            float dist = 0;
            Vector3D camera = Vector3D.Zero;
            if (MyCameraComponent.ActiveCamera != null)
            {
                dist = MyDebugDrawSettings.DEBUG_DRAW_MODEL_DUMMIES_DISTANCE *
                       MyDebugDrawSettings.DEBUG_DRAW_MODEL_DUMMIES_DISTANCE;
                camera = MyCameraComponent.ActiveCamera.GetWorldMatrix().Translation;
            }

            foreach (var kvp in blockModel.Dummies)
            {
                var dummy = kvp.Value;
                // The block matrix is carried to world space first; the dummy's own matrix is then
                // applied on its left.
                var localMatrix = GetBlockLocalMatrix(block);

                localMatrix = (Matrix)(localMatrix * Entity.WorldMatrix);
                var dummyMatrixWorld = (MatrixD)dummy.Matrix * localMatrix;

                if (!(Math.Abs(dist) > 0.0001) ||
                    !(Vector3D.DistanceSquared(camera, dummyMatrixWorld.Translation) > dist))
                {
                    var lowerName = dummy.Name.ToLower();
                    // Name filters: mountpoint and generated dummies are hidden unless their
                    // settings are on. Compound dummies are hidden unless their setting is on,
                    // although a name containing both compound and generated passes that third
                    // check. Colour follows the first match in the order mountpoint, generated,
                    // compound.
                    if (MyDebugDrawSettings.DEBUG_DRAW_MOUNT_POINT_DUMMIES || !lowerName.Contains("mountpoint"))
                    {
                        if (MyDebugDrawSettings.DEBUG_DRAW_GENERATED_DUMMIES || !lowerName.Contains("generated"))
                        {
                            if (MyDebugDrawSettings.DEBUG_DRAW_COMPOUND_DUMMIES || !lowerName.Contains("compound") ||
                                lowerName.Contains("generated"))
                            {
                                Color color = Color.White;
                                if (lowerName.Contains("mountpoint"))
                                    color = Color.Yellow;
                                else if (lowerName.Contains("generated"))
                                    color = Color.HotPink;
                                else if (lowerName.Contains("compound"))
                                    color = new Color(0, 255, 0); // Green

                                MyRenderProxy.DebugDrawText3D(dummyMatrixWorld.Translation, kvp.Key, color, 0.5f,
                                    false);
                                MyRenderProxy.DebugDrawAxis(MatrixD.Normalize(dummyMatrixWorld), 0.1f, false, false,
                                    false);
                                MyRenderProxy.DebugDrawOBB(dummyMatrixWorld, color, 0.05f, false, true, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Live view over the m_blocks values; Merge and ClearBlocks iterate copies instead.
        /// </summary>
        public IEnumerable<MyBlock> Blocks { get { return m_blocks.Values; } }
        public int BlockCount { get { return m_blocks.Count; } }

        /// <summary>
        /// Every cell holding at least one block; emptied cells are removed, so this reflects exact
        /// occupancy.
        /// </summary>
        public IEnumerable<Vector3I> BlockPositions { get { return m_posToBlocks.Keys; } }
        /// <summary>
        /// Min is the inclusive low corner of the occupied cells and Max the exclusive high corner;
        /// for a single block at cell (0,0,0), Min is (0,0,0) and Max is (1,1,1).
        /// </summary>
        public Vector3I Min { get { return m_blockPlaneCounter.Min; } }
        public Vector3I Max { get { return m_blockPlaneCounter.Max + 1; } } // from inclusive max to exclusive max
        /// <summary>
        /// Edge length of one cell, taken from the definition; every geometry helper and Merge's
        /// offset use it.
        /// </summary>
        public float Size { get { return m_definition.Size; } }

        public MyDefinitionId GridFamilyId { get { return m_definition.Id;} }

        public override bool IsSerialized { get { return true; } }
        /// <summary>
        /// Recomputed on each read from Min and Max; AddBlockInternal copies it into the entity's
        /// local AABB.
        /// </summary>
        public BoundingBox LocalBoundingBox
        {
            get
            {
                var grid = new MyGridGeometry(m_definition.Size, Min, Max);
                return grid.CalculateBounds(Min,Max);
            }
        }

        /// <summary>
        /// World-space oriented box, built on each call from the same range plus the entity's
        /// position component.
        /// </summary>
        public OrientedBoundingBoxD WorldBoundingBox
        {
            get
            {
                var grid = new MyGridWorldGeometry(m_definition.Size, Min, Max,Entity.PositionComp);
                return grid.CalculateBounds(Min, Max);
            }
        }

        public MyGridDataComponentDefinition Definition => m_definition;

        /// <summary>
        /// Id of the coordinate system the grid belongs to. SetCoordSystem changes it on the server
        /// and SetCoordSystem_Client on clients, and Serialize saves it.
        /// </summary>
        public long CoordinateSystem { get; private set; }
    }
}
