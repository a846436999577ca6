/*
 * Supplies an entity's model from the block held by its sibling MyBlockComponent rather than
 * storing one, and uses that block's model for both render and collision. On joining a container
 * it subscribes to block swaps and adopts any current block; each swap moves the OnModelChanged
 * subscription to the new block, and both block swaps and model swaps are re-raised as
 * ModelChanged. SetModel asks the grid data to change the block's model, so the new model reaches
 * this component through the block's event. Nothing is serialized.
 */
using VRage.Game.ObjectBuilders.Components;
using VRage.Models;
using VRageMath;

namespace VRage.Entity.EntityComponents
{
    using Common.ObjectBuilders.Definitions.Entity;
    using Game.Components;
    using Game.Models;
    using Utils;
    using VRage.Components.Block;
    using VRage.Entity.Block;
    using VRage.Game;
    using VRage.Import;
    using VRage.ObjectBuilders;
    using VRage.ObjectBuilders.Components.Entity.Block;
    using VRage.Render.Scene.Components;

    [MyComponent(typeof(MyObjectBuilder_BlockModelComponent), AllowAutomaticCreation = true)]
    public class MyBlockModelComponent : MyModelComponent
    {
        private MyBlockComponent m_blockComponent;
        private MyBlock m_block;
        public override IMyModel Model => m_block?.Model;
        public override IMyModel ModelCollision
        {
            get { return m_block?.Model; }
            // Writes are ignored because the collision model is always the block's model.
            set { }
        }
        public override string DebugName => "Block Model Component";

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            m_blockComponent = Container.Get<MyBlockComponent>();
            if (m_blockComponent != null)
            {
                m_blockComponent.OnBlockChanged += OnBlockChanged;
            }
            var block = m_blockComponent?.Block;
            if (block != null)
            {
                OnBlockChanged(m_blockComponent, null, block);
            }
        }

        public override void OnBeforeRemovedFromContainer()
        {
            // Passing null as the new block drops the model subscription, and raises ModelChanged
            // if that clears a non-null model.
            OnBlockChanged(m_blockComponent, m_block, null);
            if (m_blockComponent != null)
            {
                m_blockComponent.OnBlockChanged -= OnBlockChanged;
            }
            base.OnBeforeRemovedFromContainer();
        }

        public override bool IsSerialized => false;
        /// <summary>
        /// Requires a block component with a block; the model is loaded by name and handed to the
        /// grid data.
        /// </summary>
        public override void SetModel(string modelString, string modelCollision = null)
        {
            var model = MyModels.GetModelOnlyData(modelString);
            m_blockComponent.GridData.ChangeModel(m_blockComponent.Block, model);
        }
        public override void SetModel(IMyModel model, IMyModel modelCollision = null)
        {
            m_blockComponent.GridData.ChangeModel(m_blockComponent.Block, model);
        }

        void OnBlockChanged(MyBlockComponent blockComponent, MyBlock oldBlock, MyBlock newBlock)
        {
            var oldModel = Model;
            var oldModelCollision = ModelCollision;

            if (m_block != null)
            {
                m_block.OnModelChanged -= OnBlockModelChanged;
            }

            m_block = newBlock;

            if (m_block != null)
            {
                m_block.OnModelChanged += OnBlockModelChanged;
            }

            // Swapping between two blocks that share a model raises nothing.
            if (oldModel != Model || oldModelCollision != ModelCollision)
            {
                RaiseModelChanged(new ModelChangedArgs
                {
                    OldModel = oldModel,
                    OldModelCollision = oldModelCollision,
                    Model = Model,
                    ModelCollision = ModelCollision
                });
            }
        }

        void OnBlockModelChanged(MyBlock.ModelChangedArgs obj)
        {
            var args = new ModelChangedArgs
            {
                OldModel = obj.OldModel,
                OldModelCollision = obj.OldModel,
                Model = Model,
                ModelCollision = ModelCollision
            };
            RaiseModelChanged(args);
        }
    }
}
