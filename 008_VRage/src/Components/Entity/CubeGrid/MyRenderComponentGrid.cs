/*
 * Keeps renderer objects for a cube grid: one manual cull object for the whole grid and, under it,
 * one object per block model and per block model part, recorded per block id. Block add, remove
 * and change events from the grid data component create or destroy these objects and raise
 * BlockRenderablesChanged. During a merge or split, m_merging stops that per-block work on both
 * grids, and the After handler reparents the existing ids to the receiving grid rather than
 * recreating them. Color, dithering, highlight and material calls fan out over the recorded ids,
 * and some reach entities mounted on blocks through the hierarchy component.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.Render;
using VRage.Components.Scene;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.Models;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRageMath;
using VRageRender;
using VRageRender.Import;

namespace VRage.Components.Entity.CubeGrid
{
    /// <summary>
    /// m_gridDataComp is used without null checks, while the connectivity component is checked at
    /// each use, so a grid may lack it.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_RenderComponentGrid))]
    [MyDependency(typeof(MyGridDataComponent), Critical = true)]
    public class MyRenderComponentGrid : MyRenderComponent, IMyProxyRenderer
    {
        /// <summary>
        /// Receives the block id and its current render ids; after a removal the list is empty.
        /// </summary>
        public delegate void BlockRenderableChangedDelegate(MyRenderComponentGrid owner, BlockId block, ListReader<uint> renderObjects);

        public event BlockRenderableChangedDelegate BlockRenderablesChanged;

        [Automatic]
        private readonly MyGridDataComponent m_gridDataComp;
        [Automatic]
        private readonly MyGridConnectivityComponent m_gridConnComp;

        /// <summary>
        /// Read whenever render objects are created, so blocks added later start with the last
        /// dithering set through UpdateDithering.
        /// </summary>
        private float m_dithering;
        /// <summary>
        /// True between the Before and After handlers of a merge or split; the block add and remove
        /// handlers then return early, so render objects get moved rather than rebuilt.
        /// </summary>
        private bool m_merging;

        /// <summary>
        /// For each block, the whole-block model id comes first, and only when the model has an
        /// asset name. After it comes one id per model part that has a model, in part order.
        /// TransferRenderObjects walks each list in that order.
        /// </summary>
        private readonly Dictionary<BlockId, List<uint>> m_blockToRenderId = new Dictionary<BlockId, List<uint>>(BlockId.Comparer);
        /// <summary>
        /// Only SetBlockVisibility writes this set, and only IsBlockVisible reads it.
        /// </summary>
        private readonly HashSet<BlockId> m_hiddenBlocks = new HashSet<BlockId>();

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            if (m_gridConnComp != null)
            {
                m_gridConnComp.BeforeGridSplit += OnBeforeSplit;
                m_gridConnComp.AfterGridSplit += OnAfterSplit;
            }
            m_gridDataComp.BeforeMerge += OnBeforeMerge;
            m_gridDataComp.AfterMerge += OnAfterMerge;

            m_gridDataComp.BlockAdded += OnBlockAdded;
            m_gridDataComp.BlockRemoved += OnBlockRemoved;
            m_gridDataComp.BlockChanged += OnBlockChanged;
        }

        /// <summary>
        /// Only blocks that currently have render objects are rebuilt, so a block hidden through
        /// SetBlockVisibility stays hidden when it changes.
        /// </summary>
        private void OnBlockChanged(MyBlock block, MyGridDataComponent gridData)
        {
            if (m_blockToRenderId.ContainsKey(block.Id))
            {
                OnBlockRemoved(block, gridData);
                OnBlockAdded(block, gridData);
            }
        }

        /// <summary>
        /// Detaches the same handlers OnAddedToScene attached, before the base teardown.
        /// </summary>
        public override void OnBeforeRemovedFromContainer()
        {
            if (m_gridConnComp != null)
            {
                m_gridConnComp.BeforeGridSplit -= OnBeforeSplit;
                m_gridConnComp.AfterGridSplit -= OnAfterSplit;
            }
            m_gridDataComp.BeforeMerge -= OnBeforeMerge;
            m_gridDataComp.AfterMerge -= OnAfterMerge;

            m_gridDataComp.BlockChanged -= OnBlockChanged;
            m_gridDataComp.BlockAdded -= OnBlockAdded;
            m_gridDataComp.BlockRemoved -= OnBlockRemoved;

            base.OnBeforeRemovedFromContainer();
        }

        /// <summary>
        /// Flags both this grid and the other grid, so neither reacts to blocks moving during the
        /// merge.
        /// </summary>
        private void OnBeforeMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData,
            List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            m_merging = true;
            var renderComp = otherGridData.Container.Get<MyRenderComponentGrid>();
            if (renderComp != null)
                renderComp.m_merging = true;
        }

        /// <summary>
        /// Reparents the other grid's render ids to this grid, passing a copy of the other grid's
        /// block list.
        /// </summary>
        private void OnAfterMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData,
            List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            m_merging = false;
            
            var renderComp = otherGridData.Container.Get<MyRenderComponentGrid>();
            if (renderComp == null)
                return;

            renderComp.m_merging = false;
            TransferRenderObjects(renderComp, this, new List<MyBlock>(otherGridData.Blocks));
        }

        private void OnBeforeSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
        {
            m_merging = true;
            var destRender = splitEntity.Components.Get<MyRenderComponentGrid>();
            if (destRender != null)
                destRender.m_merging = true;
        }

        /// <summary>
        /// On a split, this grid is the source and the split-off entity's renderer is the
        /// destination.
        /// </summary>
        private void OnAfterSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
        {
            m_merging = false;
            var destRender = splitEntity.Components.Get<MyRenderComponentGrid>();
            if (destRender == null)
                return;

            destRender.m_merging = false;
            TransferRenderObjects(this, destRender, blocksMoved);
        }

        /// <summary>
        /// For each moved block with ids in the source, the destination takes over the same list,
        /// and every id is reparented to the destination's cull object at the block's matrix in the
        /// destination grid. Blocks without ids are skipped, the source entry is removed
        /// afterwards, and BlockRenderablesChanged is not raised.
        /// </summary>
        private static void TransferRenderObjects(MyRenderComponentGrid source, MyRenderComponentGrid destination, List<MyBlock> movedBlocks)
        {
            foreach (var block in movedBlocks)
            {
                var blockId = block.Id;
                List<uint> sourceRenderIds;

                if (!source.m_blockToRenderId.TryGetValue(blockId, out sourceRenderIds))
                    continue;

                destination.m_blockToRenderId[blockId] = sourceRenderIds;

                var transform = destination.m_gridDataComp.GetBlockLocalMatrix(block);
                var modelIdx = 0;

                // modelIdx follows the order set in OnBlockAdded: a main model plus parts A, B and
                // C, where B has no model, gives ids [main, A, C]. Main is at 0 and A at 1; B is
                // skipped without advancing, so C is at 2.
                if (block.Model.AssetName != null)
                {
                    MyRenderProxy.SetParentCullObject(sourceRenderIds[modelIdx], destination.m_renderObjectIDs[0], transform, false);
                    modelIdx++;
                }

                // When the list holds only the main model, the parts are not visited.
                if (sourceRenderIds.Count > modelIdx)
                {
                    foreach (var modelPart in block.Model.ModelParts)
                    {
                        if (modelPart.Model == null)
                            continue;
                        var partTransform = modelPart.Matrix * transform;
                        // Part objects are reparented unless the render proxy reports them as
                        // DebugDraw. Either way modelIdx still advances, which keeps the index
                        // aligned with the parts.
                        if (MyRenderProxy.GetObjectType(sourceRenderIds[modelIdx]) != MyRenderProxy.ObjectType.DebugDraw)
                            MyRenderProxy.SetParentCullObject(sourceRenderIds[modelIdx], destination.m_renderObjectIDs[0], partTransform, false);
                        modelIdx++;
                    }
                }

                source.m_blockToRenderId.Remove(blockId);
            }
        }

        /// <summary>
        /// Dedicated servers keep no render objects, and during a merge or split the ids are left
        /// for the transfer. Each id has its overlap highlight cleared before removal, and
        /// listeners get an empty list.
        /// </summary>
        private void OnBlockRemoved(MyBlock myBlock, MyGridDataComponent gridData)
        {
            MyRenderComponentGrid.BlockRenderableChangedDelegate blockRenderablesChanged;
            if (MySession.Static.IsDedicated || m_merging)
                return;

            List<uint> list;
            if (!m_blockToRenderId.TryGetValue(myBlock.Id, out list))
                return;

            foreach (var item in list)
            {
                MyRenderProxy.UpdateHighlightOverlappingModel(item, false);
                MyRenderProxy.RemoveRenderObject(item);
            }
            m_blockToRenderId.Remove(myBlock.Id);
            if ((blockRenderablesChanged = BlockRenderablesChanged) != null)
                blockRenderablesChanged(this, myBlock.Id, ListReader<uint>.Empty);
        }

        /// <summary>
        /// Does nothing on a dedicated server, during a merge or split, or when the cull parent id
        /// is UInt32.MaxValue. Dictionary.Add throws if the block already has an entry, so callers
        /// rebuild by removing first, as OnBlockChanged and UpdateBlockModel do.
        /// </summary>
        private void OnBlockAdded(MyBlock myBlock, MyGridDataComponent gridData)
        {
            if (MySession.Static.IsDedicated || m_merging)
                return;

            ProfilerShort.Begin("Grid Renderer - OnBlockAdded");
            try
            {
                if (m_renderObjectIDs[0] == UInt32.MaxValue)
                {
                    MyLog.Default.Error("Trying to add block to a grid does not have cull parent!");
                    return;
                }

                var renderList = new List<uint>();
                m_blockToRenderId.Add(myBlock.Id, renderList);

                var transform = m_gridDataComp.GetBlockLocalMatrix(myBlock);

                string debugName;
                uint id;
                uint maxDepthBias = 0;
                // One bias is computed per block and shared by the main model and all its parts.
                maxDepthBias = CalculateBlockDepthBias(myBlock, maxDepthBias);

                ProfilerShort.Begin("Grid Renderer - Create Renderer");
                if (myBlock.Model.AssetName != null)
                {
                    debugName = myBlock.DefinitionId.SubtypeName + myBlock.Model.AssetName;
                    id = CreateRenderer(transform, myBlock.Model.AssetName, debugName, maxDepthBias);
                    renderList.Add(id);
                }
                ProfilerShort.End();

                // partIndex counts every part, including those without a model, so debug names
                // keep each part's position in ModelParts.
                int partIndex = -1;
                foreach (var modelPart in myBlock.Model.ModelParts)
                {
                    partIndex++;
                    if (modelPart.Model == null)
                        continue;

                    var partTransform = modelPart.Matrix * transform;

                    debugName = myBlock.DefinitionId.SubtypeName + modelPart.Model.AssetName + partIndex;
                    id = CreateRenderer(partTransform, modelPart.Model.AssetName, debugName, maxDepthBias);
                    renderList.Add(id);
                }

                 // Listeners get a read-only view over the stored list itself.
                 var blockRenderablesChanged = BlockRenderablesChanged;
                 if (blockRenderablesChanged == null)
                     return;
                 blockRenderablesChanged(this, myBlock.Id, new ListReader<uint>(renderList));
            }
            finally
            {
                 // Closes the outer profiler block on every exit, including the early return for a
                 // missing cull parent.
                 ProfilerShort.End();
            }
        }

        /// <summary>
        /// Returns 0 when there is no model, or when the model is more than four times wider on X
        /// than tall on Y (X 10 and Y 2 give 8 &lt; 10, so 0). Otherwise the hashes of the bounds
        /// center and the orientation are XORed, cast to uint and turned into 2 + sum % 10, a value
        /// from 2 to 11; a sum of 37 gives 9.
        /// </summary>
        uint CalculateBlockDepthBias(MyBlock myBlock, uint maxDepthBias)
        {
            if (myBlock.Model != null)
            {
                if (4 * myBlock.Model.BoundingBox.Size.Y < myBlock.Model.BoundingBox.Size.X)
                    return 0;

                var center = myBlock.Model.BoundingBox.Center.GetHashCode();
                var orientation = myBlock.Orientation.GetHashCode();
                var sum = center ^ orientation;

                var depthBias = (uint)2 + ((uint)sum) % 10;
                return depthBias;
            }
            return 0;
        }

        /// <summary>
        /// Each object gets the component's render flags plus CastOutline, its culling options, the
        /// current color and dithering, and the depth bias as a byte. It is then parented to the
        /// grid's cull object with the block-local transform.
        /// </summary>
        private uint CreateRenderer(Matrix localTransform, string assetName, string debugName, uint maxDepthBias)
        {
            var modelDebugName = debugName;
            var modelName = assetName;
            var localMatrix = (MatrixD)localTransform;
            var meshTechnique = MyMeshDrawTechnique.MESH;
            var renderFlags = (int)GetRenderFlags() | (int)RenderFlags.CastOutline;
            var cullOptions = GetRenderCullingOptions();
            var colorMaskHsv = m_diffuseColor;
            var scaling = Vector3.One;
            var depthBias = (byte)maxDepthBias;

            uint renderId = MyRenderProxy.CreateRenderEntity(modelDebugName, modelName, localMatrix, meshTechnique, (RenderFlags)renderFlags, cullOptions, colorMaskHsv, scaling, m_dithering, float.MaxValue, depthBias);
            MyRenderProxy.SetParentCullObject(renderId, m_renderObjectIDs[0], localTransform, true);
            return renderId;
        }

        /// <summary>
        /// Creates the single cull object at the grid's world matrix before any block is added,
        /// because OnBlockAdded parents every block object to m_renderObjectIDs[0].
        /// </summary>
        public override void AddRenderObjects()
        {
            m_renderObjectIDs = new uint[1];

            uint cullingParentRenderId = MyRenderProxy.CreateManualCullObject(Container.Entity.Name ?? "Unknown_Grid", Container.Entity.PositionComp.WorldMatrix, GetRenderFlags());
            m_renderObjectIDs[0] = cullingParentRenderId;
            
            foreach (var myBlock in m_gridDataComp.Blocks)
            {
                OnBlockAdded(myBlock, null);
            }
        }

        /// <summary>
        /// Block objects are removed and the map is cleared before the base call handles the
        /// component's own id.
        /// </summary>
        public override void ReleaseRenderObjectID(int index)
        {
            foreach (var list in m_blockToRenderId.Values)
            {
                foreach (var item in list)
                {   
                    MyRenderProxy.UpdateHighlightOverlappingModel(item, false);
                    MyRenderProxy.RemoveRenderObject(item);
                }
            }
            m_blockToRenderId.Clear();
            base.ReleaseRenderObjectID(index);
        }

        /// <summary>
        /// After the base update, every block object receives m_diffuseColor and the new mask.
        /// </summary>
        public override void UpdateColorMask(Vector3 colorMaskHSV)
        {
            base.UpdateColorMask(colorMaskHSV);

            foreach (var list in m_blockToRenderId.Values)
            {
                foreach (var item in list)
                {
                    MyRenderProxy.UpdateRenderEntity(item, new Color?(m_diffuseColor), new Vector3?(colorMaskHSV), 0f);
                }
            }
        }

        /// <summary>
        /// Besides every block object, child entities mounted on a block are reached through the
        /// hierarchy component when the block has a block entity.
        /// </summary>
        public override void UpdateDithering(float newDithering, bool updateHighlight = true)
        {
            m_dithering = newDithering;

            var hierarchy = Container.Get<MyGridHierarchyComponent>();

            foreach (var pairs in m_blockToRenderId)
            {
                foreach (var item in pairs.Value)
                {
                    MyRenderProxy.UpdateRenderEntity(item, null, null, newDithering);
                    MyRenderProxy.UpdateHighlightOverlappingModel(item, updateHighlight);
                }
                if (hierarchy != null)
                {
                    var blockEntity = hierarchy.GetBlockEntity(pairs.Key);
                    if (blockEntity != null)
                    {
                        var mountPointComp = blockEntity.Components.Get<MyHierarchyComponent>();
                        foreach (var child in mountPointComp.Children)
                        {
                            if (child.Entity.Render != null)
                            {
                                child.Entity.Render.UpdateDithering(newDithering, updateHighlight);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds only blocks that currently have render objects.
        /// </summary>
        public void UpdateBlockModel(MyBlock myBlock)
        {
            if (m_blockToRenderId.ContainsKey(myBlock.Id))
            {
                OnBlockRemoved(myBlock, null);
                OnBlockAdded(myBlock, null);
            }
        }

        public uint GetBlockRenderObjectID(MyBlock block)
        {
            return GetBlockRenderObjectID(block.Id);
        }

        public ListReader<uint> GetBlockRenderObjectIDs(BlockId blockId)
        {
            List<uint> result;
            if (m_blockToRenderId.TryGetValue(blockId, out result))
                return new ListReader<uint>(result);
            return ListReader<uint>.Empty;
        }

        /// <summary>
        /// Returns the first id, which is the whole-block model when that model has an asset name,
        /// or UInt32.MaxValue when the block has no entry.
        /// </summary>
        public uint GetBlockRenderObjectID(BlockId blockId)
        {
            List<uint> result;
            if (m_blockToRenderId.TryGetValue(blockId, out result))
                return result[0];
            return UInt32.MaxValue;
        }

        public void SetBlockVisibility(MyBlock block, bool visible)
        {
            SetBlockVisibility(block.Id, visible);
        }

        /// <summary>
        /// Current visibility is judged by whether render objects exist: hiding destroys them and
        /// showing creates them, while m_hiddenBlocks is updated on every call.
        /// </summary>
        public void SetBlockVisibility(BlockId blockId, bool visible)
        {
            if (GetBlockRenderObjectID(blockId) != UInt32.MaxValue)
            {
                if (!visible)
                {
                    var myBlock = m_gridDataComp.GetBlock(blockId);
                    OnBlockRemoved(myBlock, null);
                }
            }
            else
            {
                if (visible)
                {
                    var block = m_gridDataComp.GetBlock(blockId);
                    OnBlockAdded(block, null);
                }
            }

            if (visible)
                m_hiddenBlocks.Remove(blockId);
            else
                m_hiddenBlocks.Add(blockId);
        }

        public bool IsBlockVisible(BlockId blockId)
        {
            return !m_hiddenBlocks.Contains(blockId);
        }

        /// <summary>
        /// The value is not stored, so a rebuilt block returns to the grid-wide m_dithering.
        /// </summary>
        public void SetBlockDithering(BlockId blueprintBlockId, float dithering)
        {
            List<uint> list;
            if (m_blockToRenderId.TryGetValue(blueprintBlockId, out list))
            {
                foreach (var item in list)
                {
                    MyRenderProxy.UpdateRenderEntity(item, null, null, dithering);
                }

            }
        }

        /// <summary>
        /// After the block's own objects, entities mounted on the block are highlighted too, unless
        /// the block entity is missing or marked for close; ids equal to UInt32.MaxValue are
        /// skipped.
        /// </summary>
        public void HighlightBlock(MyBlock blockToHighlight, Color? color, float thickness = -1)
        {
            List<uint> list;
            if (!m_blockToRenderId.TryGetValue(blockToHighlight.Id, out list))
                return;

            foreach (var item in list)
            {
                MyRenderProxy.UpdateModelHighlight(item, null, null, color, thickness);
            }
            
            var hierarchy = Container.Get<MyGridHierarchyComponent>();
            if (hierarchy == null)
                return;

            var blockEntity = hierarchy.GetBlockEntity(blockToHighlight.Id);
            if (blockEntity == null || blockEntity.MarkedForClose)
                return;

            var mountPointComp = blockEntity.Components.Get<MyHierarchyComponent>();
            foreach (var child in mountPointComp.Children)
            {
                if (child.Entity.Render == null)
                    continue;

                foreach (var id in child.Entity.Render.RenderObjectIDs)
                {
                    if (id != UInt32.MaxValue)
                        MyRenderProxy.UpdateModelHighlight(id, null, null, color, thickness);
                }
            }
        }

        /// <summary>
        /// Highlights the cull object and every entity mounted on a rendered block; per-block
        /// objects are not updated one by one here.
        /// </summary>
        public override void Highlight(Color? color, float thickness = -1)
        {
            MyRenderProxy.UpdateModelHighlight(m_renderObjectIDs[0], null, null, color, thickness);

            var hierarchy = Container.Get<MyGridHierarchyComponent>();
            foreach (var blockId in m_blockToRenderId)
            {
                if (hierarchy != null)
                {
                    var blockEntity = hierarchy.GetBlockEntity(blockId.Key);
                    if (blockEntity != null)
                    {
                        var mountPointComp = blockEntity.Components.Get<MyHierarchyComponent>();
                        foreach (var child in mountPointComp.Children)
                        {
                            if (child.Entity.Render != null)
                            {
                                foreach (var id in child.Entity.Render.RenderObjectIDs)
                                {
                                    if (id != UInt32.MaxValue)
                                        MyRenderProxy.UpdateModelHighlight(id, null, null, color, thickness);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a child entity to its block and returns that block's first render id, or
        /// UInt32.MaxValue when the entity, its block component or the block's entry is missing.
        /// </summary>
        public uint GetChildRenderObjectId(EntityId child)
        {
            MyEntity childEntity;
            MyBlockComponent blockId;
            List<uint> renderIds;

            if (!Scene.TryGetEntity(child, out childEntity) ||
                !childEntity.Components.TryGet<MyBlockComponent>(out blockId) ||
                !m_blockToRenderId.TryGetValue(blockId.Block.Id, out renderIds))
                return UInt32.MaxValue;
            return renderIds[0];
        }

        /// <summary>
        /// Applies the material change to every object of the block; a block with no entry is left
        /// alone.
        /// </summary>
        public virtual void SetMaterialProperties(BlockId block, string material, bool? enabled = null, float? emissivity = null, Vector3? diffuseColor = null)
        {
            foreach (var id in GetBlockRenderObjectIDs(block))
            {
                MyRenderProxy.UpdateModelProperties(id, 0, 0, material, enabled, diffuseColor, emissivity);
            }
        }

        public override void SetMaterialProperties(string material, bool? enabled = null, float? emissivity = null, Vector3? diffuseColor = null)
        {
        }
    }
}
