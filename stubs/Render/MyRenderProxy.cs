// Stand-in for the engine's renderer front end (VRageRender.MyRenderProxy), written from this project's callers
// (the model viewer). It draws nothing: every call returns without throwing. It keeps the render settings, the
// render objects it created (id -> model) and the debug-draw calls of the current frame (BeforeUpdate starts a
// frame), for a caller to read.
using System.Collections.Generic;
using System.Linq;
using VRage.Library.Utils;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;
using VRageRender.Messages;

namespace VRageRender
{
    /// <summary>
    /// One debug-draw call. Points are in world space: a line's two ends, a box's min and max, a sphere's or
    /// text's position, a capsule's or cylinder's two ends, the triangles' corners. Matrix is the axis, box or
    /// cylinder matrix; Size the radius, axis length or text scale.
    /// </summary>
    public class MyDebugDrawCall
    {
        public string Kind;
        public Vector3D[] Points;
        public MatrixD Matrix;
        public Color Color;
        public float Size;
        public string Text;
    }

    public static class MyRenderProxy
    {
        private static MyRenderSettings m_settings = new MyRenderSettings();
        private static uint m_lastRenderObjectId;

        public static readonly List<MyDebugDrawCall> DebugDrawCalls = new List<MyDebugDrawCall>();
        public static readonly Dictionary<uint, string> RenderObjects = new Dictionary<uint, string>();

        /// <summary>
        /// Assigning other settings marks them dirty until they are switched to.
        /// </summary>
        public static MyRenderSettings Settings
        {
            get { return m_settings; }
            set { m_settings = value; SettingsDirty = true; }
        }

        public static bool SettingsDirty { get; private set; }

        public static void Initialize(MyDX11Render render) { }
        public static void DisposeDevice() { RenderObjects.Clear(); }
        /// <summary>
        /// All recorded calls are dropped at each frame start, even those made with persistent set,
        /// which the engine keeps drawing across frames until they are cleared.
        /// </summary>
        public static void BeforeUpdate() { DebugDrawCalls.Clear(); }
        public static void AfterUpdate(MyTimeSpan updateTimestamp) { }
        public static void Draw3DScene() { }
        public static void ReloadEffects() { }
        public static void UnloadContent() { }
        public static void UnloadData() { }

        public static void SwitchRenderSettings(MyRenderSettings settings)
        {
            m_settings = settings;
            SettingsDirty = false;
        }

        public static void SwitchRenderSettings(MyRenderSettings1 settings) { }
        public static void SwitchPostprocessSettings(ref MyPostprocessSettings settings) { }
        public static void UpdateShadowsSettings(MyShadowsSettings settings) { }
        public static void UpdateRenderEnvironment(ref MyEnvironmentData data, bool resetEyeAdaptation) { }
        public static void CreateFont(int fontId, string fontDataPath, bool isDebugFont = false, string targetTexture = null, Color? colorMask = null) { }
        public static void CreateFont(MyStringHash fontId, string fontDataPath, bool isDebugFont, bool isDefault) { }

        public static void SetCameraViewMatrix(MatrixD viewMatrix, Matrix projectionMatrix, Matrix projectionFarMatrix, float fov, float fovSkybox, float nearPlane, float farPlane, float farFarPlane, Vector3D cameraPosition, float lodTransition = 0, float lodMultiplier = 1, int lastMomentUpdateIndex = 0) { }
        public static void SetCameraViewMatrix(MatrixD viewMatrix, Matrix projectionMatrix, float fov, float nearPlane, float farPlane, Vector3D cameraPosition, int lastMomentUpdateIndex, MatrixD worldMatrix) { }

        /// <summary>
        /// The older form: diffuse colour, HSV colour mask, dithering, view distance, depth bias, rescale, fade in.
        /// </summary>
        public static uint CreateRenderEntity(string debugName, string model, MatrixD worldMatrix, MyMeshDrawTechnique technique, RenderFlags flags, CullingOptions cullingOptions,
            Color diffuseColor, Vector3 colorMaskHsv, float dithering, float maxViewDistance, byte depthBias, float rescale, bool fadeIn)
        {
            return CreateRenderEntity(debugName, model, worldMatrix, technique, flags, cullingOptions, colorMaskHsv, Vector3.One, dithering, maxViewDistance, depthBias);
        }

        public static uint CreateRenderEntity(string debugName, string model, MatrixD worldMatrix, MyMeshDrawTechnique technique, RenderFlags flags, CullingOptions cullingOptions,
            Vector3 colorMaskHsv, Vector3 scaling, float dithering = 0, float maxViewDistance = float.MaxValue, byte depthBias = 0)
        {
            RenderObjects[++m_lastRenderObjectId] = model;
            return m_lastRenderObjectId;
        }

        public static void RemoveRenderObject(uint id) { RenderObjects.Remove(id); }
        public static void UpdateRenderObjectVisibility(uint id, bool visible, bool near) { }

        private static void Record(string kind, Color color, Vector3D[] points, MatrixD matrix = default(MatrixD), float size = 0, string text = null)
        {
            DebugDrawCalls.Add(new MyDebugDrawCall { Kind = kind, Color = color, Points = points, Matrix = matrix, Size = size, Text = text });
        }

        public static void DebugDrawLine3D(Vector3D pointFrom, Vector3D pointTo, Color colorFrom, Color colorTo, bool depthRead, bool persistent = false)
        {
            // Only colorFrom is recorded, so colorTo is lost, whereas the engine shades the line
            // from colorFrom to colorTo.
            Record("Line3D", colorFrom, new[] { pointFrom, pointTo });
        }

        public static void DebugDrawAABB(BoundingBoxD aabb, Color color, float alpha = 1, float scale = 1, bool depthRead = true, bool shaded = false, bool persistent = false)
        {
            Record("AABB", color, new[] { aabb.Min, aabb.Max });
        }

        public static void DebugDrawOBB(MatrixD matrix, Color color, float alpha, bool depthRead, bool smooth, bool cull = true, bool persistent = false)
        {
            Record("OBB", color, new[] { matrix.Translation }, matrix);
        }

        public static void DebugDrawAxis(MatrixD matrix, float axisLength, bool depthRead, bool skipScale = false, bool persistent = false)
        {
            Record("Axis", Color.White, new[] { matrix.Translation }, matrix, axisLength);
        }

        public static void DebugDrawSphere(Vector3D position, float radius, Color color, float alpha = 1, bool depthRead = true, bool smooth = false, bool cull = true, bool persistent = false)
        {
            Record("Sphere", color, new[] { position }, size: radius);
        }

        public static void DebugDrawCapsule(Vector3D p0, Vector3D p1, float radius, Color color, bool depthRead, bool shaded = false, bool persistent = false)
        {
            Record("Capsule", color, new[] { p0, p1 }, size: radius);
        }

        public static void DebugDrawCylinder(MatrixD worldMatrix, Vector3D vertexA, Vector3D vertexB, float radius, Color color, float alpha, bool depthRead, bool smooth, bool persistent = false)
        {
            Record("Cylinder", color, new[] { Vector3D.Transform(vertexA, worldMatrix), Vector3D.Transform(vertexB, worldMatrix) }, worldMatrix, radius);
        }

        public static void DebugDrawTriangle(Vector3D vertex0, Vector3D vertex1, Vector3D vertex2, Color color, bool smooth, bool depthRead, bool persistent = false)
        {
            Record("Triangle", color, new[] { vertex0, vertex1, vertex2 });
        }

        public static MyRenderMessageDebugDrawTriangles PrepareDebugDrawTriangles()
        {
            return new MyRenderMessageDebugDrawTriangles();
        }

        public static void DebugDrawTriangles(MyRenderMessageDebugDrawTriangles message, MatrixD worldMatrix, bool depthRead, bool shaded, bool overlayOnly = false, bool persistent = false)
        {
            Record("Triangles", message.Color, message.Indices.Select(i => Vector3D.Transform(message.Vertices[i], worldMatrix)).ToArray(), worldMatrix);
        }

        public static void DebugDrawText2D(Vector2 screenCoord, string text, Color color, float scale)
        {
            Record("Text2D", color, new[] { new Vector3D(screenCoord.X, screenCoord.Y, 0) }, size: scale, text: text);
        }

        public static void DebugDrawText3D(Vector3D worldCoord, string text, Color color, float scale, bool depthRead)
        {
            Record("Text3D", color, new[] { worldCoord }, size: scale, text: text);
        }
    }
}

namespace VRageRender.Messages
{
    /// <summary>
    /// A batch of debug triangles: indices into its vertex list, three per triangle.
    /// </summary>
    public class MyRenderMessageDebugDrawTriangles
    {
        public readonly List<int> Indices = new List<int>();
        public readonly List<Vector3D> Vertices = new List<Vector3D>();
        public Color Color;

        public void AddIndex(int index)
        {
            Indices.Add(index);
        }

        public void AddVertex(Vector3D position)
        {
            Vertices.Add(position);
        }

        public void AddTriangle(Vector3D v0, Vector3D v1, Vector3D v2)
        {
            foreach (var vertex in new[] { v0, v1, v2 })
            {
                AddIndex(Vertices.Count);
                AddVertex(vertex);
            }
        }
    }
}
