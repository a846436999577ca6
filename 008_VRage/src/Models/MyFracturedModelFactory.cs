/*
 * Turns an ordinary model into a MyFracturedCompoundModel built from pieces joined by contact
 * connections. Create returns models that are already fractured unchanged. Otherwise it looks in a
 * cache keyed by the source model. On a miss it loads destruction data and walks the Havok
 * breakable-shape tree recursively through ModelPartClosure, which collects part indices, shapes
 * and connections. If the model has no shape tree, the whole model becomes a single part. When
 * Havok supplies no connections, they are derived from overlapping bounding boxes. Cache access is
 * serialized on m_cache. Static is set while the session component is loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VRage.Components.Physics;
using VRage.Factory;
using VRage.Game.Models;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.ObjectBuilder;
using VRage.Session;
using VRageMath;
using VRageRender.Import;
using Havok;
using System.Runtime.CompilerServices;
namespace VRage.Models
{
    [MySessionComponent(AlwaysOn = true)]
    public class MyFracturedModelFactory : MySessionComponent
    {
        /// <summary>
        /// Result for one subtree: its root shape, a map from each leaf shape to its part index,
        /// the parts by index, and the connections between part indices. The two temporary lists
        /// are scratch space for expanding connections.
        /// </summary>
        private class ModelPartClosure
        {
            public readonly HkdBreakableShape Shape;
            public readonly Dictionary<HkdBreakableShape, int> ShapeToModelPart = new Dictionary<HkdBreakableShape, int>();
            public readonly Dictionary<int, MyModelPart> ModelParts = new Dictionary<int, MyModelPart>();
            public readonly List<MyFracturedCompoundModel.Connection> Connections = new List<MyFracturedCompoundModel.Connection>();

            private readonly List<int> m_tmpLeft = new List<int>();
            private readonly List<int> m_tmpRight = new List<int>();

            /// <summary>
            /// Leaf case: builds a piece model from the shape's name, collision shape and mass
            /// properties, placed at parentTransform. It then takes the current counter value as
            /// its index and advances the counter. Three leaves visited in order therefore get
            /// indices 0, 1 and 2, and the counter ends at 3.
            /// </summary>
            public ModelPartClosure(HkdBreakableShape shape, ref Matrix parentTransform, ref int modelPartIndex)
            {
                Shape = shape;

                HkMassProperties massProps = new HkMassProperties();
                shape.BuildMassProperties(ref massProps);

                var modelPiece = new MyFracturedPieceModel(shape.Name, shape.GetShape(), massProps);
                var modelPart = new MyModelPart(modelPiece, parentTransform);

                ShapeToModelPart.Add(shape, modelPartIndex);
                ModelParts.Add(modelPartIndex, modelPart);
                Connections.Clear();

                ++modelPartIndex;
            }

            /// <summary>
            /// Fallback case: the whole model becomes part 0, with a breakable shape built from its
            /// collision shape and no connections.
            /// </summary>
            public ModelPartClosure(IMyModel model, ref Matrix parentTransform)
            {
                Shape = new HkdBreakableShape(model.CollisionShape);
                ShapeToModelPart.Add(Shape, 0);
                MyModelPart modelPart = new MyModelPart(model, parentTransform);
                ModelParts.Add(0, modelPart);
                Connections.Clear();
            }

            /// <summary>
            /// Compound case: merges every child's parts, leaf-shape map and connections into this
            /// closure, then translates this level's Havok connections into part-index connections.
            /// </summary>
            public ModelPartClosure(HkdBreakableShape shape, Dictionary<HkdBreakableShape, ModelPartClosure> children, List<HkdConnection> hkdConnections)
            {
                Shape = shape;

                foreach (var child in children.Values)
                {
                    foreach (var mp in child.ModelParts)
                        ModelParts.Add(mp.Key, mp.Value);
                    foreach (var ms in child.ShapeToModelPart)
                        ShapeToModelPart.Add(ms.Key, ms.Value);

                    Connections.AddRange(child.Connections);
                }

                foreach (var conn in hkdConnections)
                {
                    m_tmpLeft.Clear();
                    m_tmpRight.Clear();

                    int partA, partB;

                    // Resolve shape (can be direct connection or via children)
                    if (ShapeToModelPart.TryGetValue(conn.ShapeA, out partA))
                    {
                        m_tmpLeft.Add(partA);
                    }
                    else
                    {
                        ModelPartClosure closureA;
                        if (!children.TryGetValue(conn.ShapeA, out closureA))
                            continue;

                        m_tmpLeft.AddRange(closureA.ModelParts.Keys);
                    }
                    if (ShapeToModelPart.TryGetValue(conn.ShapeB, out partB))
                    {
                        m_tmpRight.Add(partB);
                    }
                    else
                    {
                        ModelPartClosure closureB;
                        if (!children.TryGetValue(conn.ShapeB, out closureB))
                            continue;

                        m_tmpRight.AddRange(closureB.ModelParts.Keys);
                    }

                    // Every left-right pair gets the connection's full contact area. For example,
                    // leaf part 2 connected to a child compound holding parts 3 and 4 yields (2,3)
                    // and (2,4).
                    foreach (int partAIndex in m_tmpLeft)
                        foreach (int partBIndex in m_tmpRight)
                        {
                            MyFracturedCompoundModel.Connection fc = new MyFracturedCompoundModel.Connection(partAIndex, partBIndex, conn.ContactArea);
                            Connections.Add(fc);
                        }
                }

                m_tmpLeft.Clear();
                m_tmpRight.Clear();
            }
        }

        /// <summary>
        /// Assigned in OnLoad and reset to null in OnUnload.
        /// </summary>
        public static MyFracturedModelFactory Static;

        /// <summary>
        /// Template compounds keyed by source model. They are created with the factory as owner and
        /// disposed on unload.
        /// </summary>
        private readonly Dictionary<IMyModel, MyFracturedCompoundModel> m_cache = new Dictionary<IMyModel, MyFracturedCompoundModel>();

        protected override void OnLoad()
        {
            base.OnLoad();
            Static = this;
        }

        protected override void OnUnload()
        {
            // Disposal and clearing run under the same lock as Create, so no lookup sees a
            // half-disposed cache.
            lock (m_cache)
            {
                foreach (var pair in m_cache.Values)
                    pair.Dispose(this);

                m_cache.Clear();
            }

            Static = null;
            base.OnUnload();
        }

        public IMyModel Create(object owner, IMyModel originalModel, bool generateShape = true)
        {
            // Fractured inputs are neither cached nor wrapped again.
            if (originalModel is MyFracturedCompoundModel || originalModel is MyFracturedPieceModel)
                return originalModel;

            lock (m_cache)
            {
                MyFracturedCompoundModel model;
                // Both return paths build a new compound from the template for the given owner, so
                // callers never receive the cached instance itself.
                if (m_cache.TryGetValue(originalModel, out model))
                    return new MyFracturedCompoundModel(owner, model, generateShape);

                // Destruction data must be loaded before parts are collected, because collection
                // reads the breakable shapes it produces.
                MyModelDestructionData.Static.LoadDestruction(originalModel);
                ModelPartClosure closure;
                CollectModelParts(originalModel, Matrix.Identity, out closure);

                // GenerateConnections identifies parts by their position in this list.
                List<MyModelPart> modelParts = closure.ModelParts.Values.ToList();
                var connections = closure.Connections;
                // Havok supplies no connections for the single-part fallback, so they are derived
                // from bounding-box overlap instead.
                if (connections.Count == 0)
                    GenerateConnections(modelParts, connections);

                model = new MyFracturedCompoundModel(this, originalModel, modelParts, connections, generateShape);
                m_cache.Add(originalModel, model);
                return new MyFracturedCompoundModel(owner, model, generateShape);
            }
        }

        /// <summary>
        /// Resolves the model to a MyModel, either directly or by asset name through MyModels. It
        /// builds the breakable shapes if destruction data exists but has not been loaded yet. It
        /// then collects from the first breakable shape, with part numbering starting at 0.
        /// </summary>
        private static void CollectModelParts(IMyModel model, Matrix parentTransform, out ModelPartClosure modelPartClosure)
        {
            modelPartClosure = null;

            var gameModel = model as MyModel;
            bool succeeded = false;
            if (gameModel == null && model.AssetName != null)
                gameModel = MyModels.GetModel(model.AssetName);

            if (gameModel != null && gameModel.HavokDestructionData != null && gameModel.HavokBreakableShapes == null)
                MyModelDestructionData.Static.LoadDestruction(gameModel);

            int index = 0;
            if (gameModel != null && gameModel.HavokBreakableShapes != null && gameModel.HavokBreakableShapes.Length > 0)
            {
                // For Y-connected meshes, use breakable childs
                CollectModelParts(gameModel.HavokBreakableShapes[0], parentTransform, ref index, out modelPartClosure);
                succeeded |= modelPartClosure.ModelParts.Count > 0;
            }

            // Used when no MyModel was found, it has no breakable shapes, or collection produced
            // no parts.
            if (!succeeded)
            {
                // For flat, single-shape meshes, use parts/breakable
                modelPartClosure = new ModelPartClosure(model, ref parentTransform);
            }
        }

        /// <summary>
        /// Depth-first walk of the breakable shape. A compound builds closures for its children
        /// first, then a closure that merges them. A shape with no children becomes a leaf part.
        /// </summary>
        private static void CollectModelParts(HkdBreakableShape hkBreakableShape, Matrix parentTransform, ref int modelPartIndex, out ModelPartClosure modelPartClosure)
        {
            if (hkBreakableShape.GetChildrenCount() > 0)
            {
                var childrenList = PoolManager.Get<List<HkdShapeInstanceInfo>>();
                Dictionary<HkdBreakableShape, ModelPartClosure> children = PoolManager.Get<Dictionary<HkdBreakableShape, ModelPartClosure>>();
                List<HkdConnection> hkdConnections = PoolManager.Get<List<HkdConnection>>();

                hkBreakableShape.GetConnectionList(hkdConnections);
                hkBreakableShape.GetChildren(childrenList);

                // We can only have 255 fractured pieces (HKC cell limit 255
                for (int i = 0; i < childrenList.Count && i < 255; ++i)
                {
                    HkdShapeInstanceInfo child = childrenList[i];
                    // The child's local transform is composed with the accumulated parent
                    // transform, so each leaf part ends up positioned relative to the root.
                    var tr = child.GetTransform() * parentTransform;
                    CollectModelParts(child.Shape, tr, ref modelPartIndex, out modelPartClosure);
                    // Keyed by the child's shape so that the compound constructor can expand
                    // connections that name a child compound.
                    children.Add(modelPartClosure.Shape, modelPartClosure);
                }

                modelPartClosure = new ModelPartClosure(hkBreakableShape, children, hkdConnections);

                // The closure copies everything it needs during construction, so the pooled
                // collections can be returned straight away.
                PoolManager.Return(ref hkdConnections);
                PoolManager.Return(ref children);
                PoolManager.Return(ref childrenList);
            }
            else
            {
                // Leaf mesh
                modelPartClosure = new ModelPartClosure(hkBreakableShape, ref parentTransform, ref modelPartIndex);
            }
        }

        /// <summary>
        /// Compares every unordered pair of parts once. Each pair whose boxes, transformed by the
        /// part matrices, overlap gets two directed connections weighted by the surface area of the
        /// overlap box. For example, boxes [0,2]^3 and [1,3]^3 overlap in a unit cube, giving
        /// (i,j,6) and (j,i,6).
        /// </summary>
        private static void GenerateConnections(List<MyModelPart> modelParts, List<MyFracturedCompoundModel.Connection> connections)
        {
            for (int i = 0; i < modelParts.Count; i++)
            {
                var modelPart = modelParts[i];

                var firstBB = modelPart.Model.BoundingBox.Transform(ref modelPart.Matrix);
                for (int j = i + 1; j < modelParts.Count; j++)
                {
                    var other = modelParts[j];

                    var otherBB = other.Model.BoundingBox.Transform(ref other.Matrix);
                    var intersect = firstBB.Intersect(otherBB);
                    if (intersect.IsValid())
                    {
                        float area = intersect.SurfaceArea();
                        var conn = new MyFracturedCompoundModel.Connection(i, j, area);
                        var connInverted = new MyFracturedCompoundModel.Connection(j, i, area);
                        connections.Add(conn);
                        connections.Add(connInverted);
                    }
                }
            }
        }

        /// <summary>
        /// Calls are removed entirely unless DEBUG is defined. The method logs a compound's name,
        /// child count and connections, or a leaf's name and shape type, prefixed by indent tabs.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugPrintBreakableShape(HkdBreakableShape shape, int indent = 0)
        {
            char[] indentChars = new char[indent];
            for (int i = 0; i < indentChars.Length; ++i)
                indentChars[i] = '\t';
            string ind = new string(indentChars);

            var logger = MyLog.Default;

            if (shape.GetChildrenCount() > 0)
            {
                logger.Info("{0}MyFracturedModelFactory Compound {1}", ind, shape.Name);
                var children = PoolManager.Get<List<HkdShapeInstanceInfo>>();
                shape.GetChildren(children);
                logger.Info("{0}Children ({1}):", ind, children.Count);
                foreach (var child in children)
                {
                }
                PoolManager.Return(ref children);

                var connections = PoolManager.Get<List<HkdConnection>>();
                shape.GetConnectionList(connections);
                logger.Info("{0}Connections ({1}):", ind, connections.Count);
                foreach (var connection in connections)
                {
                    logger.Info("{0}\t{1} - {2}  area({3}) normal({4})", ind, connection.ShapeAName, connection.ShapeBName, connection.ContactArea, connection.SeparatingNormal);
                }
                PoolManager.Return(ref connections);
            }
            else
            {
                logger.Info("{0}{1}: {2}", ind, shape.Name, shape.GetShape().ShapeType);
            }
        }
    }

}
