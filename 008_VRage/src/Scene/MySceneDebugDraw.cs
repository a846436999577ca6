/*
 * Draws a scene's groups and components for debugging. While alive, it follows the scene's entity
 * activation and group add and remove events. It hands every IComponentDebugDraw component or
 * group to DebugDraw and takes it back when the entity deactivates or the group leaves. At
 * construction it maps each known group type to the set of types drawn when that type is selected.
 * GroupType picks one entry, and each Draw call gives every type in it its own hue and draws that
 * type's nearby groups as boxes, names, member boxes and connection lines. Dispose detaches the
 * event handlers.
 */
using System;
using System.Collections.Generic;
using VRage.Components.Entity.Camera;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using VRage.Utils;
using VRage.Components;

namespace VRage.Scene
{
    public partial class MySceneDebugDraw : IDisposable
    {
        public static bool DebugDrawGroupContents = true;
        public static bool DebugDrawGroupNames = true;
        /// <summary>
        /// Type selected by each new instance. Null falls back to MyGroup, and a type absent from
        /// the hierarchy makes the constructor throw.
        /// </summary>
        public static Type DefaultGroupType = typeof(MyGroup);

        private readonly MySceneComponent m_mySceneComponent;

        /// <summary>
        /// Set of types Draw iterates, assigned together with the selected type by the GroupType
        /// setter.
        /// </summary>
        private HashSet<Type> m_groupTypes;
        private Type m_groupType = typeof(MyGroup);
        /// <summary>
        /// Maps a group type to itself when the factory produces it, and to every known produced
        /// type derived from it.
        /// </summary>
        private readonly MyHashSetDictionary<Type, Type> m_groupTypeHierarchy = new MyHashSetDictionary<Type, Type>();

        public MySceneDebugDraw(MySceneComponent mySceneComponent)
        {
            m_mySceneComponent = mySceneComponent;
            m_mySceneComponent.Scene.EntityActivated += EntityActivated;
            m_mySceneComponent.Scene.EntityDeactivated += EntityDeactivated;
            m_mySceneComponent.Scene.GroupAdded += GroupAdded;
            m_mySceneComponent.Scene.GroupRemoved += GroupRemoved;

            var subTypes = new HashSet<Type>();
            m_groupTypeHierarchy.Clear();
            m_groupTypeHierarchy.GetOrAdd(typeof(MyGroup)).Add(typeof(MyGroup));
            foreach (var attribute in MyGroup.Factory.Attributes)
            {
                Type type = attribute.ProducedType;
                m_groupTypeHierarchy.GetOrAdd(type).Add(type);
                subTypes.Clear();
                // Walks from each produced type up to MyGroup, adding the path so far to each
                // ancestor's set. For C : B : MyGroup this gives C to {C}, B to {C} and MyGroup to
                // {C, B}, besides the MyGroup to {MyGroup} entry above. B lists itself only if the
                // factory also produces it.
                for (; type != typeof(MyGroup); type = type.BaseType)
                {
                    subTypes.Add(type);
                    m_groupTypeHierarchy.GetOrAdd(type.BaseType).UnionWith(subTypes);
                }
            }

            // Assigned last so the setter checks against the finished hierarchy.
            GroupType = DefaultGroupType ?? typeof(MyGroup);
        }

        public void Dispose()
        {
            m_mySceneComponent.Scene.EntityActivated -= EntityActivated;
            m_mySceneComponent.Scene.EntityDeactivated -= EntityDeactivated;
            m_mySceneComponent.Scene.GroupAdded -= GroupAdded;
            m_mySceneComponent.Scene.GroupRemoved -= GroupRemoved;
        }

        /// <summary>
        /// Mirrors EntityActivated, removing the same IComponentDebugDraw components so they stop
        /// being drawn.
        /// </summary>
        private void EntityDeactivated(MyEntity obj)
        {
            foreach (var component in obj.Components)
            {
                var dd = component as IComponentDebugDraw;
                if (dd != null)
                {
                    DebugDraw.Remove(dd);
                }
            }
        }

        private void EntityActivated(MyEntity obj)
        {
            foreach (var component in obj.Components)
            {
                var dd = component as IComponentDebugDraw;
                if (dd != null)
                {
                    DebugDraw.Add(dd);
                }
            }
        }

        private void GroupRemoved(MyGroup group)
        {
            var dd = group as IComponentDebugDraw;
            if (dd != null)
            {
                DebugDraw.Remove(dd);
            }
        }

        private void GroupAdded(MyGroup group)
        {
            var dd = group as IComponentDebugDraw;
            if (dd != null)
            {
                DebugDraw.Add(dd);
            }
        }

        public Type GroupType
        {
            get
            {
                return m_groupType;
            }
            set
            {
                // A type is accepted only if it is a key of the hierarchy, and on success its set
                // becomes the one Draw iterates.
                if (!m_groupTypeHierarchy.TryGet(value, out m_groupTypes))
                {
                    throw new ArgumentException("The type is not a known group type.");
                }
                m_groupType = value;
            }
        }

        /// <summary>
        /// MyGroup's entry, holding MyGroup and every produced group type together with its
        /// ancestors below MyGroup.
        /// </summary>
        public IEnumerable<Type> KnownGroupTypes { get { return m_groupTypeHierarchy[typeof(MyGroup)];} }

        /// <summary>
        /// Kept squared so the per-group range test compares squared distances without a square
        /// root. The default 90000 is a range of 300, and because the setter squares its value, a
        /// negative range acts like its absolute value.
        /// </summary>
        private float m_debugDrawRangeSquared = 90000;
        public float DebugDrawRange { get { return (float)Math.Sqrt(m_debugDrawRangeSquared); } set { m_debugDrawRangeSquared = value * value; } }

        private HashSet<MyGroup> m_drawn = new HashSet<MyGroup>();

        public void Draw()
        {
            // Cleared each call so a group is drawn at most once per frame but again in the next.
            m_drawn.Clear();
            int groupTypeIndex = 0;
            foreach (var type in m_groupTypes)
            {
                // Hue is the type's position divided by the type count, with full saturation and
                // value. With four types the hues are 0, 0.25, 0.5 and 0.75, assigned in the set's
                // enumeration order.
                Color color = new Vector3(groupTypeIndex / (float)m_groupTypes.Count, 1f, 1f).HSVtoColor();
                DebugDrawGroups(type, color);
                groupTypeIndex++;
            }
        }

        private void DebugDrawGroups(Type groupType, Color color)
        {
            MyScene scene = m_mySceneComponent.Scene;
            Color color05 = new Color(color, 0.5f);
            // Group boxes use the full colour and member boxes half alpha. Edges go into two line
            // batches, one per colour, and all four batches are disposed after every group of this
            // type has been added.
            IMyDebugDrawBatchAabb batchAABB = VRageRender.MyRenderProxy.DebugDrawBatchAABB(MatrixD.Identity, color, true, false);
            IMyDebugDrawBatchAabb batchPartitionAABB = VRageRender.MyRenderProxy.DebugDrawBatchAABB(MatrixD.Identity, color05, true, false);
            MyRenderMessageDebugDrawLine3DBatch lineBatch = VRageRender.MyRenderProxy.DebugDrawLine3DOpenBatch(true, false);
            MyRenderMessageDebugDrawLine3DBatch lineBatchPartitions = VRageRender.MyRenderProxy.DebugDrawLine3DOpenBatch(false, false);
            Vector3D cameraPosition = Vector3D.Zero, upDirection = Vector3D.UnitY;
            MyCameraComponent camera = MyCameraComponent.ActiveCamera;
            // Without an active camera, distances are measured from the origin and world Y is used
            // as up.
            if (camera != null)
            {
                cameraPosition = camera.GetPosition();
                upDirection = camera.GetWorldMatrix().Up;
            }
            foreach (MyGroup g in scene.GetAllGroups(groupType))
            {
                // A group returned for more than one selected type is drawn only in the colour of
                // the first type that returned it.
                if (!m_drawn.Add(g))
                    continue;

                BoundingBoxD bb = g.GetWorldBounds();
                // Measures distance to the box rather than to its centre, so a box containing the
                // camera always passes.
                if (bb.DistanceSquared(cameraPosition) > m_debugDrawRangeSquared)
                    continue;
                batchAABB.Add(ref bb);

                if (DebugDrawGroupNames)
                {
                    MyRenderProxy.DebugDrawText3D(GetGroupNamePosition(ref bb, ref upDirection), g.ToString(), color, 0.6f, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM);
                }

                if (DebugDrawGroupContents)
                {
                    foreach (var e in g.Entities)
                    {
                        // Entities marked for closing or already closed are left out of the member
                        // boxes.
                        if (e.MarkedForClose || e.Closed)
                            continue;
                        var eBB = e.PositionComp.WorldAABB;
                        batchPartitionAABB.Add(ref eBB);
                    }

                    foreach (var connection in g.EdgeEntities)
                    {
                        // Each edge is drawn between the current positions of its two entities.
                        Vector3D v1 = connection.Item1.PositionComp.GetPosition();
                        Vector3D v2 = connection.Item2.PositionComp.GetPosition();
                        lineBatch.AddLine(v1, color, v2, color);
                        lineBatchPartitions.AddLine(v1, color05, v2, color05);
                    }
                }
            }

            batchAABB.Dispose();
            batchPartitionAABB.Dispose();
            lineBatch.Dispose();
            lineBatchPartitions.Dispose();
        }
    }
}
