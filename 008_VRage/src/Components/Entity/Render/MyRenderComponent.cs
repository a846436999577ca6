/*
 * Draws an entity as one mesh render object kept in slot 0 of m_renderObjectIDs, where
 * uint.MaxValue marks an empty slot. AddRenderObjects creates it only when the entity has a model
 * and the slot is empty, and ReleaseRenderObjectID removes it and resets the slot. NeedsDraw is
 * stored as an entity flag, and for entities already in the scene it also registers or unregisters
 * drawing and updates visibility feedback.
 */
using System;
using VRage.Game.Components;
using VRage.Scene;
using VRageMath;
using VRageRender;
using VRageRender.Import;

namespace VRage.Components.Entity.Render
{
    [MyComponent(typeof(ObjectBuilders.Components.Entity.MyObjectBuilder_RenderComponent))]
    public class MyRenderComponent : MyRenderComponentBase
    {
        public override void AddRenderObjects()
        {
            if (Entity == null || Entity.ModelComp == null || Entity.ModelComp.Model == null)
                return;

            // An object already exists in slot 0, so a second one is not created.
            if (m_renderObjectIDs[0] != uint.MaxValue)
                return;

            // The render object is named from the entity's debug name and id, and it uses the
            // model asset, world matrix, render flags and colour mask current at this moment.
            SetRenderObjectID(0, MyRenderProxy.CreateRenderEntity(
                Container.Entity.DebugName + " " + Container.Entity.EntityId,
                Entity.ModelComp.Model.AssetName,
                Container.Entity.PositionComp.WorldMatrix,
                MyMeshDrawTechnique.MESH,
                GetRenderFlags(),
                GetRenderCullingOptions(),
                m_diffuseColor,
                Entity.ModelComp.ColorMask,
                Transparency,
                float.MaxValue,
                DepthBias,
                1f));
        }

        public override void SetRenderObjectID(int index, uint id)
        {
            m_renderObjectIDs[index] = id;
        }

        public override void ReleaseRenderObjectID(int index)
        {
            if (m_renderObjectIDs[index] != uint.MaxValue)
            {
                MyRenderProxy.RemoveRenderObject(m_renderObjectIDs[index]);
                m_renderObjectIDs[index] = uint.MaxValue;
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // Entities that get the flag while out of the scene only have it stored, so visibility
            // feedback is applied here when they enter the scene.
            SetVisibilityFeedback(NeedsDraw);
        }

        public override void Draw()
        {
        }

        /// <summary>
        /// Visible only when the Visible flag is set and the entity is in the scene.
        /// </summary>
        public override bool IsVisible()
        {
            if (!Visible)
                return false;

            if (!Container.Entity.InScene)
                return false;

            return true;
        }

        public override bool NeedsDraw
        {
            get
            {
                return (Container.Entity.Flags & EntityFlags.NeedsDraw) != 0;
            }
            set
            {
                // Returning when nothing changes avoids registering or unregistering the entity
                // twice.
                if (value == NeedsDraw)
                    return;

                // The flag is cleared and then set again only for true, so the flag always matches
                // the value.
                Container.Entity.Flags &= ~EntityFlags.NeedsDraw;

                if (value)
                    Container.Entity.Flags |= EntityFlags.NeedsDraw;

                if (!Container.Entity.InScene)
                    return;

                if (value)
                {
                    MyEntitiesInterface.RegisterDraw.Invoke(Container.Entity);
                    SetVisibilityFeedback(true);
                }
                else
                {
                    MyEntitiesInterface.UnregisterDraw.Invoke(Container.Entity);
                    SetVisibilityFeedback(false);
                }
            }
        }

        public override void SetMaterialProperties(string material, bool? enabled = null, float? emissivity = null, Vector3? diffuseColor = null)
        {
            // The diffuse colour is converted to Color only when one is given, and null is passed
            // otherwise, so that property is left unset for render object 0.
            Color? color = diffuseColor.HasValue ? (Color?)(Color)diffuseColor.Value : null;
            MyRenderProxy.UpdateModelProperties(GetRenderObjectID(), 0, default, material, enabled, color, emissivity);
        }
    }
}
