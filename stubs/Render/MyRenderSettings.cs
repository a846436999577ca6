// Stand-in for the engine renderer's settings and scene-environment data (VRageRender), written from this
// project's callers (the model viewer). Plain data with neutral defaults (white sun, factors 1, shadows on); the
// stand-in renderer reads none of it.
using System;
using VRageMath;

namespace VRageRender
{
    public class MyRenderSettings
    {
        public bool EnableShadows = true;
        public bool DebugRenderClipmapCells;
        public bool DisplayShadowSplitsWithDebug;
        public bool DisplayParticleShadowSplitsWithDebug;
        public bool Wireframe;
        public bool DisplayDepth;
        public bool DisplayGbufferColor;
        public bool DisplayGbufferAlbedo;
        public bool DisplayGbufferNormal;
        public bool DisplayGbufferGlossiness;
        public bool DisplayGbufferMetalness;
        public bool DisplayGbufferAO;
        public bool DisplayEmissive;
        public bool DisplayGbufferMaterialId;
        public bool DisplayEdgeMask;
        public bool DisplayAmbientDiffuse;
        public bool DisplayAmbientSpecular;
        public bool DisplayIDs;
        public bool DisplayAabbs;
        public bool DrawMergeInstanced = true;
        public bool DrawNonMergeInstanced = true;
        public bool FreezeTerrainQueries;
        public float GrassGeometryScalingNearDistance;
        public float GrassGeometryScalingFarDistance;
        public float GrassGeometryDistanceScalingFactor;
        public float WindStrength;
        public float WindAzimuth;
        public int RenderThreadCount = 1;
        public bool ForceImmediateContext;
        public bool DisplayHistogram;
        public float EnvMult = 1;
    }

    /// <summary>
    /// The quality settings chosen by the user.
    /// </summary>
    public struct MyRenderSettings1
    {
        public MyShadowsQuality ShadowQuality;
        public MyTextureQuality TextureQuality;
        public MyTextureAnisoFiltering AnisotropicFiltering;
        public MyAntialiasingMode AntialiasingMode;
        public bool HqDepth;
        public MyRenderQualityEnum VoxelShaderQuality;
        public MyRenderQualityEnum AlphaMaskedShaderQuality;
        public MyRenderQualityEnum AtmosphereShaderQuality;
    }

    public enum MyShadowsQuality { HIGH }
    public enum MyTextureQuality { HIGH }
    public enum MyTextureAnisoFiltering { ANISO_8 }
    public enum MyAntialiasingMode { FXAA }
    public enum MyRenderQualityEnum { HIGH, EXTREME }
    public enum MyWindowModeEnum { Window }
    public enum CullingOptions { Default }

    [Flags]
    public enum RenderFlags { }

    public struct MyRenderDeviceSettings
    {
        public int AdapterOrdinal;
        public int BackBufferWidth;
        public int BackBufferHeight;
        public MyWindowModeEnum WindowMode;
        public bool VSync;
    }

    public struct MyPostprocessSettings { }

    public class MyShadowsSettings { }

    public struct MyEnvironmentProbeData { }

    /// <summary>
    /// SunColor is the sun's colour; SunColorRaw the linear colour scaled by its intensity, as rendered.
    /// </summary>
    public struct MyEnvironmentLightData
    {
        public Vector3 SunColor;
        public Vector3 SunColorRaw;
        public Vector3 SunLightDirection;
        public float SunDiffuseFactor;
        public float SunGlossFactor;
        public float AmbientDiffuseFactor;
        public float AmbientSpecularFactor;
        public float AmbientForwardPass;

        public static MyEnvironmentLightData Default
        {
            get
            {
                return new MyEnvironmentLightData
                {
                    SunColor = Vector3.One,
                    SunColorRaw = Vector3.One,
                    SunLightDirection = Vector3.Normalize(new Vector3(-1, -1, -0.4f)),
                    SunDiffuseFactor = 1,
                    SunGlossFactor = 1,
                    AmbientDiffuseFactor = 1,
                    AmbientSpecularFactor = 1,
                    AmbientForwardPass = 1
                };
            }
        }
    }

    public struct MySunProperties
    {
        public float SunIntensity;
        public MyEnvironmentLightData EnvironmentLight;
        public MyEnvironmentProbeData EnvironmentProbe;

        public static MySunProperties Default
        {
            get { return new MySunProperties { SunIntensity = 1, EnvironmentLight = MyEnvironmentLightData.Default }; }
        }
    }

    public struct MyEnvironmentData
    {
        public MyEnvironmentLightData EnvironmentLight;
        public int EnvMapResolution;
        public int EnvMapFilteredResolution;
        public MyEnvironmentProbeData EnvironmentProbe;
        public string Skybox;
        public Quaternion SkyboxOrientation;
    }
}
