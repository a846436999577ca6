/*
 * Mirrors a render settings value as editable properties: the constructor reads its fields and
 * Update writes them all back. Update then installs the result on MyRenderProxy and asks the proxy
 * to switch to those settings. The stored settings value is the only shared state, and any of its
 * fields not mirrored here pass through Update untouched. Private properties, which a property
 * grid does not list, carry values from the constructor to Update unchanged. No edit reaches the
 * renderer until Update is called.
 */
using System;
using System.ComponentModel;
using VRageMath;

namespace ModelViewerPlugin
{
    class MyRenderSettingsProperties
    {
        /// <summary>
        /// This is held from construction and reused by every Update. Each call therefore applies
        /// the current property values on top of the settings this object was built from, not on
        /// top of whatever MyRenderProxy.Settings holds at that moment.
        /// </summary>
        VRageRender.MyRenderSettings m_renderSettings;

        /// <summary>
        /// Update writes this field but the constructor never reads it. The first Update therefore
        /// sets the renderer's DisplayDepth to false unless it was ticked in the grid.
        /// </summary>
        [DisplayName("Display depth"), Category("Display gbuffer")]
        public bool DisplayDepth { get; set; }

        [DisplayName("Display base color"), Category("Display texture buffers")]
        public bool DisplayGbufferColor { get; set; }

        [DisplayName("Display albedo"), Category("Display texture buffers")]
        public bool DisplayGbufferAlbedo { get; set; }

        [DisplayName("Display normals"), Category("Display texture buffers")]
        public bool DisplayGbufferNormal { get; set; }

        [DisplayName("Display glossiness"), Category("Display texture buffers")]
        public bool DisplayGbufferGlossiness { get; set; }

        [DisplayName("Display metalness"), Category("Display texture buffers")]
        public bool DisplayGbufferMetalness { get; set; }

        [DisplayName("Display ambient occlusion"), Category("Display texture buffers")]
        public bool DisplayGbufferAO { get; set; }

        [DisplayName("Display emissivity"), Category("Display texture buffers")]
        public bool DisplayEmissive { get; set; }

        [DisplayName("Display material id"), Category("Display texture buffers")]
        public bool DisplayGbufferMaterialId { get; set; }

        [DisplayName("Display ambient diffuse"), Category("Display texture buffers")]
        public bool DisplayAmbientDiffuse { get; set; }

        [DisplayName("Display ambient specular"), Category("Display texture buffers")]
        public bool DisplayAmbientSpecular { get; set; }
        
        /// <summary>
        /// Maps to the settings' DisplayHistogram field in both directions.
        /// </summary>
        [DisplayName("Debug HDR"), Category("VRage debugging")]
        public bool DisplayHdrDebug { get; set; }

        /// <summary>
        /// Maps to the settings' DisplayShadowSplitsWithDebug field in both directions.
        /// </summary>
        [DisplayName("Debug shadows"), Category("VRage debugging")]
        public bool DisplayShadowsWithDebug { get; set; }

        /// <summary>
        /// No attributes on this property, so the grid shows it under its raw name. It is read in
        /// the constructor and written back by Update.
        /// </summary>
        public bool DisplayParticleShadowsWithDebug { get; set; }

        [DisplayName("VRage debugging"), Category("Display texture buffers")]
        public static bool DebugClipmapLodColor { get; set; }

        [DisplayName("Enable shadows"), Category("Lights and shadows")]
        public bool EnableShadows { get; set; }

        [DisplayName("Environment light multiplier"), Category("Lights and shadows")]
        public float EnvMult { get; set; }

        [DisplayName("Display axis aligned bounding boxes")]
        public bool DisplayAabbs { get; set; }

        [DisplayName("Wind strength")]
        public float WindStrength { get; set; }

        [DisplayName("Wind azimuth")]
        public float WindAzimuth { get; set; }

        /// <summary>
        /// Being private, this and the other private properties below stay out of the grid. They
        /// exist only to carry the constructor's values back through Update.
        /// </summary>
        bool DebugRenderClipmapCells { get; set; }

        bool Wireframe { get; set; }

        bool DisplayEdgeMask { get; set; }

        bool DisplayIDs { get; set; }

        bool DrawMergeInstanced { get; set; }

        bool DrawNonMergeInstanced { get; set; }

        bool FreezeTerrainQueries { get; set; }

        float GrassGeometryScalingNearDistance { get; set; }

        float GrassGeometryScalingFarDistance { get; set; }

        float GrassGeometryDistanceScalingFactor { get; set; }

        bool EnableParallelRendering { get; set; }

        bool ForceImmediateContext { get; set; }

        bool RenderThreadAsWorker { get; set; }

        /// <summary>
        /// The settings value is kept and reused by Update. DisplayDepth is not read here, so it
        /// starts at its default.
        /// </summary>
        public MyRenderSettingsProperties(VRageRender.MyRenderSettings settings)
        {
            m_renderSettings = settings;

            // Every property assigned here must also be written in Update, and the reverse.
            // Otherwise edits to it are lost, or Update overwrites the settings with the
            // property's default.
            EnableShadows = settings.EnableShadows;
            DebugRenderClipmapCells = settings.DebugRenderClipmapCells;
            DisplayShadowsWithDebug = settings.DisplayShadowSplitsWithDebug;
            DisplayParticleShadowsWithDebug = settings.DisplayParticleShadowSplitsWithDebug;
            Wireframe = settings.Wireframe;
            DisplayGbufferColor = settings.DisplayGbufferColor;
            DisplayGbufferAlbedo = settings.DisplayGbufferAlbedo;
            DisplayGbufferNormal = settings.DisplayGbufferNormal;
            DisplayGbufferGlossiness = settings.DisplayGbufferGlossiness;
            DisplayGbufferMetalness = settings.DisplayGbufferMetalness;
            DisplayGbufferAO = settings.DisplayGbufferAO;
            DisplayEmissive = settings.DisplayEmissive;
            DisplayGbufferMaterialId = settings.DisplayGbufferMaterialId;
            DisplayEdgeMask = settings.DisplayEdgeMask;
            DisplayAmbientDiffuse = settings.DisplayAmbientDiffuse;
            DisplayAmbientSpecular = settings.DisplayAmbientSpecular;
            DisplayIDs = settings.DisplayIDs;
            DisplayAabbs = settings.DisplayAabbs;
            DrawMergeInstanced = settings.DrawMergeInstanced;
            DrawNonMergeInstanced = settings.DrawNonMergeInstanced;
            FreezeTerrainQueries = settings.FreezeTerrainQueries;
            GrassGeometryScalingNearDistance = settings.GrassGeometryScalingNearDistance;
            GrassGeometryScalingFarDistance = settings.GrassGeometryScalingFarDistance;
            GrassGeometryDistanceScalingFactor = settings.GrassGeometryDistanceScalingFactor;
            WindStrength = settings.WindStrength;
            WindAzimuth = settings.WindAzimuth;
            // The thread count is reduced to a flag that is true for any count above 1. A count of
            // 4 gives true, while a count of 1 or 0 gives false.
            EnableParallelRendering = settings.RenderThreadCount > 1;
            ForceImmediateContext = settings.ForceImmediateContext;
            DisplayHdrDebug = settings.DisplayHistogram;
            EnvMult = settings.EnvMult;
        }

        /// <summary>
        /// Overwrites every mirrored field of the stored settings in one pass, so a single call
        /// applies all grid edits at once. Nothing tracks which fields changed.
        /// </summary>
        public void Update()
        {
            m_renderSettings.EnableShadows = EnableShadows;
            m_renderSettings.DebugRenderClipmapCells = DebugRenderClipmapCells;
            m_renderSettings.DisplayShadowSplitsWithDebug = DisplayShadowsWithDebug;
            m_renderSettings.DisplayParticleShadowSplitsWithDebug = DisplayParticleShadowsWithDebug;
            m_renderSettings.Wireframe = Wireframe;
            m_renderSettings.DisplayDepth = DisplayDepth;
            m_renderSettings.DisplayGbufferColor = DisplayGbufferColor;
            m_renderSettings.DisplayGbufferAlbedo = DisplayGbufferAlbedo;
            m_renderSettings.DisplayGbufferNormal = DisplayGbufferNormal;
            m_renderSettings.DisplayGbufferGlossiness = DisplayGbufferGlossiness;
            m_renderSettings.DisplayGbufferMetalness = DisplayGbufferMetalness;
            m_renderSettings.DisplayGbufferAO = DisplayGbufferAO;
            m_renderSettings.DisplayEmissive = DisplayEmissive;
            m_renderSettings.DisplayGbufferMaterialId = DisplayGbufferMaterialId;
            m_renderSettings.DisplayEdgeMask = DisplayEdgeMask;
            m_renderSettings.DisplayAmbientDiffuse = DisplayAmbientDiffuse;
            m_renderSettings.DisplayAmbientSpecular = DisplayAmbientSpecular;
            m_renderSettings.DisplayIDs = DisplayIDs;
            m_renderSettings.DisplayAabbs = DisplayAabbs;
            m_renderSettings.DrawMergeInstanced = DrawMergeInstanced;
            m_renderSettings.DrawNonMergeInstanced = DrawNonMergeInstanced;
            m_renderSettings.FreezeTerrainQueries = FreezeTerrainQueries;
            m_renderSettings.GrassGeometryScalingNearDistance = GrassGeometryScalingNearDistance;
            m_renderSettings.GrassGeometryScalingFarDistance = GrassGeometryScalingFarDistance;
            m_renderSettings.GrassGeometryDistanceScalingFactor = GrassGeometryDistanceScalingFactor;
            m_renderSettings.WindStrength = WindStrength;
            m_renderSettings.WindAzimuth = WindAzimuth;
            // The flag does not restore the original count: true writes int.MaxValue and false
            // writes 1. A starting count of 4 therefore comes back as int.MaxValue after one
            // Update, even with nothing edited.
            m_renderSettings.RenderThreadCount = EnableParallelRendering ? int.MaxValue : 1;
            m_renderSettings.ForceImmediateContext = ForceImmediateContext;
            m_renderSettings.DisplayHistogram = DisplayHdrDebug;
            m_renderSettings.EnvMult = EnvMult;
            // Settings is assigned first, so the value passed to SwitchRenderSettings, which is
            // read back from the proxy, is the one just built.
            VRageRender.MyRenderProxy.Settings = m_renderSettings;
            VRageRender.MyRenderProxy.SwitchRenderSettings(VRageRender.MyRenderProxy.Settings);
        }
    }
}
