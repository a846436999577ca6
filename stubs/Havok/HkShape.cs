// Stand-in for the physics engine's shapes (Havok), written from this project's callers (the model viewer's
// debug draw). Only the shape types and the members the debug draw reads are here; the loader reads no collision
// geometry, so no shape is ever made and the geometry these shapes hand out is empty.
using System;
using System.Collections.Generic;
using VRageMath;

namespace Havok
{
    public static class HkBaseSystem
    {
        [ThreadStatic]
        private static bool m_threadInitialized;

        public static bool IsThreadInitialized { get { return m_threadInitialized; } }

        /// <summary>
        /// Ignores all three arguments and only sets a flag for the calling thread, whereas the
        /// engine's own Init sets up its memory system and error reporting.
        /// </summary>
        public static void Init(int solverBufferSize, Action<string> errorReport, bool isServer)
        {
            m_threadInitialized = true;
        }
    }

    public static class HkShapeLoader
    {
        /// <summary>
        /// Always false with an empty list: the stand-in cannot read collision geometry.
        /// </summary>
        public static bool LoadShapesListFromBuffer(byte[] buffer, List<HkShape> shapes, out bool containsScene, out bool containsDestruction)
        {
            containsScene = containsDestruction = false;
            return false;
        }
    }

    public enum HkShapeType
    {
        Sphere, Capsule, Cylinder, Box, ConvexVertices, ConvexTranslate, ConvexTransform, MoppBvTree, List,
        StaticCompound, Triangle, Bv, BvTree, BvCompressedMesh, Phantom
    }

    public abstract class HkShape
    {
        public abstract HkShapeType ShapeType { get; }

        /// <summary>
        /// True for the null shape of a body without one.
        /// </summary>
        public bool IsZero { get; protected set; }

        /// <summary>
        /// The local box of a shape without own geometry: the margin around its origin.
        /// </summary>
        public void GetLocalAABB(float margin, out Vector4 min, out Vector4 max)
        {
            min = new Vector4(-margin, -margin, -margin, 0);
            max = new Vector4(margin, margin, margin, 0);
        }
    }

    public class HkSphereShape : HkShape { public override HkShapeType ShapeType { get { return HkShapeType.Sphere; } } public float Radius { get; protected set; } }

    public class HkCapsuleShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.Capsule; } }
        public Vector3 VertexA { get; protected set; }
        public Vector3 VertexB { get; protected set; }
        public float Radius { get; protected set; }
    }

    public class HkCylinderShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.Cylinder; } }
        public Vector3 VertexA { get; protected set; }
        public Vector3 VertexB { get; protected set; }
        public float Radius { get; protected set; }
    }

    public class HkBoxShape : HkShape { public override HkShapeType ShapeType { get { return HkShapeType.Box; } } public Vector3 HalfExtents { get; protected set; } }

    public class HkTriangleShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.Triangle; } }
        public Vector3 Pt0 { get; protected set; }
        public Vector3 Pt1 { get; protected set; }
        public Vector3 Pt2 { get; protected set; }
    }

    public class HkConvexVerticesShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.ConvexVertices; } }
        public void GetGeometry(HkGeometry geometry, out Vector3 centroid) { centroid = Vector3.Zero; }
    }

    public class HkConvexTranslateShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.ConvexTranslate; } }
        public HkShape ChildShape { get; protected set; }
        public Vector3 Translation { get; protected set; }
    }

    public class HkConvexTransformShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.ConvexTransform; } }
        public HkShape ChildShape { get; protected set; }
        public Matrix Transform { get; protected set; }
    }

    public class HkBvShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.Bv; } }
        public HkShape BoundingVolumeShape { get; protected set; }
        public HkShape ChildShape { get; protected set; }
    }

    public class HkMoppBvTreeShape : HkShape { public override HkShapeType ShapeType { get { return HkShapeType.MoppBvTree; } } public HkShape ShapeCollection { get; protected set; } }

    /// <summary>
    /// A shape made of child shapes, each under a key.
    /// </summary>
    public abstract class HkShapeContainer : HkShape
    {
        protected readonly List<KeyValuePair<uint, HkShape>> m_children = new List<KeyValuePair<uint, HkShape>>();

        public HkShapeContainerIterator GetIterator() { return new HkShapeContainerIterator(m_children); }
    }

    public class HkListShape : HkShapeContainer { public override HkShapeType ShapeType { get { return HkShapeType.List; } } }

    public class HkStaticCompoundShape : HkShapeContainer
    {
        protected readonly HashSet<uint> m_disabledKeys = new HashSet<uint>();
        public override HkShapeType ShapeType { get { return HkShapeType.StaticCompound; } }
        public bool IsShapeKeyEnabled(uint shapeKey) { return !m_disabledKeys.Contains(shapeKey); }
    }

    public class HkBvTreeShape : HkShapeContainer
    {
        public override HkShapeType ShapeType { get { return HkShapeType.BvTree; } }
        /// <summary>
        /// The buffer is ignored, and this returns the same iterator over the stored children as
        /// the overload without one. In the engine, the iterator decodes compressed children into
        /// that buffer.
        /// </summary>
        public HkShapeContainerIterator GetIterator(HkShapeBuffer buffer) { return GetIterator(); }
    }

    public class HkBvCompressedMeshShape : HkShape
    {
        public override HkShapeType ShapeType { get { return HkShapeType.BvCompressedMesh; } }
        public void GetGeometry(HkGeometry geometry) { }
    }

    public class HkShapeContainerIterator
    {
        private readonly List<KeyValuePair<uint, HkShape>> m_children;
        private int m_index;

        public HkShapeContainerIterator(List<KeyValuePair<uint, HkShape>> children) { m_children = children; }

        public bool IsValid { get { return m_index < m_children.Count; } }
        public uint CurrentShapeKey { get { return m_children[m_index].Key; } }
        public HkShape CurrentValue { get { return m_children[m_index].Value; } }
        public void Next() { m_index++; }
    }

    /// <summary>
    /// Scratch memory for iterating decompressed children.
    /// </summary>
    public class HkShapeBuffer : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// Triangles (three vertex indices and a material each) over a vertex list.
    /// </summary>
    public class HkGeometry : IDisposable
    {
        private readonly List<Vector3> m_vertices = new List<Vector3>();
        private readonly List<int[]> m_triangles = new List<int[]>();

        public int TriangleCount { get { return m_triangles.Count; } }
        public int VertexCount { get { return m_vertices.Count; } }

        public void GetTriangle(int index, out int i0, out int i1, out int i2, out int material)
        {
            var triangle = m_triangles[index];
            i0 = triangle[0]; i1 = triangle[1]; i2 = triangle[2]; material = triangle[3];
        }

        public Vector3 GetVertex(int index) { return m_vertices[index]; }
        public void Dispose() { }
    }

    public class HkRigidBody
    {
        protected HkShape m_shape;
        protected Matrix m_matrix;
        protected string m_name;

        public HkShape GetShape() { return m_shape; }
        public Matrix GetRigidBodyMatrix() { return m_matrix; }
        public string GetNativeObjectName() { return m_name; }
    }

    public class HkRagdoll : IDisposable
    {
        public List<HkRigidBody> RigidBodies = new List<HkRigidBody>();
        public void Dispose() { RigidBodies.Clear(); }
    }
}
