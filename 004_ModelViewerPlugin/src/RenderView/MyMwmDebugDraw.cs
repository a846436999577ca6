/*
 * Draws per-frame debug overlays for a loaded model: dummies, bones, ragdoll bodies, mesh checks,
 * stats text, a ground grid, a sun marker, the bounding box and collision shapes, all through
 * MyRenderProxy debug calls. DebugDraw copies its arguments into fields, calls the private drawing
 * steps in a fixed order, then drops the references and keeps the frame time. The private steps
 * read only those fields, so they may run only inside DebugDraw. The collision-shape drawing is
 * static and recursive, and a shared index passed by ref picks colours across nested shapes.
 */
using System.Collections.Generic;
using System.Linq;
using Havok;
using VRage;
using VRage.Utils;
using VRageMath;
using VRage.Library.Utils;
using VRageRender;
using VRageRender.Animations;
using VRageRender.Import;
using VRageRender.Messages;

namespace ModelViewerPlugin.RenderView
{
    /// <summary>
    /// Holds per-call drawing state in fields so the private steps need no parameters; it is not
    /// meant for concurrent DebugDraw calls on one instance.
    /// </summary>
    public class MyMwmDebugDraw
    {
        /// <summary>
        /// Settings for the current call; every private step reads its DebugDraw and PluginSettings
        /// flags from here.
        /// </summary>
        private ModelViewerSettings m_modelViewerSettings;
        /// <summary>
        /// Model-to-world transform; local positions, dummies, bones and the grid origin are all
        /// placed with it.
        /// </summary>
        private MatrixD m_modelWorldMatrix;
        private BoundingBoxD m_modelBoundingBox;
        /// <summary>
        /// Mesh, bone, ragdoll and collision data for the current call; reset to null once drawing
        /// ends.
        /// </summary>
        private MyMwmDataCollection m_modelData;
        private MyTimeSpan m_frameTime;
        /// <summary>
        /// Frame time from the previous DebugDraw call; ShowStats subtracts it from m_frameTime to
        /// estimate the frame rate.
        /// </summary>
        private MyTimeSpan m_lastFrameTime;
        /// <summary>
        /// Palette shared by all instances, used by GetShapeColor for any shape type without a
        /// fixed colour.
        /// </summary>
        private static readonly Color[] m_boxColors = MyUtils.GenerateBoxColors();

        /// <summary>
        /// Entry point, expected once per rendered frame; all arguments must be set, because the
        /// steps dereference settings and model data without null checks.
        /// </summary>
        public void DebugDraw(ModelViewerSettings currentSettings, MyTimeSpan frameTime, MatrixD modelWorldMatrix, BoundingBoxD modelBoundingBox, MyMwmDataCollection mwmData)
        {
            // The fields have to be filled before any draw step runs, since those steps take no
            // arguments.
            m_modelViewerSettings = currentSettings;
            m_modelWorldMatrix = modelWorldMatrix;
            m_modelBoundingBox = modelBoundingBox;
            m_modelData = mwmData;
            m_frameTime = frameTime;

            // Later steps draw on top of earlier ones in the same frame, and DrawModelDebug also
            // sets the global wireframe flag.
            DrawModelDebug();
            DrawGrid();
            DrawSun();
            DrawBoundingBox();
            DrawPhysics();

            //force memory cleanup
            m_modelViewerSettings = null;
            // Value-type fields are reset along with the references so no stale transform stays
            // visible between calls.
            m_modelWorldMatrix = default(MatrixD);
            m_modelBoundingBox = default(BoundingBoxD);
            m_modelData = null;

            // Saved only after ShowStats has used the old value, so the next call measures the gap
            // between the two calls.
            m_lastFrameTime = m_frameTime;
        }

        /// <summary>
        /// Runs each model-inspection overlay whose setting is on; each block checks its own data
        /// for null, apart from the dummies and mesh parts.
        /// </summary>
        private void DrawModelDebug()
        {
            // Debug draw the dummies with names
            if (m_modelViewerSettings.DebugDraw.ShowDummies)
            {
                // Each dummy's matrix is local to the model, so it is multiplied by the world
                // matrix before drawing its name, optional axes and box.
                foreach (var entry in m_modelData.Dummies)
                {
                    MatrixD dummy = (MatrixD)entry.Value.Matrix * m_modelWorldMatrix;
                    MyRenderProxy.DebugDrawText3D(dummy.Translation, entry.Key, Color.White, 0.7f, false);
                    // An axis length of zero or less hides the axes but still draws the label and
                    // box.
                    if (m_modelViewerSettings.DebugDraw.DummiesAxisLength > 0.0f)
                    {
                        MyRenderProxy.DebugDrawAxis(MatrixD.Normalize(dummy), m_modelViewerSettings.DebugDraw.DummiesAxisLength, false, false, false);
                    }
                    // A unit-size box scaled by the dummy's own matrix, so its size on screen
                    // reflects that matrix's scale.
                    MyRenderProxy.DebugDrawOBB(dummy, Vector3.One, 1.0f, false, false, true, false);
                }
            }

            if (m_modelViewerSettings.DebugDraw.ShowStats)
            {
                ShowStats();
            }

            // Written every frame, so turning the setting off restores solid rendering on the next
            // call.
            MyRenderProxy.Settings.Wireframe = m_modelViewerSettings.DebugDraw.Wireframe;

            // Open boundaries are returned as flat pairs of local points; each pair is one edge,
            // moved to world space and drawn red.
            if (m_modelViewerSettings.DebugDraw.ShowOpenBoundaries && m_modelData.Vertices != null)
            {
                var boundaries = GetOpenBoundaries();
                // Stepping by 2 up to Count - 1 keeps i + 1 in range; with 6 points the edges are
                // (0,1), (2,3) and (4,5).
                for (int i = 0; i < boundaries.Count - 1; i += 2)
                {
                    Vector3D start = Vector3D.Transform(boundaries[i], m_modelWorldMatrix);
                    Vector3D end = Vector3D.Transform(boundaries[i + 1], m_modelWorldMatrix);
                    MyRenderProxy.DebugDrawLine3D(start, end, Color.Red, Color.Red, false, false);
                }
            }

            if (m_modelViewerSettings.DebugDraw.ShowDegeneratedTriangles && m_modelData.Vertices != null)
            {
                // Indices from all mesh parts are joined into one array and read as consecutive
                // triangles, three indices each.
                int[] indices = m_modelData.MeshParts.SelectMany(x => x.m_indices).ToArray();
                for (int i = 0; i < indices.Length; i += 3)
                {
                    Vector3 v0 = VF_Packer.UnpackPosition(m_modelData.Vertices[indices[i + 0]]);
                    Vector3 v1 = VF_Packer.UnpackPosition(m_modelData.Vertices[indices[i + 1]]);
                    Vector3 v2 = VF_Packer.UnpackPosition(m_modelData.Vertices[indices[i + 2]]);

                    // Each triangle that MyUtils.IsWrongTriangle flags is outlined and gets a
                    // small sphere at every corner, so tiny or collapsed triangles still show up.
                    if (MyUtils.IsWrongTriangle(v0, v1, v2))
                    {
                        Vector3D wV0 = Vector3D.Transform(v0, m_modelWorldMatrix);
                        Vector3D wV1 = Vector3D.Transform(v1, m_modelWorldMatrix);
                        Vector3D wV2 = Vector3D.Transform(v2, m_modelWorldMatrix);

                        MyRenderProxy.DebugDrawLine3D(wV0, wV1, Color.Red, Color.Red, false, false);
                        MyRenderProxy.DebugDrawLine3D(wV1, wV2, Color.Red, Color.Red, false, false);
                        MyRenderProxy.DebugDrawLine3D(wV2, wV0, Color.Red, Color.Red, false, false);

                        MyRenderProxy.DebugDrawSphere(wV0, 0.01f, Color.Red, 1, false, false);
                        MyRenderProxy.DebugDrawSphere(wV1, 0.01f, Color.Red, 1, false, false);
                        MyRenderProxy.DebugDrawSphere(wV2, 0.01f, Color.Red, 1, false, false);
                    }
                }
            }

            // Normals are indexed in step with Vertices, so index i in both arrays belongs to the
            // same vertex.
            if (m_modelViewerSettings.DebugDraw.DrawNormals && m_modelData.Normals != null && m_modelData.Vertices != null)
            {
                for (int i = 0; i < m_modelData.Vertices.Length; i++)
                {
                    Vector3 lPos = VF_Packer.UnpackPosition(m_modelData.Vertices[i]);
                    Vector3 lNormal = VF_Packer.UnpackNormal(m_modelData.Normals[i]);
                    Vector3D wPos = Vector3D.Transform(lPos, m_modelWorldMatrix);
                    // TransformNormal ignores translation, so the direction only gets rotated and
                    // scaled before being stretched to NormalsLength.
                    Vector3D wNormal = Vector3D.TransformNormal(lNormal, m_modelWorldMatrix);
                    wNormal *= m_modelViewerSettings.DebugDraw.NormalsLength;
                    MyRenderProxy.DebugDrawLine3D(wPos, wPos + wNormal, Color.Green, Color.Green, true, false);
                }
            }

            // Same approach as the normals, using the binormal stream and drawn in pink.
            if (m_modelViewerSettings.DebugDraw.DrawBinormals && m_modelData.Binormals != null && m_modelData.Vertices != null)
            {
                for (int i = 0; i < m_modelData.Vertices.Length; i++)
                {
                    Vector3 lPos = VF_Packer.UnpackPosition(m_modelData.Vertices[i]);
                    Vector3 lNormal = VF_Packer.UnpackNormal(m_modelData.Binormals[i]);
                    Vector3D wPos = Vector3D.Transform(lPos, m_modelWorldMatrix);
                    Vector3D wNormal = Vector3D.TransformNormal(lNormal, m_modelWorldMatrix);
                    wNormal *= m_modelViewerSettings.DebugDraw.NormalsLength;
                    MyRenderProxy.DebugDrawLine3D(wPos, wPos + wNormal, Color.Pink, Color.Pink, true, false);
                }
            }

            // Same approach again for tangents, drawn in navy; all three use the same
            // NormalsLength.
            if (m_modelViewerSettings.DebugDraw.DrawTangents && m_modelData.Tangents != null && m_modelData.Vertices != null)
            {
                for (int i = 0; i < m_modelData.Vertices.Length; i++)
                {
                    Vector3 lPos = VF_Packer.UnpackPosition(m_modelData.Vertices[i]);
                    Vector3 lNormal = VF_Packer.UnpackNormal(m_modelData.Tangents[i]);
                    Vector3D wPos = Vector3D.Transform(lPos, m_modelWorldMatrix);
                    Vector3D wNormal = Vector3D.TransformNormal(lNormal, m_modelWorldMatrix);
                    wNormal *= m_modelViewerSettings.DebugDraw.NormalsLength;
                    MyRenderProxy.DebugDrawLine3D(wPos, wPos + wNormal, Color.Navy, Color.Navy, true, false);
                }
            }

            // Model bones use their stored Transform, which is taken as local to the model and
            // moved to world space with the model matrix.
            if (m_modelViewerSettings.DebugDraw.DrawBones && m_modelData.ModelBones != null)
            {
                foreach (var entry in m_modelData.ModelBones)
                {
                    MatrixD bone = (MatrixD)entry.Transform * m_modelWorldMatrix;
                    MyRenderProxy.DebugDrawText3D(bone.Translation, entry.Name, Color.White, 0.7f, false);
                    if (m_modelViewerSettings.DebugDraw.BonesAxisLength > 0.0f)
                    {
                        MyRenderProxy.DebugDrawAxis(MatrixD.Normalize(bone), m_modelViewerSettings.DebugDraw.BonesAxisLength, false, false, false);
                    }
                    // Scaling by 0.01 before the bone matrix gives a small marker box at the bone
                    // origin.
                    MyRenderProxy.DebugDrawOBB(Matrix.CreateScale(0.01f) * bone, Color.White, 1.0f, false, false, true, false);
                }
            }

            // Character bones use AbsoluteTransform, and each one with a parent also gets a yellow
            // line from the parent's position to its own.
            if (m_modelViewerSettings.DebugDraw.DrawCharacterBones && m_modelData.ModelBones != null)
            {
                foreach (var entry in m_modelData.CharacterBones)
                {
                    MatrixD bone = (MatrixD)entry.AbsoluteTransform * m_modelWorldMatrix;
                    MyRenderProxy.DebugDrawText3D(bone.Translation, entry.Name, Color.White, 0.7f, false);
                    if (m_modelViewerSettings.DebugDraw.BonesAxisLength > 0.0f)
                    {
                        MyRenderProxy.DebugDrawAxis(MatrixD.Normalize(bone), m_modelViewerSettings.DebugDraw.BonesAxisLength, false, false, false);
                    }
                    MyRenderProxy.DebugDrawOBB(Matrix.CreateScale(0.01f) * bone, Color.White, 1.0f, false, false, true, false);

                    if (entry.Parent != null)
                    {
                        MyRenderProxy.DebugDrawLine3D((entry.Parent.AbsoluteTransform * m_modelWorldMatrix).Translation, bone.Translation, Color.Yellow, Color.Yellow, false, false);
                    }
                }
            }

            // Each ragdoll rigid body is drawn in its current matrix as a capsule, a sphere or,
            // for any other shape, a padded box, plus axes and its native name.
            if (m_modelViewerSettings.DebugDraw.DrawRagdoll && m_modelData.Ragdoll != null && m_modelData.Ragdoll.RigidBodies != null)
            {
                int boneIndex = 0;
                foreach (var rb in m_modelData.Ragdoll.RigidBodies)
                {
                    // The rigid body matrix is already in world space, so the model world matrix
                    // is not applied here.
                    Matrix matrix = rb.GetRigidBodyMatrix();
                    // Colour bits come from the body index: index 0 gives (127, 64, 0), index 1
                    // gives (254, 64, 0) and index 2 gives (127, 192, 0).
                    Color color = new VRageMath.Color(127 + 127 * (boneIndex & 1), 64 + 64 * (boneIndex & 2), 64 * (boneIndex & 4));

                    // Bodies with an empty shape are skipped, but boneIndex still advances so the
                    // colours stay tied to each body's position in the list.
                    if (!rb.GetShape().IsZero)
                    {
                        if (rb.GetShape().ShapeType == HkShapeType.Capsule)
                        {
                            HkCapsuleShape s = (HkCapsuleShape)rb.GetShape();
                            Vector3 p0 = Vector3.Transform(s.VertexA, matrix);
                            Vector3 p1 = Vector3.Transform(s.VertexB, matrix);
                            MyRenderProxy.DebugDrawCapsule(p0, p1, s.Radius, color, true, true, false);
                        }
                        else if (rb.GetShape().ShapeType == HkShapeType.Sphere)
                        {
                            HkSphereShape s = (HkSphereShape)rb.GetShape();
                            MyRenderProxy.DebugDrawSphere(matrix.Translation, s.Radius, color, 1.0f, false, false);
                        }
                        else
                        {
                            // Any other shape type is shown by its local bounding box, padded by a
                            // margin of 0.1.
                            HkShape shape = rb.GetShape();
                            float margin = 0.1f;
                            Vector4 min;
                            Vector4 max;
                            shape.GetLocalAABB(margin, out min, out max);

                            // Only the min and max corners are transformed and then used as an
                            // axis-aligned box, so under rotation the drawn box is built from
                            // those two points, not the rotated shape.
                            Vector3D wmin = Vector3D.Transform(new Vector3D(min), matrix);
                            Vector3D wmax = Vector3D.Transform(new Vector3D(max), matrix);

                            MyRenderProxy.DebugDrawAABB(new BoundingBoxD(wmin, wmax), color, 1f, 1, false);
                        }

                        MyRenderProxy.DebugDrawAxis(rb.GetRigidBodyMatrix(), m_modelViewerSettings.DebugDraw.BonesAxisLength, false, false, false);
                        MyRenderProxy.DebugDrawText3D(rb.GetRigidBodyMatrix().Translation, rb.GetNativeObjectName(), Color.Red, 0.7f, false);

                    }
                    // Incremented for every body, drawn or not.
                    boneIndex++;
                }
            }
        }

        /// <summary>
        /// Prints four yellow text rows in the top-left corner, 13 units apart, at y = 0, 13, 26
        /// and 39.
        /// </summary>
        private void ShowStats()
        {
            int index = 0;
            float textScale = 13;
            float textSize = 0.5f;
            Color textColor = Color.Yellow;

            var vertexCount = 0;
            if (m_modelData.Vertices != null)
            {
                vertexCount = m_modelData.Vertices.Length;
            }

            int triangleCount = 0;
            if (m_modelData.MeshParts != null)
            {
                foreach (var part in m_modelData.MeshParts)
                {
                    // Triangles are counted as indices / 3 for each part; a part with 36 indices
                    // adds 12.
                    triangleCount += part.m_indices.Count / 3;
                }
            }

            // Frame rate is 1000 divided by the milliseconds between this call and the previous
            // one, so 20 ms gives 50.
            double frameRate = 1000d / (m_frameTime - m_lastFrameTime).Milliseconds;

            MyRenderProxy.DebugDrawText2D(new Vector2(0.0f, textScale * index++), "FPS: " + frameRate, textColor, textSize);
            MyRenderProxy.DebugDrawText2D(new Vector2(0.0f, textScale * index++), "Vertices: " + vertexCount, textColor, textSize);
            MyRenderProxy.DebugDrawText2D(new Vector2(0.0f, textScale * index++), "Triangles: " + triangleCount, textColor, textSize);
            // index is not incremented on the last row because no row follows it.
            MyRenderProxy.DebugDrawText2D(new Vector2(0.0f, textScale * index), "Size: " + m_modelBoundingBox.Size.ToString("0.##"), textColor, textSize);
        }

        /// <summary>
        /// Unpacks every vertex position, joins all mesh-part indices and lets
        /// MyUtils.GetOpenBoundaries fill a list of edge endpoints in pairs.
        /// </summary>
        private List<Vector3> GetOpenBoundaries()
        {
            var boundaries = new List<Vector3>();
            var indices = m_modelData.MeshParts.SelectMany(x => x.m_indices).ToArray();
            MyUtils.GetOpenBoundaries(m_modelData.Vertices.Select(VF_Packer.UnpackPosition).ToArray(), indices, boundaries);
            return boundaries;
        }

        /// <summary>
        /// Draws a 50-unit square grid on the XZ plane through the model origin, light lines first
        /// so the dark lines are drawn over them, then optional coloured axes.
        /// </summary>
        private void DrawGrid()
        {
            // A floor of 0.0001 keeps the division below from using zero or a negative spacing.
            float darkSpacing = MathHelper.Max(0.0001f, m_modelViewerSettings.PluginSettings.DarkLinesSpacing);
            float lightSpacing = MathHelper.Max(0.0001f, m_modelViewerSettings.PluginSettings.LightLinesSpacing);

            float size = 50.0f;
            Color darkColor = m_modelViewerSettings.PluginSettings.DarkGridColor;
            Color lightColor = m_modelViewerSettings.PluginSettings.LightGridColor;

            if (m_modelViewerSettings.DebugDraw.DrawGrid)
            {
                // Line count is the grid size divided by spacing, truncated; spacing 2 gives 25
                // lines in each direction.
                int darkLines = (int)(size / darkSpacing);
                int lightLines = (int)(size / lightSpacing);
                DrawGridLines(m_modelWorldMatrix.Translation, size, lightColor, lightLines, lightSpacing);
                DrawGridLines(m_modelWorldMatrix.Translation, size, darkColor, darkLines, darkSpacing);
            }

            // X and Y point from the origin toward the positive side, each 25 units long.
            if (m_modelViewerSettings.DebugDraw.DrawAxis)
            {
                // axes
                MyRenderProxy.DebugDrawLine3D(m_modelWorldMatrix.Translation + new Vector3(0, 0, 0),
                    m_modelWorldMatrix.Translation + new Vector3(size / 2, 0, 0), Color.Red, Color.Red, true, false);
                MyRenderProxy.DebugDrawLine3D(m_modelWorldMatrix.Translation + new Vector3(0, 0, 0),
                    m_modelWorldMatrix.Translation + new Vector3(0, size / 2, 0), Color.Green, Color.Green, true, false);
                // Z is drawn from -25 to the origin, so its visible arm lies on the negative Z
                // side.
                MyRenderProxy.DebugDrawLine3D(m_modelWorldMatrix.Translation + new Vector3(0, 0, -size / 2),
                    m_modelWorldMatrix.Translation + new Vector3(0, 0, 0), Color.Blue, Color.Blue, true, false);
            }
        }

        /// <summary>
        /// Draws lineCount lines along X and lineCount along Z, offset from center in steps of
        /// spacing and each width long.
        /// </summary>
        private static void DrawGridLines(Vector3D center, float width, Color color, int lineCount, float spacing)
        {
            // Integer halving sets the range: lineCount 50 gives i from -25 to 24, so offsets run
            // from -25 to 24 times spacing.
            for (int i = -lineCount / 2; i < lineCount / 2; i++)
            {
                MyRenderProxy.DebugDrawLine3D(center + new Vector3(i * spacing, 0, -width / 2),
                    center + new Vector3(i * spacing, 0, width / 2), color, color, true, false);
                MyRenderProxy.DebugDrawLine3D(center + new Vector3(-width / 2, 0, i * spacing),
                    center + new Vector3(width / 2, 0, i * spacing), color, color, true, false);
            }
        }

        /// <summary>
        /// Shows where the light comes from, as a sphere and a line from the model origin.
        /// </summary>
        private void DrawSun()
        {
            if (m_modelViewerSettings.DebugDraw.DrawSun)
            {
                // SunDirection is negated, so the marker sits on the side the light comes from.
                var sunDir = -Vector3D.Normalize((Vector3D)m_modelViewerSettings.PluginSettings.SunDirection);
                var sunColor = m_modelViewerSettings.PluginSettings.SunColor.ToVector3();
                var lightDirColor = m_modelViewerSettings.PluginSettings.SunColor;
                // Distance is 1.2 times the half-extents length; half extents (3, 4, 0) have
                // length 5, so the sphere is 6 units out.
                var endPoint = sunDir * m_modelBoundingBox.HalfExtents.Length() * 1.2;

                MyRenderProxy.DebugDrawSphere(m_modelWorldMatrix.Translation + endPoint, 0.5f, sunColor, 1, true, true, false, false);
                MyRenderProxy.DebugDrawLine3D(m_modelWorldMatrix.Translation, m_modelWorldMatrix.Translation + endPoint, lightDirColor, lightDirColor, true, false);
            }
        }

        /// <summary>
        /// Draws the model bounding box in white with unit-length axes at its centre; the box is
        /// drawn as given, without the model world matrix.
        /// </summary>
        private void DrawBoundingBox()
        {
            if (m_modelViewerSettings.DebugDraw.DrawBoundingBox)
            {
                MyRenderProxy.DebugDrawAABB(m_modelBoundingBox, Vector3.One, 1, 1, false);
                MyRenderProxy.DebugDrawAxis(Matrix.CreateTranslation((Vector3) m_modelBoundingBox.Center), 1, false, false, false);
            }
        }

        /// <summary>
        /// Draws every shape in ShapesList at the model transform with alpha 0.5; one counter is
        /// shared across the whole list so colours change from shape to shape.
        /// </summary>
        private void DrawPhysics()
        {
            if (m_modelViewerSettings.DebugDraw.DrawPhysics)
            {
                // Havok shape drawing takes a single-precision Matrix, so the double-precision
                // world matrix is narrowed here.
                Matrix physicsMatrix = (Matrix)m_modelWorldMatrix;
                var index = 0;

                foreach (HkShape shape in m_modelData.ShapesList)
                {
                    DrawCollisionShape(shape, physicsMatrix, 0.5f, ref index, null, false);
                }
            }
        }

        /// <summary>
        /// Recursive drawer for Havok shapes: container and wrapper shapes pass their child shapes
        /// back into this method with an adjusted matrix or path text, and leaf shapes are drawn
        /// directly; types not listed draw nothing.
        /// </summary>
        public static void DrawCollisionShape(HkShape shape, Matrix worldMatrix, float alpha, ref int shapeIndex, string customText, bool isPhantom)
        {
            // shapeIndex is passed by ref so colours keep advancing through nested children and on
            // to the caller's next shape.
            Color color = GetShapeColor(shape.ShapeType, ref shapeIndex, isPhantom);
            // Phantom shapes are made fainter by squaring alpha: 0.5 becomes 0.25.
            if (isPhantom)
            {
                alpha *= alpha;
            }
            // Alpha is stored in the colour byte: 0.5 gives 127 and the phantom 0.25 gives 63.
            color.A = (byte)(alpha * 255);
            float scaleLines = 0.01f;
            float scaleCollider = 1.015f;
            bool drawCustomText = false;

            switch (shape.ShapeType)
            {
                case HkShapeType.Sphere:
                    HkSphereShape sphere = (HkSphereShape)shape;
                    float radius = sphere.Radius;
                    MyRenderProxy.DebugDrawSphere(worldMatrix.Translation, radius, color.ToVector3(), alpha, true, true);
                    if (isPhantom)
                    {
                        MyRenderProxy.DebugDrawSphere(worldMatrix.Translation, radius, color.ToVector3(), 1, true, false, true, false);
                        MyRenderProxy.DebugDrawSphere(worldMatrix.Translation, radius, color.ToVector3(), 1, true, false, false, false);
                    }
                    drawCustomText = true;
                    break;

                case HkShapeType.Capsule:
                    HkCapsuleShape cs = (HkCapsuleShape)shape;
                    Vector3 capsulePointA = Vector3.Transform(cs.VertexA, worldMatrix);
                    Vector3 capsulePointB = Vector3.Transform(cs.VertexB, worldMatrix);

                    MyRenderProxy.DebugDrawCapsule(capsulePointA, capsulePointB, cs.Radius, color, true, true, false);
                    drawCustomText = true; break;

                case HkShapeType.Cylinder:
                    HkCylinderShape c = (HkCylinderShape)shape;

                    MyRenderProxy.DebugDrawCylinder(worldMatrix, c.VertexA, c.VertexB, c.Radius, color.ToVector3(), alpha, true, true, false);
                    drawCustomText = true;
                    break;

                case HkShapeType.Box:
                    HkBoxShape box = (HkBoxShape)shape;

                    // The unit box is scaled to the full size plus 0.01: half extents (1, 1, 1)
                    // give a 2.01 box, which sits just outside faces of the same size.
                    var boxMatrix = (MatrixD)(Matrix.CreateScale(box.HalfExtents * 2 + new Vector3(scaleLines)) * worldMatrix);
                    MyRenderProxy.DebugDrawOBB(boxMatrix, color.ToVector3(), alpha, true, true, true, false);
                    if (isPhantom)
                    {
                        MyRenderProxy.DebugDrawOBB(boxMatrix, color.ToVector3(), 1, true, false, true, false);
                        MyRenderProxy.DebugDrawOBB(boxMatrix, color.ToVector3(), 1, true, false, false, false);
                    }

                    drawCustomText = true;
                    break;

                // The hull's geometry is pulled out into a temporary HkGeometry that the using
                // block disposes once it has been drawn.
                case HkShapeType.ConvexVertices:
                    using (var geometry = new HkGeometry())
                    {
                        var hullVertex = (HkConvexVerticesShape)shape;
                        Vector3 centroid;
                        hullVertex.GetGeometry(geometry, out centroid);

                        // The centroid is rotated into world orientation so it can adjust a
                        // world-space translation.
                        var localCentroid = Vector3.Transform(centroid, worldMatrix.GetOrientation());
                        var matrix = worldMatrix;
                        // Scaling by 1.015 on its own would grow the hull around the shape origin;
                        // the next line shifts it so the growth is centred on the centroid.
                        matrix = Matrix.CreateScale(scaleCollider) * matrix;
                        // Subtracting centroid × 0.015 moves the scale centre to the centroid, so
                        // the hull grows 1.5% evenly in all directions around it.
                        matrix.Translation -= localCentroid * (scaleCollider - 1.0f);
                        worldMatrix.Translation += localCentroid;
                        DrawGeometry(geometry, matrix, color, true, true);
                    }
                    drawCustomText = true;
                    break;

                // Applies the child's translation before the parent transform and draws the child
                // with the same settings.
                case HkShapeType.ConvexTranslate:
                    HkConvexTranslateShape tShape = (HkConvexTranslateShape)shape;
                    DrawCollisionShape(tShape.ChildShape, Matrix.CreateTranslation(tShape.Translation) * worldMatrix, alpha, ref shapeIndex, customText, isPhantom);
                    break;

                // Same pattern with a full transform: child transform first, then the world
                // matrix.
                case HkShapeType.ConvexTransform:
                    HkConvexTransformShape transformShape = (HkConvexTransformShape)shape;
                    DrawCollisionShape(transformShape.ChildShape, transformShape.Transform * worldMatrix, alpha, ref shapeIndex, customText, isPhantom);
                    break;

                // Only the shape collection inside the MOPP tree is drawn, at the unchanged world
                // matrix.
                case HkShapeType.MoppBvTree:
                    HkMoppBvTreeShape moppTree = (HkMoppBvTreeShape)shape;

                    DrawCollisionShape(moppTree.ShapeCollection, worldMatrix, alpha, ref shapeIndex, customText, isPhantom);

                    break;

                // Each list child is drawn with a path text built from the parent's text plus its
                // shape key, such as "[0]" then "[0][2]" one level deeper.
                case HkShapeType.List:
                    HkListShape listShape = (HkListShape)shape;
                    HkShapeContainerIterator it = listShape.GetIterator();
                    while (it.IsValid)
                    {
                        var listShapeSubShapePath = (customText ?? string.Empty) + "[" + it.CurrentShapeKey + "]";
                        DrawCollisionShape(it.CurrentValue, worldMatrix, alpha, ref shapeIndex, listShapeSubShapePath, isPhantom);
                        it.Next();
                    }
                    break;

                // Works like the list case but skips children whose shape key is disabled and
                // marks keys as "-3-".
                case HkShapeType.StaticCompound:
                    HkStaticCompoundShape staticCompoundShape = (HkStaticCompoundShape)shape;
                    HkShapeContainerIterator it2 = staticCompoundShape.GetIterator();
                    while (it2.IsValid)
                    {
                        if (staticCompoundShape.IsShapeKeyEnabled(it2.CurrentShapeKey))
                        {
                            var scShapeSubShapePath = (customText ?? string.Empty) + "-" + it2.CurrentShapeKey + "-";
                            DrawCollisionShape(it2.CurrentValue, worldMatrix, alpha, ref shapeIndex, scShapeSubShapePath, isPhantom);
                        }
                        it2.Next();
                    }
                    break;

                case HkShapeType.Triangle:
                    HkTriangleShape triangleShape = (HkTriangleShape)shape;
                    MyRenderProxy.DebugDrawTriangle(triangleShape.Pt0, triangleShape.Pt1, triangleShape.Pt2, Color.Green, false, false, false);
                    break;

                // The bounding volume is always drawn as a phantom (light green, fainter), and the
                // child then uses the caller's phantom flag.
                case HkShapeType.Bv:
                    HkBvShape bvShape = (HkBvShape)shape;

                    DrawCollisionShape(bvShape.BoundingVolumeShape, worldMatrix, alpha, ref shapeIndex, null, true);
                    DrawCollisionShape(bvShape.ChildShape, worldMatrix, alpha, ref shapeIndex, "", isPhantom);
                    break;

                // Triangle children are batched into one debug message; any other child is drawn
                // through a recursive call.
                case HkShapeType.BvTree:
                    {
                        // The message is taken before the try, so the finally block always submits
                        // it even if iterating the children throws.
                        var msg = MyRenderProxy.PrepareDebugDrawTriangles();
                        try
                        {
                            using (HkShapeBuffer buffer = new HkShapeBuffer())
                            {
                                var bvTreeShape = (HkBvTreeShape)shape;
                                HkShapeContainerIterator bvTreeChild = bvTreeShape.GetIterator(buffer);

                                while (bvTreeChild.IsValid)
                                {
                                    HkShape childShape = bvTreeChild.CurrentValue;
                                    // Triangles are added in local space; the whole batch gets the
                                    // world matrix when it is submitted.
                                    if (childShape.ShapeType == HkShapeType.Triangle)
                                    {
                                        HkTriangleShape childTriangle = (HkTriangleShape)childShape;
                                        msg.AddTriangle(childTriangle.Pt0, childTriangle.Pt1, childTriangle.Pt2);
                                    }
                                    else
                                    {
                                        DrawCollisionShape(childShape, worldMatrix, alpha, ref shapeIndex, "", false);
                                    }
                                    bvTreeChild.Next();
                                }
                            }
                            msg.Color = color;
                        }
                        finally
                        {
                            // Submitting in finally hands the prepared message back to the
                            // renderer on every path.
                            MyRenderProxy.DebugDrawTriangles(msg, worldMatrix, false, false, false, false);
                        }
                    }
                    break;

                // Compressed mesh shapes are turned into plain geometry and always drawn green,
                // whatever the computed colour.
                case HkShapeType.BvCompressedMesh:
                    HkBvCompressedMeshShape cmBvShape = (HkBvCompressedMeshShape)shape;
                    using (HkGeometry geometry = new HkGeometry())
                    {
                        cmBvShape.GetGeometry(geometry);
                        DrawGeometry(geometry, worldMatrix, Color.Green);
                    }

                    drawCustomText = true;
                    break;

                // Phantom shapes are shown only by a text label at the world position.
                case HkShapeType.Phantom:
                    MyRenderProxy.DebugDrawText3D(worldMatrix.Translation, "Phantom", Color.Green, 0.75f, false);
                    break;
            }

            if (drawCustomText && customText != null)
            {
                color.A = 255;
            }
        }

        /// <summary>
        /// Phantoms always get light green; the four basic primitive types have fixed colours, and
        /// every other type takes the next palette entry.
        /// </summary>
        private static Color GetShapeColor(HkShapeType shapeType, ref int shapeIndex, bool isPhantom)
        {
            if (isPhantom)
            {
                return Color.LightGreen;
            }
            switch (shapeType)
            {
                case HkShapeType.Sphere: return Color.White;
                case HkShapeType.Capsule: return Color.Yellow;
                case HkShapeType.Cylinder:return Color.Orange;
                case HkShapeType.ConvexVertices: return Color.Red;
                default:
                    // The counter is incremented before use, so a counter starting at 0 picks
                    // m_boxColors[1] first and then moves on one entry per call.
                    return m_boxColors[(++shapeIndex) % (m_boxColors.Length - 1)];
            }
        }

        /// <summary>
        /// Copies an HkGeometry into a triangle debug message as indices then vertices, and draws
        /// it with one colour under the given matrix.
        /// </summary>
        private static void DrawGeometry(HkGeometry geometry, Matrix worldMatrix, Color color, bool depthRead = false, bool shaded = false)
        {
            var msg = MyRenderProxy.PrepareDebugDrawTriangles();
            try
            {
                // Each triangle adds its three vertex indices in order; its material index is read
                // but not used.
                int triangleCount = geometry.TriangleCount;

                for (int i = 0; i < triangleCount; i++)
                {
                    int v0, v1, v2, materialIndex;
                    geometry.GetTriangle(i, out v0, out v1, out v2, out materialIndex);
                    msg.AddIndex(v0);
                    msg.AddIndex(v1);
                    msg.AddIndex(v2);
                }

                // Vertices are added in their stored order, so the indices added above still point
                // at the right positions.
                for (int i = 0; i < geometry.VertexCount; i++)
                {
                    msg.AddVertex(geometry.GetVertex(i));
                }

                msg.Color = color;
            }
            finally
            {
                // Called from finally so the prepared message is submitted whether or not reading
                // the geometry throws.
                MyRenderProxy.DebugDrawTriangles(msg, worldMatrix, depthRead, shaded, false, false);
            }
        }
    }
}
