/*
 * Holds an entity's render model, collision model and color mask, and tells listeners when they
 * change. Init reads the definition and its optional color shift; joining a container loads the
 * definition's model and sets the display name, preferring one restored by Deserialize, which
 * therefore only has effect if it runs before OnAddedToContainer. SetModel resizes the entity's
 * local bounding box to the model and raises ModelChanged, while SetColorMask turns on HSV color
 * masking and raises OnColorMaskChanged. Removal from the container clears both events. DebugDraw
 * draws each model dummy as a box, an axis and an optional name.
 */
using Havok;
using VRage.Definitions.Components.Entity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Game.Models;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Serializer;
using VRage.Utils;
using VRage.Library.Utils;
using VRage.Models;
using VRageMath;
using VRage.Import;
using VRage.Components;
using VRage.Components.Physics;
using VRageRender;
using VRageRender.Messages;
using VRage.Network;
using VRage.Render.Scene.Components;

namespace VRage.Entity.EntityComponents
{
    using VRage.ObjectBuilders.Components;

    [MyComponent(typeof(MyObjectBuilder_ModelComponent), AllowAutomaticCreation = true)]
    public class MyModelComponent : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent
    {
        public MyModelComponentDefinition Definition { get; private set; }

        /// <summary>
        /// Static switches shared by all instances, read by DebugDraw: whether to draw dummies and
        /// their names, and a per-dummy scatter distance where zero disables the scatter.
        /// </summary>
        public static bool DebugDrawDummies = true;
        public static bool DebugDrawDummyNames = true;
        public static float DummyOffsetScale = 0;
        private IMyModel m_model;
        public virtual IMyModel Model
        {
            get { return m_model; }
        }

        private IMyModel m_modelCollision;
        public virtual IMyModel ModelCollision
        {
            get { return m_modelCollision; }
            set { m_modelCollision = value; }
        }

        private Vector3 m_colorMask;
        public Vector3 ColorMask
        {
            get { return m_colorMask; }
            set { m_colorMask = value; }
        }

        /// <summary>
        /// Display name read by Deserialize, held until OnAddedToContainer applies it and then
        /// cleared.
        /// </summary>
        private string m_tmpDisplayName;

        public override string DebugName
        {
            get { return "Model Component"; }
        }

        public struct ModelChangedArgs
        {
            public IMyModel OldModel;
            public IMyModel OldModelCollision;
            public IMyModel Model;
            public IMyModel ModelCollision;
        }
        public delegate void ModelChangedDelegate(ModelChangedArgs modelChangedArgs);
        public event ModelChangedDelegate ModelChanged;

        public delegate void ColorMaskChangedDelegate(Vector3 colorMask);
        public event ColorMaskChangedDelegate OnColorMaskChanged;

        public MyModelComponent()
        {
        }

        public MyModelComponent(MyModel model, MyModel modelCollision, Vector3 colorMask)
        {
            m_model = model;
            m_modelCollision = modelCollision;
            m_colorMask = colorMask;
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // The as cast gives null for any other definition type, and the next line dereferences
            // it, so a MyModelComponentDefinition is expected.
            Definition = definition as MyModelComponentDefinition;

            if (Definition.Colorshift.HasValue)
                m_colorMask = Definition.Colorshift.Value;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            if (Definition != null)
            {
                // Loads the model by name, which also resizes the entity bounds and raises
                // ModelChanged.
                SetModel(Definition.Model);
                // A name restored by Deserialize wins over the definition's name.
                Entity.DisplayNameText = m_tmpDisplayName ?? Definition.DisplayNameText;
            }
            else
            {
                Entity.DisplayNameText = m_tmpDisplayName;
            }

            // Cleared, so a later add falls back to the definition's name.
            m_tmpDisplayName = null;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // The stored mask is pushed only when HSV masking is already on or the definition
            // supplies a color shift.
            if (Entity.Render.EnableColorMaskHsv ||
                (Definition != null && Definition.Colorshift.HasValue))
                SetColorMask(m_colorMask);
        }

        public override void OnBeforeRemovedFromContainer()
        {
            base.OnBeforeRemovedFromContainer();
            // Drops all subscribers, so listeners must subscribe again after the component is
            // added back.
            ModelChanged = null;
            OnColorMaskChanged = null;
        }

        public override bool IsSerialized
        {
            get { return true; }
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            // Assumes the base builder is a MyObjectBuilder_ModelComponent; the display name saved
            // is the entity's current one.
            var builder = base.Serialize(copy) as MyObjectBuilder_ModelComponent;
            builder.ColorMask = ColorMask;
            builder.DisplayName = Entity.DisplayName;
            return builder;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            var modelBuilder = builder as MyObjectBuilder_ModelComponent;
            m_colorMask = modelBuilder.ColorMask;
            m_tmpDisplayName = modelBuilder.DisplayName;
        }

        public virtual void SetModel(string modelName, string modelCollisionName = null)
        {
            MyModel model = MyModels.GetModelOnlyData(modelName);
            MyModel modelCollision = modelCollisionName != null ? MyModels.GetModelOnlyData(modelCollisionName) : null;

            SetModel(model, modelCollision);
        }

        public virtual void SetModel(IMyModel model, IMyModel modelCollision = null)
        {
            // Without an entity nothing changes and no event is raised.
            if (Entity == null)
                return;

            var oldModelName = m_model;
            var oldModelCollision = m_modelCollision;

            m_model = model;
            m_modelCollision = modelCollision;

            if (m_model != null)
            {
                // The local box becomes the model's bounding box, and the volume offset becomes
                // its center.
                Entity.PositionComp.LocalVolumeOffset = m_model.BoundingBox.Center;
                Entity.PositionComp.LocalAABB = m_model.BoundingBox;
            }
            else
            {
                // A missing model leaves a unit cube from -0.5 to 0.5 on each axis, centered on
                // the entity origin.
                float boxSize = 0.5f;

                Entity.PositionComp.LocalVolumeOffset = Vector3.Zero;
                Entity.PositionComp.LocalAABB = new BoundingBox(new Vector3(-boxSize), new Vector3(boxSize));
            }

            // The physical material is applied only when there is physics, a definition and a
            // material in it.
            if (Entity.Physics != null && Definition != null && Definition.PhysicalMaterial != null)
                Entity.Physics.MaterialType = Definition.PhysicalMaterial.Value;

            ModelChangedArgs modelChangedArgs = new ModelChangedArgs
            {
                OldModel = oldModelName,
                OldModelCollision = oldModelCollision,
                Model = m_model,
                ModelCollision = m_modelCollision
            };

            RaiseModelChanged(modelChangedArgs);
        }

        public void RaiseModelChanged(ModelChangedArgs? modelChangedArgs = null)
        {
            // With no argument, listeners get the current models as both the old and the new
            // values.
            if (!modelChangedArgs.HasValue)
            {
                modelChangedArgs = new ModelChangedArgs
                {
                    OldModel = m_model,
                    OldModelCollision = m_modelCollision,
                    Model = m_model,
                    ModelCollision = m_modelCollision
                };
            }
            ModelChanged?.Invoke(modelChangedArgs.Value);
        }

        public void SetColorMask(Vector3 colorMask)
        {
            // Stops without storing the mask when there is no entity or render component.
            if (Entity == null || Entity.Render == null)
                return;

            m_colorMask = colorMask;
            // The flag set here is also what OnAddedToScene checks before reapplying the mask.
            Entity.Render.EnableColorMaskHsv = true;
            if (OnColorMaskChanged != null)
                OnColorMaskChanged(m_colorMask);
        }

        public void DebugDraw()
        {
            if (Model == null)
                return;
            if (DebugDrawDummies)
            {
                var worldMatrix = Entity.WorldMatrix;
                foreach (var dummy in Model.Dummies)
                {
                    // Dummy matrices are local to the model, so multiplying by the entity world
                    // matrix places them in the world.
                    var dummyWorldMatrix = dummy.Matrix * worldMatrix;
                    if (DummyOffsetScale > 0)
                    {
                        // The seeds come from the dummy name's hash, multiplied by 377 and by 377
                        // squared to differ per axis, so a dummy gets the same offset every frame.
                        float dummySeedX = MyHashUtils.UniformFloatFromSeed(dummy.Name.GetHashCode());
                        float dummySeedY = MyHashUtils.UniformFloatFromSeed(dummy.Name.GetHashCode() * 377);
                        float dummySeedZ = MyHashUtils.UniformFloatFromSeed(dummy.Name.GetHashCode() * 377 * 377);
                        var dummyOffset = new Vector3D(dummySeedX, dummySeedY, dummySeedZ) * DummyOffsetScale;
                        // Each component becomes 2*u*S - S for seed value u and scale S; u = 0.25
                        // and S = 1 give -0.5.
                        dummyOffset = dummyOffset * 2 - DummyOffsetScale;
                        dummyWorldMatrix.Translation += dummyOffset;
                    }

                    MyRenderProxy.DebugDrawOBB(new OrientedBoundingBoxD(dummyWorldMatrix), Color.Beige, 0.1f, true, true);
                    MyRenderProxy.DebugDrawAxis(dummyWorldMatrix, 0.5f, false);
                    if (DebugDrawDummyNames)
                        MyRenderProxy.DebugDrawText3D(dummyWorldMatrix.Translation, dummy.Name, Color.Beige, 0.6f, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP);
                }
            }
        }
    }
}
