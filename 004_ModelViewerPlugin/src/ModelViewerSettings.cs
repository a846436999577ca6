using System.ComponentModel;

namespace ModelViewerPlugin
{
    /// <summary>
    /// Everything the viewer keeps in its settings.xml: the plugin settings and the debug-draw options.
    /// </summary>
    public class ModelViewerSettings
    {
        public PluginSettings PluginSettings = new PluginSettings();
        public DebugDrawSettings DebugDraw = new DebugDrawSettings();
    }

    /// <summary>
    /// What MyMwmDebugDraw draws over the model each frame. Lengths are in world units.
    /// </summary>
    public class DebugDrawSettings
    {
        [DisplayName("Grid"), Category("Scene")]
        public bool DrawGrid { get; set; } = true;

        [DisplayName("Axis"), Description("World axes at the model origin"), Category("Scene")]
        public bool DrawAxis { get; set; } = true;

        [DisplayName("Sun"), Description("Marker on the side the sun shines from"), Category("Scene")]
        public bool DrawSun { get; set; }

        [DisplayName("Statistics"), Description("Frame rate, vertices, triangles and size"), Category("Scene")]
        public bool ShowStats { get; set; }

        [DisplayName("Wireframe"), Category("Model")]
        public bool Wireframe { get; set; }

        [DisplayName("Bounding box"), Category("Model")]
        public bool DrawBoundingBox { get; set; }

        [DisplayName("Dummies"), Category("Model")]
        public bool ShowDummies { get; set; }

        [DisplayName("Dummies axis length"), Category("Model")]
        public float DummiesAxisLength { get; set; } = 0.1f;

        [DisplayName("Open boundaries"), Description("Edges that only one triangle has"), Category("Geometry")]
        public bool ShowOpenBoundaries { get; set; }

        [DisplayName("Degenerated triangles"), Description("Triangles without area"), Category("Geometry")]
        public bool ShowDegeneratedTriangles { get; set; }

        [DisplayName("Normals"), Category("Geometry")]
        public bool DrawNormals { get; set; }

        [DisplayName("Binormals"), Category("Geometry")]
        public bool DrawBinormals { get; set; }

        [DisplayName("Tangents"), Category("Geometry")]
        public bool DrawTangents { get; set; }

        [DisplayName("Normals length"), Category("Geometry")]
        public float NormalsLength { get; set; } = 0.1f;

        [DisplayName("Bones"), Description("Bones in their model transforms"), Category("Skeleton")]
        public bool DrawBones { get; set; }

        [DisplayName("Character bones"), Description("Bones in their absolute transforms, joined to their parents"), Category("Skeleton")]
        public bool DrawCharacterBones { get; set; }

        [DisplayName("Bones axis length"), Category("Skeleton")]
        public float BonesAxisLength { get; set; } = 0.1f;

        [DisplayName("Ragdoll"), Category("Physics")]
        public bool DrawRagdoll { get; set; }

        [DisplayName("Collision shapes"), Category("Physics")]
        public bool DrawPhysics { get; set; }
    }
}
