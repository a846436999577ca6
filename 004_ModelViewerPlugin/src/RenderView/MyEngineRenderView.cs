/*
 * Hosts the game's DX11 renderer inside a docked window for the model viewer. Init runs under an
 * exclusive lock and sets things up in order: Havok for the current thread, a log file beside the
 * calling assembly, the file system, the render proxy and its quality and post-process settings,
 * the render component started synchronously on the window, and finally the lighting environment
 * and a debug font. After that the host calls Present once per frame, which keeps the back buffer
 * matched to the window's client size and ticks the render thread. Destroy tears down the device,
 * log and file system, while Stop halts the render component; m_initialized gates Init, Destroy
 * and SetRenderEnvironment.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using static ModelViewerPlugin.PluginSettings;
using Telerik.WinControls.UI.Docking;
using VRage;
using VRage.FileSystem;
using VRage.Game;
using VRage.Library.Utils;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.ExternalApp;

namespace ModelViewerPlugin.RenderView
{
    internal class MyEngineRenderView
    {
        /// <summary>
        /// Serializes Init and Destroy against each other; Present, SetRenderEnvironment and Stop
        /// do not take this lock.
        /// </summary>
        private readonly FastResourceLock m_lock =
            new FastResourceLock();

        /// <summary>
        /// Set only after the render component has started, and cleared again by Destroy.
        /// </summary>
        private bool m_initialized;
        private MyLog m_log;
        /// <summary>
        /// The same timer instance is handed to StartSync and exposed through GameTimer.
        /// </summary>
        private readonly MyGameTimer m_gameTimer = new MyGameTimer();
        private MyGameRenderComponent m_renderComponent;
        private MyRenderer m_currentRenderer;
        /// <summary>
        /// Holds the back buffer size last sent to the render thread; Present compares it with the
        /// window's current client size to detect a resize.
        /// </summary>
        private MyRenderDeviceSettings m_currentSettings;
        private DocumentWindow m_renderWindow;

        public MyGameTimer GameTimer
        {
            get { return m_gameTimer; }
        }

        private const string m_usedFontName = "white_shadow";

        /// <summary>
        /// Returns true if setup completes or had already completed, and false when the settings or
        /// window are null. It throws if the calling assembly's directory cannot be determined. A
        /// repeated call returns true at once and ignores its arguments.
        /// </summary>
        public bool Init(DocumentWindow renderWindow, ModelViewerSettings modelViewerSettings,
            MyVisualSettingsDefinition visualSettingsDef, string shadersBasePath)
        {
            using (m_lock.AcquireExclusiveUsing())
            {
                if (m_initialized)
                {
                    return true;
                }

                if (modelViewerSettings == null || renderWindow == null)
                {
                    return false;
                }

                // Havok is initialized only when the current thread has not already been
                // initialized.
                if (!Havok.HkBaseSystem.IsThreadInitialized)
                {
                    Havok.HkBaseSystem.Init(16777216, null, false);
                }

                // The calling assembly's location decides where the log file is written.
                var applicationDir = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);

                if (applicationDir == null)
                {
                    throw new Exception("Cannot determine directory name.");
                }

                var logFilePath = Path.Combine(applicationDir, "ModelViewerTool.log");

                m_log = new MyLog(false);
                m_log.Init(logFilePath, new StringBuilder());
                // Replaces the global default log so that engine code writes into this file.
                MyLog.Default = m_log;

                MyFileSystem.Init(modelViewerSettings.PluginSettings.GameContentPath, applicationDir, "", shadersBasePath);
                MyFileSystem.InitUserSpecific(null, "");

                MyRenderProxy.Initialize(new MyDX11Render());
                m_currentRenderer = MyRenderer.DX11;

                m_renderComponent = new MyGameRenderComponent();

                // The back buffer starts at the window's client size, so an 800x600 client area
                // gives an 800x600 buffer.
                var settings = new MyRenderDeviceSettings();
                settings.AdapterOrdinal = 0;
                settings.BackBufferWidth = renderWindow.ClientSize.Width;
                settings.BackBufferHeight = renderWindow.ClientSize.Height;
                settings.WindowMode = MyWindowModeEnum.Window;
                settings.VSync = false;
                m_currentSettings = settings;

                MyRenderProxy.SwitchRenderSettings(new MyRenderSettings1
                {
                    ShadowQuality = MyShadowsQuality.HIGH,
                    TextureQuality = MyTextureQuality.HIGH,
                    AnisotropicFiltering = MyTextureAnisoFiltering.ANISO_8,
                    AntialiasingMode = MyAntialiasingMode.FXAA,
                    HqDepth = true,
                    VoxelShaderQuality = MyRenderQualityEnum.HIGH,
                    AlphaMaskedShaderQuality = MyRenderQualityEnum.HIGH,
                    AtmosphereShaderQuality = MyRenderQualityEnum.HIGH
                });
                MyRenderProxy.SwitchPostprocessSettings(ref visualSettingsDef.PostProcessSettings);
                MyRenderProxy.UpdateShadowsSettings(visualSettingsDef.ShadowSettings);

                var renderWindowWrapper = new MyRenderWindow
                {
                    Control = Control.FromHandle(renderWindow.Handle),
                    TopLevelForm = (Form)renderWindow.TopLevelControl
                };
                // The render thread starts here, using the window wrapper and the initial device
                // settings.
                m_renderComponent.StartSync(m_gameTimer, renderWindowWrapper, settings,
                    MyRenderQualityEnum.EXTREME, 120);

                m_renderWindow = renderWindow;

                // Must be set before SetRenderEnvironment is called, because that method returns
                // early while the flag is false.
                m_initialized = true;

                SetRenderEnvironment(modelViewerSettings, visualSettingsDef);

                // Loads Fonts/white_shadow/FontDataPA.xml from the game content path and registers
                // it as a debug font.
                CreateFont(modelViewerSettings.PluginSettings.GameContentPath, m_usedFontName, true);

                return true;
            }
        }

        /// <summary>
        /// Disposes the device, closes and clears the log and resets the file system. The render
        /// component is stopped separately through Stop.
        /// </summary>
        public void Destroy()
        {
            using (m_lock.AcquireExclusiveUsing())
            {
                if (!m_initialized)
                {
                    return;
                }

                MyRenderProxy.DisposeDevice();

                m_log.Close();
                m_log = null;
                MyLog.Default = null;
                MyFileSystem.Reset();

                m_initialized = false;
            }
        }

        public bool IsInitialized()
        {
            return m_initialized;
        }

        /// <summary>
        /// Merges the plugin's sun and ambient values into the visual definition's environment
        /// light and sends the result to the renderer. It does nothing before Init has completed.
        /// </summary>
        public void SetRenderEnvironment(ModelViewerSettings modelViewerSettings, MyVisualSettingsDefinition visualSettingsDef)
        {
            if (!IsInitialized())
            {
                return;
            }

            MyEnvironmentLightData environmentLight = visualSettingsDef.SunProperties.EnvironmentLight;
            // The sun color is converted to linear RGB before it is scaled, so an intensity of 2
            // doubles each linear channel.
            environmentLight.SunColorRaw = modelViewerSettings.PluginSettings.SunColor.ToVector3().ToLinearRGB() * modelViewerSettings.PluginSettings.SunIntensity;
            // The direction is normalized, so only its orientation matters.
            environmentLight.SunLightDirection = Vector3.Normalize(modelViewerSettings.PluginSettings.SunDirection);
            environmentLight.SunDiffuseFactor = modelViewerSettings.PluginSettings.SunDiffuseFactor;
            environmentLight.SunGlossFactor = modelViewerSettings.PluginSettings.SunGlossFactor;
            environmentLight.AmbientDiffuseFactor = modelViewerSettings.PluginSettings.AmbientDiffuseFactor;
            environmentLight.AmbientSpecularFactor = modelViewerSettings.PluginSettings.AmbientSpecularFactor;
            environmentLight.AmbientForwardPass = modelViewerSettings.PluginSettings.AmbientForwardPass;

            MyEnvironmentData myEnvironmentData = new MyEnvironmentData
            {
                EnvironmentLight = environmentLight,
                EnvMapResolution = 512,
                EnvMapFilteredResolution = 256,
                EnvironmentProbe = visualSettingsDef.SunProperties.EnvironmentProbe,
                Skybox = modelViewerSettings.PluginSettings.BackgroundTexture,
                SkyboxOrientation = Quaternion.Zero
            };
            MyRenderProxy.UpdateRenderEnvironment(ref myEnvironmentData, false);
        }

        /// <summary>
        /// Does nothing until the render component has a render thread.
        /// </summary>
        public void Present()
        {
            if (m_renderComponent.RenderThread != null)
            {
                // The settings are switched only when the size has changed and both dimensions are
                // positive. A zero-sized client area, such as a collapsed window, keeps the old
                // size, and the check runs again on the next call.
                if (m_currentSettings.BackBufferWidth != m_renderWindow.ClientSize.Width ||
                    m_currentSettings.BackBufferHeight != m_renderWindow.ClientSize.Height)
                {
                    if (m_renderWindow.ClientSize.Height > 0 && m_renderWindow.ClientSize.Width > 0)
                    {
                        m_currentSettings.BackBufferWidth = m_renderWindow.ClientSize.Width;
                        m_currentSettings.BackBufferHeight = m_renderWindow.ClientSize.Height;
                        m_renderComponent.RenderThread.SwitchSettings(m_currentSettings);
                    }
                }
                // Exactly one synchronous render tick runs per call, whether or not a resize
                // happened.
                m_renderComponent.RenderThread.TickSync();
            }
        }

        /// <summary>
        /// Has no effect if Init never created the render component.
        /// </summary>
        public void Stop()
        {
            if (m_renderComponent != null)
            {
                m_renderComponent.Stop();
            }
        }

        /// <summary>
        /// The font path is built as contentPath/Fonts/fontName/FontDataPA.xml and registered with
        /// the render proxy under id 0.
        /// </summary>
        private void CreateFont(string contentPath, string fontName, bool isDebugFont = false)
        {
            var fontDir = Path.Combine(contentPath, "Fonts", fontName);
            var path = Path.Combine(fontDir, "FontDataPA.xml");
            var font = new MyFont(path, 1);
            MyRenderProxy.CreateFont(0, path, isDebugFont, null, null);
        }
    }
}
