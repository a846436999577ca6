/*
 * Holds a fractured model as a list of parts, each with its own model and matrix, built from an
 * original model plus part and connection lists or copied from another compound. Removing parts
 * keeps each slot but replaces its part with a model-less one, so part indices stay fixed. A
 * removal then updates the connection edges, syncs the Havok list shape's child flags and
 * recomputes the bounding box. The symmetric connection matrix, indexed by part, feeds a
 * depth-first connectivity check that splits the enabled parts into separate connected groups. The
 * owner object is required at construction and is cleared on disposal.
 */
using VRageRender.Import;

namespace VRage.Models {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Havok;
    using VRage.Components.Physics;
    using VRage.Game.Models;
    using VRage.Library.Collections;
    using VRage.Library.Utils;
    using VRage.Profiler;
    using VRageMath;

    public partial class MyFracturedCompoundModel : IMyModel, IDisposable {

        /// <summary>
        /// One slot per part. A removed part stays as a part with a null model, so a slot index
        /// always matches its child index in m_shape and its row and column in m_connectionEdges.
        /// </summary>
        private readonly List<MyModelPart> m_modelParts = new List<MyModelPart>();
        private readonly List<MyModelDummy> m_modelDummies = new List<MyModelDummy>();

        private readonly IMyModel m_originalModel;
        /// <summary>
        /// One child per part slot, in slot order. It is built only when m_generateShape is set,
        /// and only released by Dispose in that case.
        /// </summary>
        private HkListShape m_shape;

        private BoundingBox m_boundingBox = BoundingBox.CreateInvalid();

        private readonly bool m_generateShape;
        /// <summary>
        /// A square matrix with one row and one column per part. The value at [a, b] equals the
        /// value at [b, a], and a Strength of zero means the two parts are not connected. It stays
        /// null when no connections were given.
        /// </summary>
        private ConnectionData[,] m_connectionEdges;

        private object m_owner;
        /// <summary>
        /// Set only by the constructor that takes an original model. Those instances reject part
        /// removal, while copies made with the other constructor allow it.
        /// </summary>
        private readonly bool m_readonly;

        public object Owner { get { return m_owner; } }

        /// <summary>
        /// The part list is copied, so later changes to the caller's list do not affect this
        /// compound. The shape must be built before the connection edges, which check indices
        /// against the part count.
        /// </summary>
        internal MyFracturedCompoundModel(object owner, IMyModel originalModel, List<MyModelPart> modelParts, List<Connection> connections, bool generateShape = true) {
            if (owner == null) {
                throw new ArgumentNullException("owner");
            }

            if (originalModel == null) {
                throw new ArgumentNullException("originalModel");
            }

            m_owner = owner;
            m_originalModel = originalModel;
            m_modelDummies.AddRange(originalModel.Dummies);
            m_modelParts.AddRange(modelParts);
            m_generateShape = generateShape;
            m_readonly = true;

            RecreateShape();
            RecomputeBoundingBox();
            CreateConnectionEdges(connections);
        }

        /// <summary>
        /// The part and dummy lists are copied from the source, but the shape is rebuilt for this
        /// instance rather than shared. The result is not read-only.
        /// </summary>
        internal MyFracturedCompoundModel(object owner, MyFracturedCompoundModel originalCompound, bool generateShape = true) {
            if (owner == null) {
                throw new ArgumentNullException("owner");
            }

            if (originalCompound == null) {
                throw new ArgumentNullException("originalCompound");
            }

            m_owner = owner;
            m_originalModel = originalCompound.OriginalModel;
            m_modelDummies.AddRange(originalCompound.m_modelDummies);
            m_modelParts.AddRange(originalCompound.m_modelParts);

            m_generateShape = generateShape;

            RecreateShape();
            RecomputeBoundingBox();

            // Cloning a struct array copies the strengths, so edge changes on the copy do not
            // reach the source compound.
            m_connectionEdges = originalCompound.m_connectionEdges != null ? ((ConnectionData[,])originalCompound.m_connectionEdges.Clone()) : null;
        }

        ~MyFracturedCompoundModel() {
        }

        void IDisposable.Dispose() {
            object oldOwner = m_owner;

            HkShape baseShape = m_shape.Base;
            // The reference is released only if this instance generated the shape. It is then
            // replaced with an empty shape, so a second call does not release it again.
            if (baseShape.IsValid && m_generateShape) {
                baseShape = m_shape.Base;
                baseShape.RemoveReference();
                m_shape = (HkListShape)HkShape.Empty;
            }

            m_modelParts.Clear();
            m_modelDummies.Clear();
        }

        /// <summary>
        /// Clears the owner before releasing the shape and parts.
        /// </summary>
        public void Dispose(object owner) {
            object oldOwner = owner;
            object currentOwner = m_owner;
            m_owner = null;

            (this as IDisposable).Dispose();
        }

        /// <summary>
        /// Replaces the owner with newOwner. Both arguments must be non-null.
        /// </summary>
        public void SetOwnership(object oldOwner, object newOwner) {
            if (oldOwner == null) {
                throw new ArgumentNullException("oldOwner");
            }

            if (newOwner == null) {
                throw new ArgumentNullException("newOwner");
            }

            object currentOwner = m_owner;
            m_owner = newOwner;
        }

        public void RemoveModelPart(uint index) {
            if (m_readonly) {
                throw new InvalidOperationException("This instance is read-only.");
            }

            if (index >= m_modelParts.Count) {
                throw new ArgumentOutOfRangeException("index");
            }

            // Replacing the part instead of removing it keeps every later index stable for the
            // shape and the connection matrix.
            m_modelParts[(int)index] = new MyModelPart(null);

            //Note #EdgeSettingsClearing
            // It might not be a necessary thing to do this, but for safety reasons we can do that since it is not too expensive, it makes a double loop traversal in a
            // certain cases. Other options would be to add an extra case for trunk breaking so it does not do it in that circunstance, it will be needed to test for performance drop.
            UpdateConnectionEdges();

            // The list shape already exists at this point, so the call only disables the child of
            // the emptied slot.
            RecreateShape();
            RecomputeBoundingBox();
        }

        public void RemoveModelParts(List<uint> indices) {
            if (m_readonly) {
                throw new InvalidOperationException("This instance is read-only.");
            }

            if (indices != null) {
                // Sorts the caller's list in place. Walking it from the end checks the largest
                // index first, so an out-of-range index throws before any part is cleared.
                indices.Sort();

                for (var i = indices.Count - 1; i >= 0; i--) {
                    var id = (int)indices[i];
                    if (id >= m_modelParts.Count) {
                        throw new ArgumentOutOfRangeException("indices");
                    }

                    m_modelParts[id] = new MyModelPart(null);
                }
            }
            else {
                // A null list clears every part.
                for (var i = 0; i < m_modelParts.Count; i++) {
                    m_modelParts[i] = new MyModelPart(null);
                }
            }

            //Note #EdgeSettingsClearing
            UpdateConnectionEdges();

            RecreateShape();
            RecomputeBoundingBox();
        }

        /// <summary>
        /// Removes from the index buffer indices that are equal to or above the amount of model parts that exist in this object.
        /// </summary>
        /// <param name="indices"></param>
        public void PruneInvalidIndices(List<uint> indices) {
            // With 5 parts, the list [1, 5, 7] becomes [1].
            indices?.RemoveAll(x => x >= ModelPartCount);
        }

        public int ModelPartCount { get { return m_modelParts.Count; } }

        /// <summary>
        /// Each part's local box is transformed by its matrix and merged into the result. If no
        /// part has a model, the box stays invalid.
        /// </summary>
        private void RecomputeBoundingBox() {
            m_boundingBox = VRageMath.BoundingBox.CreateInvalid();

            foreach (var item in m_modelParts) {
                var part = item;
                if (part.Model != null) {
                    var partBox = part.Model.BoundingBox;
                    partBox = partBox.Transform(ref part.Matrix);
                    m_boundingBox.Include(partBox);
                }
            }
        }

        private void RecreateShape() {
            if (!m_generateShape) {
                return;
            }

            ProfilerShort.Begin("FracturedCompoundModel.RecreateShape");

            HkShape shape = m_shape.Base;
            // A new list shape is built only when there is none yet. Later calls only toggle child
            // flags, so the child count stays equal to the part count set at first build.
            if (!shape.IsValid && m_modelParts.Count > 0) {
                HkShape[] shapes = new HkShape[m_modelParts.Count];
                for (int i = 0; i < m_modelParts.Count; ++i) {
                    MyModelPart part = m_modelParts[i];
                    if (part.Model == null || part.Model.CollisionShapes == null) {
                        shapes[i] = HkShape.Empty;
                        continue;
                    }
                    // A part with several collision shapes gets them wrapped in its own nested
                    // list shape, so it still fills a single child slot.
                    if (part.Model.CollisionShapes.Count() > 1) {
                        HkShape[] subShapes = part.Model.CollisionShapes.ToArray();
                        shapes[i] = new HkListShape(subShapes, HkReferencePolicy.TakeOwnership);
                    }
                    else {
                        shapes[i] = part.Model.CollisionShapes.First();
                    }
                }
                bool anyValidShape = false;
                for (int i = 0; i < m_modelParts.Count; ++i) {
                    if (shapes[i].IsValid) {
                        anyValidShape = true;
                        break;
                    }
                }
                // Children without a valid shape are disabled, so queries skip them.
                if (anyValidShape) {
                    m_shape = new HkListShape(shapes, HkReferencePolicy.TakeOwnership);
                    for (int i = 0; i < m_modelParts.Count; ++i) {
                        if (!shapes[i].IsValid)
                            m_shape.DisableShape((uint)i);
                    }
                }
                else {
                    // All child shapes are invalid! Create a shape anyway as Havok expects a HkContainerShape
                    shapes = new HkShape[m_modelParts.Count];
                    // The part count is at least one here, because the outer check requires parts,
                    // so slot 0 always exists for the placeholder box.
                    shapes[0] = new HkBoxShape(0.1f * Vector3.One, 0.05f); // <-- dummy that hopefully will never be queried
                    for (int i = 1; i < m_modelParts.Count; ++i)
                        shapes[i] = HkShape.Empty;
                    m_shape = new HkListShape(shapes, HkReferencePolicy.None);
                    for (int i = 1; i < m_modelParts.Count; ++i) {
                        m_shape.DisableShape((uint)i);
                    }
                }
            }

            // Syncs the child flags with the parts: slots with a model are enabled and emptied
            // slots are disabled.
            shape = m_shape.Base;
            if (shape.IsValid) {
                for (int i = 0; i < m_modelParts.Count; ++i) {
                    if (m_modelParts[i].Model != null) {
                        if (!m_shape.IsChildEnabled((uint)i)) {
                            m_shape.EnableShape((uint)i);
                        }
                    }
                    else {
                        if (m_shape.IsChildEnabled((uint)i)) {
                            m_shape.DisableShape((uint)i);
                        }
                    }
                }
            }

            ProfilerShort.End();
        }

        /// <summary>
        /// Leaves m_connectionEdges null when there are no connections. Each connection is written
        /// in both directions, and an index outside the part range throws.
        /// </summary>
        private void CreateConnectionEdges(List<Connection> connections) {
            if (connections == null || connections.Count == 0) {
                return;
            }

            m_connectionEdges = new ConnectionData[ModelPartsList.Count, ModelPartsList.Count];

            foreach (var connection in connections) {
                if (connection.IndexFrom < 0 || connection.IndexTo < 0 || connection.IndexFrom >= ModelPartsList.Count || connection.IndexTo >= ModelPartsList.Count) {
                    throw new ArgumentException("Fractured compound " + OriginalModel.AssetName + " connection map contains invalid indices!");
                }
                m_connectionEdges[connection.IndexFrom, connection.IndexTo] = connection.Data;
                m_connectionEdges[connection.IndexTo, connection.IndexFrom] = connection.Data;
            }
        }

        /// <summary>
        /// graphComponents stays null when the enabled parts form one connected group, or when
        /// there are no enabled parts or no edges. For example, with parts 0 and 1 connected and
        /// part 2 alone, the first search empties one group while another part is still unvisited.
        /// That creates the list, and both groups are added to it.
        /// </summary>
        public void CheckConnectivity(out List<ConnectedGraphComponent> graphComponents) {
            graphComponents = null;
            if (EnabledModelPartsCount == 0) {
                return;
            }

            if (m_connectionEdges == null) {
                return;
            }

            var stack = PoolManager.Get<Stack<int>>();
            var indices = PoolManager.Get<List<uint>>();
            // Only parts with a model are unvisited. Edges leading to emptied slots are pushed but
            // then ignored, because those slots are never in this set.
            var unvisited = PoolManager.Get<HashSet<int>>();
            for (int i = 0; i < m_modelParts.Count; i++) {
                if (m_modelParts[i].Model != null) {
                    unvisited.Add(i);
                }
            }

            while (unvisited.Count > 0) {
                stack.Push(unvisited.First());
                indices.Clear();

                while (stack.Count > 0) {
                    var index = stack.Pop();
                    if (unvisited.Contains(index)) {
                        unvisited.Remove(index);
                        indices.Add((uint)index);

                        for (var i = 0; i < m_modelParts.Count; i++) {
                            var data = m_connectionEdges[index, i];
                            // Any strength above zero counts as an edge. A part may be pushed
                            // several times, but only its first pop is handled.
                            if (data.Strength > 0.0f) {
                                stack.Push(i);
                            }
                        }
                    }
                }

                if (graphComponents == null && unvisited.Count > 0) {
                    graphComponents = new List<ConnectedGraphComponent>(8);
                }

                if (graphComponents != null) {
                    // The component copies the indices because this pooled list is cleared for the
                    // next group and returned afterwards.
                    var graphComponent = new ConnectedGraphComponent(indices);
                    graphComponents.Add(graphComponent);
                }
            }

            PoolManager.Return(ref indices);
            PoolManager.Return(ref unvisited);
            PoolManager.Return(ref stack);
        }

        /// <summary>
        /// Reads the connection matrix directly, so it needs one to exist and both indices to be
        /// within the part count.
        /// </summary>
        public bool IsConnected(int modelPartIndex1, int modelPartIndex2) {
            return m_connectionEdges[modelPartIndex1, modelPartIndex2].Strength > 0.0f;
        }

        public string AssetName { get { return null; } }

        public HkShape CollisionShape { get { return m_shape; } }

        public BoundingBox BoundingBox {
            get { return m_boundingBox; }
        }

        IEnumerable<MyModelPart> IMyModel.ModelParts { get { return m_modelParts; } }

        public List<MyModelPart> ModelPartsList { get { return m_modelParts; } }

        public IEnumerable<MyModelDummy> Dummies { get { return m_modelDummies; } }

        public ICollection<MyModelBone> Bones { get { return OriginalModel.Bones; } }

        /// <summary>
        /// Flattens the collision shapes of all parts that still have a model, unlike
        /// CollisionShape, which is the single list shape with one child per slot.
        /// </summary>
        public IEnumerable<HkShape> CollisionShapes {
            get {
                foreach (var part in m_modelParts) {
                    if (part.Model != null && part.Model.CollisionShapes != null) {
                        foreach (var shape in part.Model.CollisionShapes) {
                            yield return shape;
                        }
                    }
                }
            }
        }

        public IEnumerable<string> AssetNames {
            get {
                foreach (var part in m_modelParts) {
                    if (part.Model == null)
                        continue;
                    foreach (var name in part.Model.AssetNames) {
                        yield return name;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the slots that still have a model by walking the whole list on each call.
        /// </summary>
        public int EnabledModelPartsCount
        {
            get
            {
                var result = 0;

                foreach (var mp in m_modelParts)
                {
                    if(mp.Model != null)
                        result++;
                }

                return result;
            }
        }

        /// <summary>
        /// Connection strength between two parts. A value of zero means no edge.
        /// </summary>
        public struct ConnectionData {

            public override string ToString() {
                return "Strength: " + Strength;
            }

            public float Strength;
        }

        /// <summary>
        /// An edge between two part indices, as passed to the constructor. It is stored in both
        /// directions.
        /// </summary>
        public struct Connection {
            public int IndexFrom;
            public int IndexTo;
            public ConnectionData Data;

            public Connection(int indexFrom, int indexTo, float strength) {
                IndexFrom = indexFrom;
                IndexTo = indexTo;
                Data = new ConnectionData() { Strength = strength };
            }

            public override string ToString() {
                return "i: " + IndexFrom + ", j: " + IndexTo + ", data: {" + Data + "}";
            }
        }

        public ConnectionData[,] ConnectionEdges {
            get { return m_connectionEdges; }
            set { m_connectionEdges = value; }
        }

        public IMyModel OriginalModel { get { return m_originalModel; } }

        public bool GetIntersectionWithLine(ref LineD line, ref MyIntersectionResultLineTriangle result, IntersectionFlags flags = IntersectionFlags.ALL_TRIANGLES) {
            var intersects = false;
            result.Distance = double.PositiveInfinity;
            foreach (var mp in ModelPartsList) {
                if (mp.Model != null) {
                    // Moves the line into the part's model space using the inverse of the part
                    // matrix, then tests it against that part's model.
                    var modelSpaceLine = line.Transform((MatrixD)Matrix.Invert(mp.Matrix));

                    var subResult = new MyIntersectionResultLineTriangle();
                    var hit = mp.Model.GetIntersectionWithLine(ref modelSpaceLine, ref subResult);

                    // Keeps the hit with the smallest reported distance, so the result comes from
                    // the nearest hit part.
                    if (hit && subResult.Distance < result.Distance) {
                        result = subResult;
                        intersects = true;
                    }
                }
            }

            return intersects;
        }

        public static void ApplyModelPartDebugRenderOffset(Vector3 modelPartCenter, ref Matrix modelPartMatrix) {
            // Pushes the part outward along its transformed center, scaled by 0.2. For a
            // transformed center of (0.5, 0, 0), the offset is (0.1, 0, 0), with length 0.1.
            var offset = Vector3.Transform(modelPartCenter, modelPartMatrix) * 0.2f;

            var offsetLength = offset.Length();

            const float minSeparation = 0.2f;
            // An offset of length 0.1 is scaled up to length 0.2, which gives (0.2, 0, 0).
            if (offsetLength > 0 && offsetLength < minSeparation)
                offset *= minSeparation / offsetLength;

            // Each axis below 0.2 is raised to 0.2 in its own sign. For example, (0.2, 0.06, 0)
            // becomes (0.2, 0.2, 0). A zero axis stays zero because its sign is zero.
            if (Math.Abs(offset.X) < minSeparation)
                offset.X = Math.Sign(offset.X) * minSeparation;
            if (Math.Abs(offset.Y) < minSeparation)
                offset.Y = Math.Sign(offset.Y) * minSeparation;
            if (Math.Abs(offset.Z) < minSeparation)
                offset.Z = Math.Sign(offset.Z) * minSeparation;

            modelPartMatrix.Translation += offset;
        }

        /// <summary>
        /// One connected group of parts, stored as part indices, which are also the child keys of
        /// the list shape.
        /// </summary>
        public struct ConnectedGraphComponent {
            public readonly List<uint> ShapeKeys;

            public ConnectedGraphComponent(List<uint> copyFrom) {
                ShapeKeys = new List<uint>(copyFrom);
            }
        }
    }
}
