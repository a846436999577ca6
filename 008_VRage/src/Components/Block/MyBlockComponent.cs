/*
 * Binds an entity to one block of a grid and reports the mass of the entity's inventories to the
 * grid's physics shape. SetBlock attaches the component to a block id inside a grid data
 * component, recentres the entity's local bounds on that block and raises OnBlockChanged; if the
 * component was already in a grid, it also raises Move. On scene add with a parent, it subscribes
 * to each inventory's ContentsChanged and registers MassProvivider for the block. An inventory
 * change schedules UpdateMass one frame later, which invalidates the block mass so the provider is
 * asked again. Scene removal undoes both the registration and the subscriptions.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRageMath;
using VRage.Entity.EntityComponents;
using VRage.ObjectBuilders.Components.Entity.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Components.Block;

namespace VRage.Components.Block
{
    [MyDependency(typeof(MyBlockModelComponent), Critical = true)]
    [MyComponent(typeof(MyObjectBuilder_BlockComponent))]
    public class MyBlockComponent : MyEntityComponent
    {
        public delegate void BlockChangedDelegate(MyBlockComponent blockComponent, MyBlock oldBlock, MyBlock newBlock);
        public event BlockChangedDelegate OnBlockChanged;
        public delegate void BlockMoved(MyBlockComponent block, MyGridDataComponent newGridData);
        public event BlockMoved Move;
        /// <summary>
        /// Null until the first SetBlock; SetBlock uses whether it is already set to tell a move
        /// from first placement.
        /// </summary>
        public MyGridDataComponent GridData { get; internal set; }
        BlockId m_blockId;
        MyBlock m_block;

        /// <summary>
        /// Captured only in OnAddedToScene with a parent, so it stays null for an unparented
        /// entity; MassProvivider iterates it on every mass query.
        /// </summary>
        IEnumerable<MyInventoryBase> m_blockInventories;
        /// <summary>
        /// Stops a burst of ContentsChanged calls in one frame from scheduling more than one
        /// UpdateMass.
        /// </summary>
        bool m_inventoryUpdateScheduled;

        MyGridPhysicsShapeComponent m_physicsShapeComponent;
        /// <summary>
        /// Block held before the latest move, kept so OnMove can unregister the mass provider under
        /// the old block key.
        /// </summary>
        MyBlock m_prevBlock;
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            Entity.ModelComp.ModelChanged += modelComponent_OnModelChanged;
        }


        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if(Entity.Parent != null)
            {
                // Inside this branch only, because without a parent there is no grid physics shape
                // to report mass to.
                m_blockInventories = Entity.Components.GetComponents<MyInventoryBase>();
                foreach(var inventory in m_blockInventories)
                {
                    inventory.ContentsChanged += OnInventoryContentsChanged;
                }
                m_physicsShapeComponent = Entity.Parent.Get<MyGridPhysicsShapeComponent>();
                if(m_physicsShapeComponent != null)
                {
                    m_physicsShapeComponent.SetBlockAdditionalMassProvider(this.Block, MassProvivider);
                }
            }
        }

        /// <summary>
        /// Sums CurrentMass over the captured inventories, e.g. two inventories at 10.5 and 4 give
        /// 14.5; with no inventories the result is 0.
        /// </summary>
        float MassProvivider(MyGridDataComponent gridData, MyBlock block)
        {
            float mass = 0;
            foreach(var inventory in m_blockInventories)
            {
                mass += (float)inventory.CurrentMass;
            }

            return mass;
        }
        void OnInventoryContentsChanged(MyInventoryBase obj)
        {
            // Later changes are dropped until UpdateMass or OnRemovedFromScene clears the flag.
            if (m_inventoryUpdateScheduled) return;
            m_inventoryUpdateScheduled = true;
            // We are waiting 1 frame until inventory is full updated with new volume
            AddScheduledCallback(UpdateMass, 1);
        }

        [Update(false)]
        void UpdateMass(long deltaFrames)
        {
            m_inventoryUpdateScheduled = false;
            // The callback runs a frame later, so the entity, its parent or the physics shape may
            // be gone by then.
            if (Entity == null || Entity.MarkedForClose || Entity.Parent == null || Entity.Parent.MarkedForClose || m_physicsShapeComponent == null)
                return;
            m_physicsShapeComponent.InvalidateBlockMass(this.Block);
        }

        public override void OnRemovedFromScene()
        {
            // Removing scheduled updates
            RemoveScheduledUpdate(UpdateMass);
            // Cleared here because the cancelled UpdateMass will no longer clear it, and a stale
            // flag would block every later scheduling.
            m_inventoryUpdateScheduled = false;
            if (m_physicsShapeComponent != null)
            {
                m_physicsShapeComponent.SetBlockAdditionalMassProvider(this.Block, null);
            }
            // Inventories were only captured when the entity had a parent, so this can still be
            // null.
            if(m_blockInventories != null)
            {
                foreach(var inventory in m_blockInventories)
                {
                    inventory.ContentsChanged -= OnInventoryContentsChanged;
                }
            }
            base.OnRemovedFromScene();
        }

        public override void OnBeforeRemovedFromContainer()
        {
            Entity.ModelComp.ModelChanged -= modelComponent_OnModelChanged;
            base.OnBeforeRemovedFromContainer();
        }

        private void modelComponent_OnModelChanged(MyModelComponent.ModelChangedArgs modelChangedArgs)
        {
            
        }

        /// <summary>
        /// Internal initialization of block component.
        /// Do not use.
        /// </summary>
        internal void SetBlock(BlockId entityBlockId, MyGridDataComponent gridData)
        {
            // Kept before overwriting so it can be passed to OnBlockChanged and, on a move, to
            // OnMove through m_prevBlock.
            var prevBlock = m_block;
            m_blockId = entityBlockId;
            bool wasInGrid = GridData != null;
            GridData = gridData;
            m_block = GridData.GetBlock(m_blockId);
            BoundingBox bounds = gridData.GetBlockLocalBounds(m_block);
            // Centres the bounds on the origin, e.g. min (0,0,0) and max (2,1,1) have centre
            // (1,0.5,0.5) and become (-1,-0.5,-0.5) to (1,0.5,0.5).
            bounds.Translate(-bounds.Center);
            Entity.PositionComp.LocalAABB = bounds;
            if (wasInGrid)
            {
                m_prevBlock = prevBlock;
                OnMove();
            }
            // Raised on every call, including the first, where prevBlock is whatever m_block held
            // before, its default value.
            OnBlockChanged?.Invoke(this, prevBlock, m_block);
        }

        /// <summary>
        /// Moves the mass provider registration from the old block to the new one, fetching the
        /// physics shape again from the parent because it may belong to a different grid, then
        /// raises Move with the new grid data.
        /// </summary>
        protected virtual void OnMove()
        {
            if (m_physicsShapeComponent != null)
            {
                m_physicsShapeComponent.SetBlockAdditionalMassProvider(m_prevBlock, null);
            }
            m_physicsShapeComponent = Entity.Parent.Get<MyGridPhysicsShapeComponent>();
            if (m_physicsShapeComponent != null)
            {
                m_physicsShapeComponent.SetBlockAdditionalMassProvider(this.Block, MassProvivider);
            }
            Move?.Invoke(this, GridData);
        }
        

        /// <summary>
        /// Block this component is associated with.
        /// </summary>
        public MyBlock Block => m_block;

        /// <summary>
        /// BlockId this component is associated with.
        /// </summary>
        public BlockId BlockId => Block.Id;
    }
}
