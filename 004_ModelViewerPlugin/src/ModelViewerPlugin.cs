/*
 * Hosts an interactive 3D model viewer inside the editor. Init loads the saved settings from the
 * user profile and the environment definitions, then derives the sun orientation. CreateWindows
 * builds the ribbon buttons and the docked windows, and starts the render view. Update runs once
 * per frame: it moves the spectator camera, reloads a changed model, draws the scene and the debug
 * overlay, and presents the frame. LoadModel imports a model file and fills the shared model data,
 * bounding box and render entity, then points the file watcher at that file. The watcher's handler
 * only sets m_needsRefresh, and the next Update acts on it, so these two methods work through that
 * shared flag.
 */
namespace ModelViewerPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Havok;
    using global::ModelViewerPlugin.RenderView;
    using Telerik.WinControls;
    using Telerik.WinControls.UI;
    using Telerik.WinControls.UI.Docking;
    using VRage;
    using VRage.Game;
    using VRage.Game.ObjectBuilder;
    using VRage.Library.Utils;
    using VRage.Utils;
    using VRageEditor;
    using VRageEditor.Managers.Logger;
    using VRageMath;
    using VRageRender;
    using VRageRender.Import;
    using Color = VRageMath.Color;
    using CullingOptions = VRageRender.CullingOptions;
    using MyMeshDrawTechnique = VRageRender.Import.MyMeshDrawTechnique;
    using RenderFlags = VRageRender.RenderFlags;

    /// <summary>
    /// Editor plugin that also implements IDisposable. Dispose stops the file watcher, writes
    /// settings.xml and releases the render view, so it must run after the editor no longer calls
    /// Update.
    /// </summary>
    public class ModelViewerPlugin : IVRageEditorPlugin, IDisposable
    {
        /// <summary>
        /// Raised at the end of a LoadModel call that got past the import, with the model path and
        /// the shared importer that still holds that model's tag data.
        /// </summary>
        public delegate void OnModelLoadedDelegate(string assetName, MyModelImporter importer);

        public event OnModelLoadedDelegate OnModelLoaded;

        #region Class members
        /// <summary>
        /// Static, so every instance shares one importer. Each LoadModel overwrites its data, and
        /// OnModelLoaded subscribers read it straight afterwards.
        /// </summary>
        private static MyModelImporter m_importer = new MyModelImporter();
        private DocumentWindow m_renderWindow;
        private ILogManager m_logManager;

        /// <summary>
        /// Replaced wholesale when DeserializeData reads settings.xml. The UI windows and the
        /// per-frame environment setup hold or read parts of this object.
        /// </summary>
        private ModelViewerSettings m_modelViewerSettings = new ModelViewerSettings();
        private readonly MyEngineRenderView m_renderView = new MyEngineRenderView();
        private readonly MyMwmDebugDraw m_debugDraw = new MyMwmDebugDraw();
        /// <summary>
        /// Used for both reading and writing settings.xml, so the saved file always round-trips
        /// through the same ModelViewerSettings shape.
        /// </summary>
        private readonly XmlSerializer m_settingsSerializer = new XmlSerializer(typeof(ModelViewerSettings));
        /// <summary>
        /// Replaced with a fresh collection on each model import. DisposeGame and InitRagdollModel
        /// dispose its ragdoll before it is dropped.
        /// </summary>
        private MyMwmDataCollection m_currentModelData = new MyMwmDataCollection();

        /// <summary>
        /// Orientation of the sun. Its Forward vector is written back into
        /// PluginSettings.SunDirection whenever the user rotates the sun with the mouse.
        /// </summary>
        private Matrix m_sunMatrix;

        public MatrixD SpectatorViewMatrix { get { return m_spectator.GetViewMatrix(); } }
        public DocumentWindow RenderWindow { get { return m_renderWindow; } }

        /// <summary>
        /// uint.MaxValue is the sentinel for "no render entity exists". LoadModel, HideModel and
        /// ShowModel test it before touching the render proxy.
        /// </summary>
        private uint m_renderEntityId = uint.MaxValue;

        /// <summary>
        /// Set to identity on each load. Its translation is the base point that ResetSpectator
        /// frames the camera around.
        /// </summary>
        private MatrixD m_modelWorldMatrix = MatrixD.Identity;
        private MySpectator m_spectator = new MySpectator();

        private string DataSettingsPath { get { return Path.Combine(m_userPath, "settings.xml"); } }
        public string PluginContentPath { get { return m_pluginContentPath; } }
        /// <summary>
        /// Evaluated on every access, so it follows GameContentPath. InitGame may replace
        /// GameContentPath later than DeserializeData reads this path.
        /// </summary>
        private string EnvironmentSettingsPath { get { return Path.Combine(m_modelViewerSettings.PluginSettings.GameContentPath, "Data\\Environment.sbc"); } }

        /// <summary>
        /// Each component is -1, 0 or 1, set by the key handlers. UpdateKeyboardMovement applies it
        /// once per frame while any component is non-zero.
        /// </summary>
        private Vector3 m_currentMovementVector;
        /// <summary>
        /// Default cube of edge 5 centred on the origin, from (-2.5,-2.5,-2.5) to (2.5,2.5,2.5). An
        /// empty model falls back to this same cube.
        /// </summary>
        private BoundingBoxD m_boundingBox = new BoundingBoxD(-new Vector3D(m_defaultBoxSize * 0.5f), new Vector3D(m_defaultBoxSize * 0.5f));
        private const float m_defaultBoxSize = 5f;

        /// <summary>
        /// Watches only the last loaded file. LoadModel sets its path and filter and arms it; the
        /// Changed handler disarms it again after the first event.
        /// </summary>
        private readonly FileSystemWatcher m_fileSystemWatcher = new FileSystemWatcher();
        /// <summary>
        /// Set by the watcher handler and cleared by Update after the reload succeeds, so a change
        /// is acted on during a frame rather than inside the watcher callback.
        /// </summary>
        private bool m_needsRefresh;

        public string LastLoadedModel { get { return m_lastLoadedModel; } }

        public ModelViewerSettings ModelViewerSettings { get { return m_modelViewerSettings; } }
        public Matrix ModelWorldMatrix { get { return (Matrix)m_modelWorldMatrix; } }

        private MyModelProperties m_modelProperties;

        /// <summary>
        /// Toggles event raising directly. LoadModel re-enables it on every load regardless of this
        /// setting.
        /// </summary>
        public bool EnableFileWatcher
        {
            get { return m_fileSystemWatcher.EnableRaisingEvents; }
            set { m_fileSystemWatcher.EnableRaisingEvents = value; }
        }
        private WindowModelProperties m_modelPropertiesControl;
        private WindowRenderSettings m_renderSettingsControl;
        private MyRenderSettingsProperties m_renderSettings;
        private MyDefinitionManagerSimple m_definitionManager;
        private MyVisualSettingsDefinition m_visualSettingsDefinition;
        /// <summary>
        /// Cursor position from the previous mouse event while the window holds capture. Drag
        /// handling turns it into a per-event pixel delta.
        /// </summary>
        private Point m_lastMousePoint;
        /// <summary>
        /// Empty or null means no model. ResetSpectator picks its default framing from this, and
        /// Update and the Refresh button skip reloading when it is empty.
        /// </summary>
        private string m_lastLoadedModel;
        private string m_pluginContentPath;
        private string m_userPath;

        /// <summary>
        /// Elapsed render time captured at the end of the last frame that completed without an
        /// exception.
        /// </summary>
        private MyTimeSpan m_lastFrameTime;

        #endregion

        #region Public members
        /// <summary>
        /// Order matters here. The definition manager and m_userPath must exist before
        /// DeserializeData, because that method loads definitions and builds DataSettingsPath from
        /// the profile folder. Always returns true.
        /// </summary>
        public bool Init(IVRageEditor editor)
        {
            MyGlobalTypeMetadata.Static.Init(true);
            m_definitionManager = new MyDefinitionManagerSimple();

            m_logManager = editor.LogManager;
            m_pluginContentPath = Path.Combine(editor.PluginsPath, "ModelViewer", "Content");
            m_userPath = Path.Combine(editor.ProfilePath, "ModelViewer");
            // Creating an existing directory is a no-op, so repeated starts keep the earlier
            // settings.xml.
            Directory.CreateDirectory(m_userPath);

            DeserializeData();

            // Only creation-time, write and size changes raise Changed. The handler is attached
            // once here, while the watched path and filter are set per model in LoadModel.
            m_fileSystemWatcher.NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.LastWrite | NotifyFilters.Size; ;
            m_fileSystemWatcher.Changed += m_fileSystemWatcher_Changed;

            // A NaN/infinite or zero sun direction cannot produce a rotation, so it is replaced
            // with the plugin's default direction before the matrix is built.
            if (!m_modelViewerSettings.PluginSettings.SunDirection.IsValid() || m_modelViewerSettings.PluginSettings.SunDirection == Vector3.Zero)
            {
                m_modelViewerSettings.PluginSettings.SunDirection = PluginSettings.DefaultSunDirection;
            }
            // When the sun direction is parallel to Up, their cross product is near zero and no
            // matrix can be built from that direction and Up, so identity is used instead.
            // Example: direction (0,-1,0) crossed with (0,1,0) gives length squared 0, which is
            // below 0.00001, so the result is Identity.
            m_sunMatrix = Vector3D.Cross(m_modelViewerSettings.PluginSettings.SunDirection, Vector3.Up).LengthSquared() > 0.00001f ? Matrix.CreateFromDir(m_modelViewerSettings.PluginSettings.SunDirection, Vector3.Up) : Matrix.Identity;

            return true;
        }

        /// <summary>
        /// Stops the watcher first, so no change event arrives during shutdown. Then it saves
        /// settings and releases the ragdoll and the render view.
        /// </summary>
        public void Dispose()
        {
            m_fileSystemWatcher.EnableRaisingEvents = false;
            SerializeData();
            DisposeGame();
        }

        /// <summary>
        /// Any exception while reading settings.xml or loading the environment definitions is
        /// swallowed. The plugin then keeps whatever state it had reached, and the checks after the
        /// try supply defaults.
        /// </summary>
        private void DeserializeData()
        {
            try
            {
                // Without a settings file, the default ModelViewerSettings created in the field
                // initializer stays in use.
                if (File.Exists(DataSettingsPath))
                {
                    using (var file = new FileStream(DataSettingsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        m_modelViewerSettings = (ModelViewerSettings)m_settingsSerializer.Deserialize(file);
                    }
                }

                // Registered before LoadDefinitions so the definition load below uses it.
                m_definitionManager.AddDefinitionOverride(typeof(MyVisualSettingsDefinition), "EnvironmentDefinition");
                //Load environment
                m_definitionManager.LoadDefinitions(EnvironmentSettingsPath);
                // Looks up the definition whose id is "Default". If it is missing, or the load
                // throws, the field stays null and the fallback below creates an empty definition.
                m_visualSettingsDefinition = m_definitionManager.GetDefinition<MyVisualSettingsDefinition>(MyStringHash.GetOrCompute("Default"));
            }
            catch
            {
            }
            if (m_visualSettingsDefinition == null)
            {
                m_visualSettingsDefinition = new MyVisualSettingsDefinition();
            }
            else
            {
                // Only a loaded environment definition is merged into the plugin settings. The
                // empty fallback definition is used as is.
                m_modelViewerSettings.PluginSettings.MergeSettings(m_visualSettingsDefinition);
            }

            // Keeps m_modelViewerSettings non-null for every later caller.
            if (m_modelViewerSettings == null)
            {
                m_modelViewerSettings = new ModelViewerSettings();
            }
        }

        /// <summary>
        /// Overwrites settings.xml in the profile folder. Write failures are ignored so that
        /// Dispose still goes on to release the render view.
        /// </summary>
        private void SerializeData()
        {
            try
            {
                using (TextWriter tw = new StreamWriter(DataSettingsPath))
                {
                    m_settingsSerializer.Serialize(tw, m_modelViewerSettings);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds each window by name in the dock, which restores saved layouts, and builds only the
        /// ones that are missing. The render view starts at once for a new or visible render
        /// window. For a hidden one it waits for DockWindowAdded or ShowWindow. outRibbonTabs stays
        /// null when no ribbon is passed.
        /// </summary>
        public void CreateWindows(RadDock dock, RadRibbonBar ribbon, out List<DockWindow> outWindows, out List<RibbonTab> outRibbonTabs)
        {
            const string windowName = "ModelViewer";

            // Create ribbon tabs if ribbon exist
            outRibbonTabs = null;
            if (ribbon != null)
            {
                // Create tab
                var ribbonTab = ribbon.CommandTabs["modelRibbonTab"] as RibbonTab;
                // An existing tab named modelRibbonTab is reused, so a second call adds groups to
                // it rather than another tab.
                if (ribbonTab == null)
                {
                    ribbonTab = new RibbonTab();
                    ribbonTab.Name = "modelRibbonTab";
                    ribbonTab.Text = "Model";
                    ribbonTab.Visibility = Telerik.WinControls.ElementVisibility.Visible;
                    ribbon.CommandTabs.AddRange(new RadItem[] { ribbonTab });
                }

                // Create group
                var ribbonBarGroup = new RadRibbonBarGroup();
                ribbonBarGroup.Name = "modelRibbonBarGroup";
                ribbonBarGroup.Text = "Model";
                ribbonBarGroup.Visibility = Telerik.WinControls.ElementVisibility.Visible;
                ribbonBarGroup.ZIndex = 10;
                ribbonTab.Items.AddRange(new RadItem[] { ribbonBarGroup });

                // Create load button
                var loadModelButton = new RadButtonElement();
                loadModelButton.Name = "loadModelButton";
                loadModelButton.Text = "Load";
                // Each button image is read from the plugin content folder. Image.FromFile throws
                // when the file is absent, which aborts window creation.
                loadModelButton.Image = Image.FromFile(Path.Combine(m_pluginContentPath, "load.png"));
                loadModelButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                loadModelButton.TextAlignment = System.Drawing.ContentAlignment.BottomCenter;
                loadModelButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
                ribbonBarGroup.Items.AddRange(new RadItem[] { loadModelButton });
                loadModelButton.Click += loadButton_Click;


                // Create refresh button
                var refreshButton = new RadButtonElement();
                refreshButton.Name = "refreshModelButton";
                refreshButton.Text = "Refresh";
                refreshButton.Image = Image.FromFile(Path.Combine(m_pluginContentPath, "refresh.png"));
                refreshButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                refreshButton.TextAlignment = System.Drawing.ContentAlignment.BottomCenter;
                refreshButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
                ribbonBarGroup.Items.AddRange(new RadItem[] { refreshButton });
                refreshButton.Click += refreshButton_Click;

                


                // Create reload shaders button
                var reloadShadersButton = new RadButtonElement();
                reloadShadersButton.Name = "reloadShadersButton";
                reloadShadersButton.Text = "Reload Shaders";
                reloadShadersButton.Image = Image.FromFile(Path.Combine(m_pluginContentPath, "reloadShaders.png"));
                reloadShadersButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                reloadShadersButton.TextAlignment = System.Drawing.ContentAlignment.BottomCenter;
                reloadShadersButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
                ribbonBarGroup.Items.AddRange(new RadItem[] { reloadShadersButton });
                reloadShadersButton.Click += reloadShadersButton_Click;


                // Create group
                var viewBarGroup = new RadRibbonBarGroup();
                viewBarGroup.Name = "viewRibbonBarGroup";
                viewBarGroup.Text = "Spectator";
                viewBarGroup.Visibility = Telerik.WinControls.ElementVisibility.Visible;
                viewBarGroup.ZIndex = 10;
                ribbonTab.Items.AddRange(new RadItem[] { viewBarGroup });


                // Create spectator reset button
                var resetSpectatorButton = new RadButtonElement();
                resetSpectatorButton.Name = "resetSpectatorButton";
                resetSpectatorButton.Text = "Reset";
                resetSpectatorButton.Image = Image.FromFile(Path.Combine(m_pluginContentPath, "reset.png"));
                resetSpectatorButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
                resetSpectatorButton.TextAlignment = System.Drawing.ContentAlignment.BottomCenter;
                resetSpectatorButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
                viewBarGroup.Items.AddRange(new RadItem[] { resetSpectatorButton });
                resetSpectatorButton.Click += resetSpectatorButton_Click;

                outRibbonTabs = new List<RibbonTab> { ribbonTab };
            }

            // Try find existing window
            m_renderWindow = dock.DockWindows.FirstOrDefault(x => x.Name == windowName) as DocumentWindow;
            if (m_renderWindow == null)
            {
                // Create new window
                m_renderWindow = new DocumentWindow();
                m_renderWindow.Name = windowName;
                m_renderWindow.PreviousDockState = DockState.Docked;
                m_renderWindow.Size = new Size(986, 708);
                m_renderWindow.Text = "Model viewer";
                dock.AddDocument(m_renderWindow);
                InitGame(m_renderWindow);
            }
            else
            {
                m_renderWindow.Name = windowName;
                m_renderWindow.PreviousDockState = DockState.Docked;
                m_renderWindow.Size = new Size(986, 708);
                m_renderWindow.Text = "Model viewer";

                // A restored but hidden render window is kept hidden, and the render view is not
                // initialised until the window is shown.
                if (!m_renderWindow.Visible)
                {
                    m_renderWindow.Hide();
                }
                else
                {
                    InitGame(m_renderWindow);     
                }
            }

            // InitGame returns early once the render view is initialised, so re-adding the window
            // repeatedly does no harm.
            dock.DockWindowAdded += (sender, e) =>
            {
                if (e.DockWindow == m_renderWindow)
                {
                    InitGame(m_renderWindow);
                }
            };

            dock.DockWindowClosed += dock_DockWindowClosed;
            m_renderWindow.Disposed += m_renderWindow_Disposed;
            m_renderWindow.MouseDown += m_renderWindow_MouseDown;
            m_renderWindow.MouseUp += m_renderWindow_MouseUp;
            m_renderWindow.MouseMove += m_renderWindow_MouseMove;
            // Wheel events are taken from the top-level control. The handler then checks that the
            // cursor is over the render window before acting.
            if (m_renderWindow.TopLevelControl != null)
            {
                m_renderWindow.TopLevelControl.MouseWheel += TopLevelControl_MouseWheel;
            }
            m_renderWindow.DragDrop += m_renderWindow_DragDrop;
            m_renderWindow.DragOver += m_renderWindow_DragOver;
            m_renderWindow.AllowDrop = true;
            m_renderWindow.KeyDown += m_renderWindow_KeyDown;
            m_renderWindow.KeyUp += m_renderWindow_KeyUp; 

            // Create debug draw window
            var modelDebugDrawWindowName = "ModelDebugDrawWindow";
            DockWindow modelDebugDraw = dock.DockWindows.FirstOrDefault(x => x.Name == modelDebugDrawWindowName);
            // A new control is built on every call. A restored host window gets it via LoadContent
            // instead of a new HostWindow.
            var modelDebugDrawControl = new WindowModelDebugDraw();
            if (modelDebugDraw == null)
            {
                modelDebugDraw = new HostWindow(modelDebugDrawControl);
                modelDebugDraw.Name = modelDebugDrawWindowName;
                dock.AddDocument(modelDebugDraw);
            }
            else
            {
                ((HostWindow)modelDebugDraw).LoadContent(modelDebugDrawControl);
            }
            modelDebugDraw.Text = "Model debug draw";
            // The debug draw control edits the same DebugDraw object that Update passes to
            // m_debugDraw each frame, so changes show on the next frame.
            modelDebugDrawControl.ShowObject(m_modelViewerSettings.DebugDraw);


            // Model picker window
            var modelPickerWindowName = "ModelPickerWindow";
            DockWindow modelPickerWindow = dock.DockWindows.FirstOrDefault(x => x.Name == modelPickerWindowName);
            var modelPicker = new WindowModelViewerPicker();
            if (modelPickerWindow == null)
            {
                modelPickerWindow = new HostWindow(modelPicker);
                modelPickerWindow.Name = modelPickerWindowName;
                dock.AddDocument(modelPickerWindow);
            }
            else
            {
                ((HostWindow)modelPickerWindow).LoadContent(modelPicker);
            }

            // The picker gets a reference to this plugin.
            modelPicker.Init(this);
            modelPickerWindow.Text = "Model picker";


            // Model properties window
            var modelPropertiesWindowName = "ModelPropertiesWindow";
            DockWindow modelPropertiesWindow = dock.DockWindows.FirstOrDefault(x => x.Name == modelPropertiesWindowName);
            m_modelPropertiesControl = new WindowModelProperties();
            if (modelPropertiesWindow == null)
            {
                modelPropertiesWindow = new HostWindow(m_modelPropertiesControl);
                modelPropertiesWindow.Name = modelPropertiesWindowName;
                dock.AddDocument(modelPropertiesWindow);
            }
            else
            {
                // If the restored host cannot take the new control, that window is removed and a
                // fresh host with a fresh control is docked.
                try
                {
                    ((HostWindow)modelPropertiesWindow).LoadContent(m_modelPropertiesControl);
                }
                catch
                {
                    dock.RemoveWindow(modelPropertiesWindow);
                    m_modelPropertiesControl = new WindowModelProperties();
                    modelPropertiesWindow = new HostWindow(m_modelPropertiesControl);
                    dock.AddDocument(modelPropertiesWindow);
                }
            }

            modelPropertiesWindow.Text = "Model properties";


            // Model render settings window
            var renderSettingsWindowName = "RenderSettingsWindow";
            DockWindow renderSettingsWindow = dock.DockWindows.FirstOrDefault(x => x.Name == renderSettingsWindowName);
            m_renderSettingsControl = new WindowRenderSettings();
            if (renderSettingsWindow == null)
            {
                renderSettingsWindow = new HostWindow(m_renderSettingsControl);
                renderSettingsWindow.Name = renderSettingsWindowName;
                dock.AddDocument(renderSettingsWindow);
            }
            else
            {
                try
                {
                    ((HostWindow)renderSettingsWindow).LoadContent(m_renderSettingsControl);
                }
                catch
                {
                    dock.RemoveWindow(renderSettingsWindow);
                    m_renderSettingsControl = new WindowRenderSettings();
                    renderSettingsWindow = new HostWindow(m_renderSettingsControl);
                    dock.AddDocument(renderSettingsWindow);
                }
            }

            renderSettingsWindow.Text = "Render settings";
            // Wraps the render proxy's global Settings object for display in the render settings
            // window.
            m_renderSettings = new MyRenderSettingsProperties(MyRenderProxy.Settings);
            if (m_renderSettingsControl != null)
            {
                m_renderSettingsControl.ShowObject(m_renderSettings);
            }

            // Returned to the editor in this order: render, debug draw, picker, properties, render
            // settings.
            outWindows = new List<DockWindow>() { m_renderWindow, modelDebugDraw, modelPickerWindow, modelPropertiesWindow, renderSettingsWindow };
        }

        /// <summary>
        /// Never blocks the editor from closing.
        /// </summary>
        public bool Closing()
        {
            return true;
        }

        /// <summary>
        /// Each key sets one axis of the movement vector. Opposite keys share an axis, so the most
        /// recent press wins. Example: hold W (Z=-1) then press S, and Z becomes 1.
        /// </summary>
        private void m_renderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {

                case Keys.W:
                    m_currentMovementVector.Z = -1f;
                    break;

                case Keys.S:
                    m_currentMovementVector.Z = 1f;
                    break;

                case Keys.A:
                    m_currentMovementVector.X = -1f;
                    break;

                case Keys.D:
                    m_currentMovementVector.X = 1f;
                    break;

                case Keys.C:
                    m_currentMovementVector.Y = -1f;
                    break;

                case Keys.F:
                    m_currentMovementVector.Y = 1f;
                    break;
            }
        }

        /// <summary>
        /// Releasing either key of a pair zeroes the whole axis. Example: hold W, press and release
        /// S, and Z is 0 even though W is still down.
        /// </summary>
        private void m_renderWindow_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {

                case Keys.W:
                    m_currentMovementVector.Z = 0f;
                    break;

                case Keys.S:
                    m_currentMovementVector.Z = 0f;
                    break;

                case Keys.A:
                    m_currentMovementVector.X = 0f;
                    break;

                case Keys.D:
                    m_currentMovementVector.X = 0f;
                    break;

                case Keys.C:
                    m_currentMovementVector.Y = 0f;
                    break;

                case Keys.F:
                    m_currentMovementVector.Y = 0f;
                    break;
            }
        }

        /// <summary>
        /// The ragdoll is nulled after disposal, so a second call, for instance from Dispose after
        /// the window's Disposed event, does not dispose it again.
        /// </summary>
        public void DisposeGame()
        {
            // If the model has a ragdoll, clean it.
            if (m_currentModelData.Ragdoll != null)
            {
                m_currentModelData.Ragdoll.Dispose();
                m_currentModelData.Ragdoll = null;
            }
            m_renderView.Destroy();
        }

        /// <summary>
        /// Tears down the render view when the render window's control is disposed.
        /// </summary>
        void m_renderWindow_Disposed(object sender, EventArgs e)
        {
            DisposeGame();
        }

        /// <summary>
        /// Fires for any dock window closing, not just the render window. It clears the model path,
        /// so ResetSpectator uses default framing and Refresh does nothing until the next load.
        /// </summary>
        void dock_DockWindowClosed(object sender, DockWindowEventArgs e)
        {
            m_lastLoadedModel = "";
        }

        /// <summary>
        /// Idempotent once the render view is initialised. An empty or missing content path is
        /// replaced by the plugin content path, and settings.xml saves that choice. Render view
        /// errors go to the editor log and are rethrown, so the outer catch adds the game log entry
        /// and the dialog. The spectator is reset only on success.
        /// </summary>
        public void InitGame(DocumentWindow renderWindow)
        {
            if (m_renderView.IsInitialized())
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(m_modelViewerSettings.PluginSettings.GameContentPath) ||
                    !Directory.Exists(m_modelViewerSettings.PluginSettings.GameContentPath))
                {
                    m_modelViewerSettings.PluginSettings.GameContentPath = m_pluginContentPath;
                }
                try
                {
                    m_renderView.Init(renderWindow, m_modelViewerSettings, m_visualSettingsDefinition, PluginContentPath);
                }
                catch (Exception e)
                {
                    m_logManager.AddLog(e.Message, LogSeverity.Error);
                    throw;
                }
                ResetSpectator();
            }
            catch (Exception e)
            {
                MyLog.Default.WriteLine("! ERROR ! Couldn't start game!");
                MyLog.Default.WriteLine("       Game content path: " + m_modelViewerSettings.PluginSettings.GameContentPath);
                MyLog.Default.WriteLine("       Error message: " + e.Message);
                MessageBox.Show("The game couldn't get started. Please check your game content path in settings and read readme.txt. Error is being reported in the log.");
            }
        }

        private void ResetSpectator()
        {
            // The camera is placed relative to the model's world translation. That translation is
            // the origin after any load, because LoadModel sets an identity world matrix.
            Vector3D modelCenter = m_modelWorldMatrix.Translation;
            if (string.IsNullOrEmpty(m_lastLoadedModel))
            {
                // With no model, a fixed offset is used. Example: centre (0,0,0) puts the camera
                // at (0,5,20) looking at the origin.
                m_spectator.Position = modelCenter + new Vector3D(0, 5, 20);
                m_spectator.Target = modelCenter;
            }
            else
            {
                // With a model, the offset scales with the bounding box. Example: the default
                // 5-unit cube gives the position (0,5,25) and the target (0,0,0). A box 2 high and
                // 4 deep gives (0,2,20).
                m_spectator.Position = modelCenter + new Vector3D(0, m_boundingBox.Size.Y, m_boundingBox.Size.Z * 5);
                m_spectator.Target = modelCenter + m_boundingBox.Center;
            }
            m_spectator.SpectatorCameraMovement = MySpectatorCameraMovementEnum.UserInput;
            // Recomputes the orientation from the position and target just set, so the new framing
            // takes effect before the next view matrix is read.
            m_spectator.UpdateOrientation();
        }

        /// <summary>
        /// Per-frame entry point. It does nothing while the window is missing, hidden or
        /// uninitialised. The order between BeforeUpdate and AfterUpdate is fixed: pending reload,
        /// camera movement, camera matrices, environment, render settings, scene draw, debug draw,
        /// then Present.
        /// </summary>
        public void Update()
        {
            try
            {
                if (m_renderWindow == null || !m_renderWindow.Visible || !m_renderView.IsInitialized())
                {
                    return;
                }

                MyRenderProxy.BeforeUpdate();

                // A pending reload waits until the file can be opened exclusively. A file still
                // being written is therefore retried on later frames, and the flag stays set until
                // the reload runs.
                if (m_needsRefresh && !string.IsNullOrEmpty(m_lastLoadedModel) && !IsFileLocked(new FileInfo(m_lastLoadedModel)))
                {
                    // Keeps the current camera so the user's view survives an automatic reload.
                    LoadModel(m_lastLoadedModel, false);
                    m_needsRefresh = false;
                }

                UpdateKeyboardMovement();

                // Get elapsed time
                MyTimeSpan renderElapsedTime = m_renderView.GameTimer.Elapsed;

                // Get view matrix form render spectator
                MatrixD viewMatrix = m_spectator.GetViewMatrix();

                // Set up camera matrices
                Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60.0f), (float)m_renderWindow.Width / (float)m_renderWindow.Height, 0.1f, 10000f);
                // Sets the camera from the spectator's view matrix and position for this frame,
                // with a 60° field of view.
                MyRenderProxy.SetCameraViewMatrix(viewMatrix, projectionMatrix, projectionMatrix, MathHelper.ToRadians(60.0f), MathHelper.ToRadians(60.0f), 0.1f, 30000f, 100000.0f, m_spectator.Position, 0.0f, 0.0f, 1); 
                
                m_renderView.SetRenderEnvironment(m_modelViewerSettings, m_visualSettingsDefinition);

                // Apply changes in render settings
                if (MyRenderProxy.SettingsDirty)
                {
                    // Render settings changes are applied only when the proxy reports them dirty.
                    MyRenderProxy.SwitchRenderSettings(MyRenderProxy.Settings);
                }

                // Start render
                MyRenderProxy.Draw3DScene();

                // Debug draw
                m_debugDraw.DebugDraw(m_modelViewerSettings, m_renderView.GameTimer.Elapsed, ModelWorldMatrix, m_boundingBox, m_currentModelData);

                // Finish render
                MyRenderProxy.AfterUpdate(renderElapsedTime);

                // Present graphics device
                m_renderView.Present();

                m_lastFrameTime = renderElapsedTime;
            }
            catch (Exception e)
            {
                // Any exception in a frame closes the render window and stops the render view.
                // Errors from stopping are ignored so the user still gets the log entry and the
                // dialog.
                if (m_renderWindow != null)
                {
                    m_renderWindow.Close();
                }

                try
                {
                    m_renderView.Stop();
                }
                catch (Exception)
                {
                }

                // With the window reference gone, later Update calls return at the first check
                // instead of failing again each frame.
                m_renderWindow = null;
                if (MyLog.Default != null)
                {
                    MyLog.Default.WriteLine("ERROR: ModelViewer - Error during update: " + e.Message);
                }
                MessageBox.Show("Draw Update failed. This can be caused by wrong content path. Please check your settings and restart. Message: " + e.Message);
            }
        }

        /// <summary>
        /// Exposes only the PluginSettings part to the editor. Edits there, such as GameContentPath
        /// or AutoRefresh, affect the same object that settings.xml saves.
        /// </summary>
        public object Settings
        {
            get { return m_modelViewerSettings.PluginSettings; }
        }

        /// <summary>
        /// No work is needed when the editor hands control to this plugin.
        /// </summary>
        public void AcquireControl()
        {
        }

        /// <summary>
        /// No work is needed when the editor takes control back from this plugin.
        /// </summary>
        public void ReleaseControl()
        {
        }

        /// <summary>
        /// Re-attaches the wheel handler that HideWindow detached, and restores the render window's
        /// name, size and caption if its control was disposed. Then it starts the render view,
        /// which does nothing if that is already running.
        /// </summary>
        public void ShowWindow(DockWindow window)
        {
            if (window == m_renderWindow)
            {
                if (m_renderWindow.TopLevelControl != null)
                {
                    m_renderWindow.TopLevelControl.MouseWheel += TopLevelControl_MouseWheel;
                }
                if (m_renderWindow.IsDisposed)
                {
                    m_renderWindow.Name = "ModelViewer";
                    m_renderWindow.PreviousDockState = DockState.Docked;
                    m_renderWindow.Size = new Size(986, 708);
                    m_renderWindow.Text = "Model viewer";
                }
                InitGame(window as DocumentWindow);
            }
        }

        /// <summary>
        /// Detaches the wheel handler so hidden windows stop reacting to wheel events from the
        /// top-level control.
        /// </summary>
        public void HideWindow(DockWindow window)
        {
            if (window == m_renderWindow && m_renderWindow.TopLevelControl != null)
            {
               m_renderWindow.TopLevelControl.MouseWheel -= TopLevelControl_MouseWheel;
            }
        }

        /// <summary>
        /// A new load resets the camera, unlike Refresh.
        /// </summary>
        private void loadButton_Click(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "MinerWars models (*.mwm)|*.mwm|All files (*.*)|*.*";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                LoadModel(dlg.FileName);
            }
        }

        /// <summary>
        /// Disposes any existing ragdoll first. Collision bytes are read only when the
        /// HavokCollisionGeometry tag is present.
        /// </summary>
        private void InitRagdollModel(MyModelImporter modelImporter)
        {
            if (m_currentModelData.Ragdoll != null)
            {
                m_currentModelData.Ragdoll.Dispose();
                m_currentModelData.Ragdoll = null;
            }

            var tagData = modelImporter.GetTagData();
            // A model with no HavokCollisionGeometry entry leaves this null.
            var havokData = tagData.ContainsKey("HavokCollisionGeometry") ? (byte[])tagData["HavokCollisionGeometry"] : null;
        }

        /// <summary>
        /// The path is stored before the visibility check, so a load requested while the window is
        /// hidden or uninitialised is remembered but not imported. A failed import shows an error
        /// and returns before any state is replaced, so the previous model, its data and its render
        /// entity stay in place.
        /// </summary>
        public void LoadModel(string modelPath, bool resetSpectator = true)
        {
            var message = $"Loading model {modelPath}";
            m_logManager.AddLog(message);
            m_lastLoadedModel = modelPath;
            if (!m_renderWindow.Visible || !m_renderView.IsInitialized())
            {
                return;
            }

            try
            {
                m_importer.ImportData(modelPath);
            }
            catch
            {
                var failMessage = $"Model load failed";
                MessageBox.Show(failMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_logManager.AddLog(failMessage, LogSeverity.Error);
                return;
            }

            m_currentModelData = new MyMwmDataCollection();
            var tagData = m_importer.GetTagData();
            // Dummies is read with as, so a value of another type becomes null. The other tags are
            // read with direct casts, which throw on a type mismatch.
            m_currentModelData.Dummies = tagData["Dummies"] as Dictionary<string, MyModelDummy>;
            m_currentModelData.Vertices = (VRageMath.PackedVector.HalfVector4[])tagData["Vertices"];
            m_currentModelData.Normals = (VRageMath.PackedVector.Byte4[])tagData["Normals"];
            m_currentModelData.Binormals = (VRageMath.PackedVector.Byte4[])tagData["Binormals"];
            m_currentModelData.Tangents = (VRageMath.PackedVector.Byte4[])tagData["Tangents"];
            m_currentModelData.TexCoords = (VRageMath.PackedVector.HalfVector2[])tagData["TexCoords0"];
            m_currentModelData.MeshParts = (List<MyMeshPartInfo>)tagData["MeshParts"];
            m_currentModelData.ModelBones = (MyModelBone[])tagData["Bones"];
            m_currentModelData.Ragdoll = null;

            if (IsLoadingRagdollEnabled)
            {
                InitRagdollModel(m_importer);
            }

            // Only a model with vertices uses its stored bounding box. A vertex-less model gets
            // the default 5-unit cube, so camera framing and debug draw still have a finite size.
            if (m_currentModelData.Vertices.Length > 0)
            {
                m_boundingBox = (BoundingBox)tagData["BoundingBox"];
            }
            else
            {
                m_boundingBox = new BoundingBoxD(-new Vector3D(m_defaultBoxSize * 0.5f), new Vector3D(m_defaultBoxSize * 0.5f));
            }

            // Load collision shapes
            if (tagData.ContainsKey("HavokCollisionGeometry"))
            {
                // Shapes are cleared and reloaded only when the collision tag exists. The data
                // collection is new for this load anyway.
                m_currentModelData.ShapesList.Clear();
                var collisionData = (byte[])tagData["HavokCollisionGeometry"];
                if (collisionData.Length > 0)
                {
                    bool containsScene, containsDestruction;
                    // A failed shape load is reported as a warning. Loading continues without
                    // collision shapes.
                    if (!HkShapeLoader.LoadShapesListFromBuffer(collisionData, m_currentModelData.ShapesList, out containsScene, out containsDestruction))
                    {
                        var collisionMessage = string.Format("Model {0} - Unable to load collision geometry", modelPath);
                        MyLog.Default.WriteLine(collisionMessage, LoggingOptions.LOADING_MODELS);
                        m_logManager.AddLog(collisionMessage, LogSeverity.Warning);
                    }
                    // This only warns. No shapes are removed from the list here.
                    if (m_currentModelData.ShapesList.Count > 10)
                    {
                        var shapesMessage = string.Format("Model {0} - Found too many collision shapes, only the first 10 will be used", modelPath);
                        MyLog.Default.WriteLine(shapesMessage, LoggingOptions.LOADING_MODELS);
                        m_logManager.AddLog(shapesMessage, LogSeverity.Warning);
                    }
                }
            }

            // Set up world matrix to just identity matrix
            m_modelWorldMatrix = MatrixD.CreateWorld(Vector3.Zero, Vector3.Forward, Vector3.Up);

            // Determine, if we should reset spectator at start
            if (resetSpectator)
            {
                ResetSpectator();
            }

            // Remove render object
            if (m_renderEntityId != uint.MaxValue)
            {
                MyRenderProxy.RemoveRenderObject(m_renderEntityId);
                m_renderEntityId = uint.MaxValue;
                MyRenderProxy.UnloadContent();
                MyRenderProxy.UnloadData();
            }

            // Create render object
            m_renderEntityId = MyRenderProxy.CreateRenderEntity
            (
                "ModelViewer model",
                modelPath,
                m_modelWorldMatrix,
                MyMeshDrawTechnique.MESH,
                (RenderFlags)4120,
                CullingOptions.Default,
                Color.White,
                new Vector3(0f, -1f, 0f),
                0f,
                float.MaxValue,
                0,
                1f,
                false
            );

            // Retargets the watcher to exactly this file and re-arms it, because the Changed
            // handler disarms it after each event.
            m_fileSystemWatcher.Path = Path.GetDirectoryName(m_lastLoadedModel);
            m_fileSystemWatcher.Filter = Path.GetFileName(m_lastLoadedModel);
            m_fileSystemWatcher.EnableRaisingEvents = true;

            
            // Properties are built from the importer and the new entity id. Validation errors are
            // logged as warnings, not treated as load failures.
            m_modelProperties = new MyModelProperties(m_importer, m_renderEntityId);
            var errors = m_modelProperties.Validate().ToArray();
            m_logManager.AddLog(errors, LogSeverity.Warning);

            m_modelPropertiesControl.ShowObject(m_modelProperties);

            if (OnModelLoaded != null)
            {
                OnModelLoaded(m_lastLoadedModel, m_importer);
            }
        }

        #region Input

        #region Mouse

        /// <summary>
        /// Acts only when the cursor, converted from top-level to render window coordinates via the
        /// screen, lies inside the render window. The wheel delta is negated. An exact Ctrl
        /// multiplies the step by 10 and an exact Shift divides it by 10, so Ctrl+Shift matches
        /// neither. Example: one notch of delta 120 moves Z by -120, by -1200 with Ctrl, or by -12
        /// with Shift.
        /// </summary>
        private void TopLevelControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if (m_renderWindow != null && m_renderWindow.TopLevelControl != null)
            {
                var screenMousePosition = m_renderWindow.TopLevelControl.PointToScreen(e.Location);
                var clientMousePosition = m_renderWindow.PointToClient(screenMousePosition);
                if (m_renderWindow.ClientRectangle.Contains(clientMousePosition))
                {
                    float speedMultiple = -e.Delta;
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        speedMultiple *= 10;
                    }
                    
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        speedMultiple /= 10;
                    }
                    m_spectator.MoveAndRotate(new Vector3(0, 0, speedMultiple), Vector2.Zero, 0f);
                }
            }
        }

        /// <summary>
        /// Capture keeps mouse moves coming while dragging outside the window, and MouseMove only
        /// reacts while it is held. The start point seeds the first delta.
        /// </summary>
        void m_renderWindow_MouseDown(object sender, MouseEventArgs e)
        {
            m_renderWindow.Capture = true;
            m_lastMousePoint = e.Location;
        }

        /// <summary>
        /// Works from the pixel delta since the last event. Middle without Alt pans, scaled by 0.1
        /// for Shift or 10 for Ctrl; Ctrl wins when both are held. Right without Shift, or middle
        /// with Alt but not Ctrl, rotates. Middle with Alt and Ctrl zooms. Right with Shift turns
        /// the sun.
        /// </summary>
        void m_renderWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_renderWindow.Capture)
            {
                Vector2 mouseMove = new Vector2(e.Location.X - m_lastMousePoint.X, e.Location.Y - m_lastMousePoint.Y);
                m_lastMousePoint = e.Location;

                if (e.Button == MouseButtons.Middle && !Control.ModifierKeys.HasFlag(Keys.Alt))
                {
                    // Pan
                    float multiplier = 1f;
                    if (Control.ModifierKeys.HasFlag(Keys.Shift))
                    {
                        multiplier = 0.1f;
                    }
                    if (Control.ModifierKeys.HasFlag(Keys.Control))
                    {
                        multiplier = 10f;
                    }
                    m_spectator.MoveAndRotate(new Vector3(-mouseMove.X * multiplier, mouseMove.Y * multiplier, 0), Vector2.Zero, 0f);
                }
                else if ((e.Button == MouseButtons.Right && !Control.ModifierKeys.HasFlag(Keys.Shift)) || (e.Button == MouseButtons.Middle && Control.ModifierKeys.HasFlag(Keys.Alt) && !Control.ModifierKeys.HasFlag(Keys.Control)))
                {
                    // Regular rotation
                    m_spectator.MoveAndRotate(Vector3.Zero, new Vector2(-mouseMove.Y, -mouseMove.X), 0);
                }
                else if (e.Button == MouseButtons.Middle && Control.ModifierKeys.HasFlag(Keys.Alt) && Control.ModifierKeys.HasFlag(Keys.Control))
                {
                    // Zoom in/out
                    m_spectator.MoveAndRotate(new Vector3(0, 0, mouseMove.Y), Vector2.Zero, 0);
                
                }
                else if ((e.Button == MouseButtons.Right && Control.ModifierKeys.HasFlag(Keys.Shift)) )
                {
                    // Rotate sun!
                    var rotationMultiplier = new Vector2(mouseMove.Y, mouseMove.X) * 0.01f;
                    var rotationMatrix = Matrix.CreateRotationY(rotationMultiplier.Y);
                    m_sunMatrix = m_sunMatrix * rotationMatrix;
                    rotationMatrix = Matrix.CreateFromAxisAngle(m_sunMatrix.Right, rotationMultiplier.X);
                    m_sunMatrix = m_sunMatrix * rotationMatrix;
                    m_sunMatrix = Matrix.Normalize(m_sunMatrix);
                    m_modelViewerSettings.PluginSettings.SunDirection = m_sunMatrix.Forward;
                }
            }
        }

        /// <summary>
        /// Skipped while Alt is held. The step per frame is the movement vector times a multiplier:
        /// the 5-unit box size by default, 0.1 with Shift, or 10 with Ctrl (Ctrl wins). Speed
        /// therefore depends on frame rate.
        /// </summary>
        private void UpdateKeyboardMovement()
        {
            if (!Control.ModifierKeys.HasFlag(Keys.Alt))
            {
                if (m_currentMovementVector.LengthSquared() > 0)
                {
                    float multiplier = m_defaultBoxSize;
                    if (Control.ModifierKeys.HasFlag(Keys.Shift))
                    {
                        multiplier = 0.1f;
                    }
                    if (Control.ModifierKeys.HasFlag(Keys.Control))
                    {
                        multiplier = 10f;
                    }
                    m_spectator.MoveAndRotate(multiplier * m_currentMovementVector, Vector2.Zero, 0f);
                }
            }
        }

        /// <summary>
        /// Releasing any button ends the drag, so MouseMove stops moving the camera.
        /// </summary>
        void m_renderWindow_MouseUp(object sender, MouseEventArgs e)
        {
            m_renderWindow.Capture = false;
        }

        #endregion

        #region Render window

        #region Buttons


        /// <summary>
        /// Reloads the current file and keeps the camera. It does nothing before any model is
        /// loaded or while the render view is down.
        /// </summary>
        void refreshButton_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(m_lastLoadedModel) && m_renderView.IsInitialized())
            {
                LoadModel(m_lastLoadedModel, false);
            }
        }

        void resetSpectatorButton_Click(object sender, EventArgs e)
        {
            ResetSpectator();
        }

        /// <summary>
        /// Reloads the render proxy's shader effects.
        /// </summary>
        void reloadShadersButton_Click(object sender, EventArgs e)
        {
            MyRenderProxy.ReloadEffects();
        }
        #endregion

        /// <summary>
        /// Opens the file for exclusive read. Any IOException counts as locked, and that includes
        /// FileNotFoundException, so a deleted file keeps reporting locked. The stream is closed in
        /// finally so the check itself never holds the file.
        /// </summary>
        private bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            //file is not locked
            return false;
        }

        /// <summary>
        /// Disarms the watcher first, so a burst of change events causes one refresh or one prompt.
        /// With AutoRefresh the next Update reloads. Otherwise the user decides, and answering No
        /// leaves the watcher off until the next LoadModel.
        /// </summary>
        void m_fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            m_fileSystemWatcher.EnableRaisingEvents = false;
            if (m_modelViewerSettings.PluginSettings.AutoRefresh)
            {
                m_needsRefresh = true;
            }
            else
            {
                m_needsRefresh = (MessageBox.Show(String.Format("Model {0} has changed. Do you want to reload it?", e.Name), "Change detected", MessageBoxButtons.YesNo) == DialogResult.Yes);
            }
        }

        /// <summary>
        /// For a file drop, only the first file is considered, and it must end in .mwm, compared
        /// case-insensitively. A dropped text string is treated as a path with the same extension
        /// check.
        /// </summary>
        void m_renderWindow_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data != null && e.Data.GetDataPresent("FileNameW"))
            {
                var filenames = (string[])e.Data.GetData("FileNameW");
                var ext = Path.GetExtension(filenames[0]);
                if (ext != null && ext.ToLower() == ".mwm")
                {
                    LoadModel(filenames[0]);
                }
            }
            else if (e.Data != null && e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                var filename = (string)e.Data.GetData(DataFormats.StringFormat);
                if (Path.GetExtension(filename.ToLower()) == ".mwm")
                {
                    LoadModel(filename);
                }
            }
        }

        /// <summary>
        /// The drop effect defaults to None and becomes Move only for data that names a .mwm file.
        /// </summary>
        void m_renderWindow_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (e.Data != null && e.Data.GetDataPresent("FileName"))
            {
                var filenames = (string[])e.Data.GetData("FileName");
                var ext = Path.GetExtension(filenames[0]);
                if (ext != null && ext.ToLower() == ".mwm")
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            else if (e.Data != null && e.Data.GetDataPresent(DataFormats.StringFormat) && Path.GetExtension(((string)e.Data.GetData(DataFormats.StringFormat)).ToLower()) == ".mwm")
            {
                e.Effect = DragDropEffects.Move;
            }
        }
        
        #endregion

        #endregion // Input

        /// <summary>
        /// Returning null means this plugin resolves no assemblies.
        /// </summary>
        public Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return null;
        }

        /// <summary>
        /// Hides the current model entity, if one exists, without removing it, so ShowModel can
        /// restore it.
        /// </summary>
        public void HideModel()
        {
            if (m_renderEntityId != uint.MaxValue)
            {
                MyRenderProxy.UpdateRenderObjectVisibility(m_renderEntityId, false, false);
            }
        }

        /// <summary>
        /// Has no effect before the first successful load, because the sentinel id is still set.
        /// </summary>
        public void ShowModel()
        {
            if (m_renderEntityId != uint.MaxValue)
            {
                MyRenderProxy.UpdateRenderObjectVisibility(m_renderEntityId, true, true);
            }
        }

        /// <summary>
        /// On by default. When on, LoadModel calls InitRagdollModel after filling the model data.
        /// </summary>
        private bool m_loadingRagdollEnabled = true;
        public bool IsLoadingRagdollEnabled
        {
            get { return m_loadingRagdollEnabled; }
            set { m_loadingRagdollEnabled = value; }
        }

        /// <summary>
        /// Builds the caption suffix from the descriptor's version and the creation time of the
        /// executing assembly's file, shown as a short date in the current culture.
        /// </summary>
        public string EditorCaptionPostfix { 
            get
            {
                var descriptor = new ModelViewerPluginDescriptor();
                var version = descriptor.Version;

                DateTime buildDate = File.GetCreationTime(Assembly.GetExecutingAssembly().Location);

                return string.Format("(version: {0}, date: {1})", version, buildDate.ToShortDateString());
            } 
        }
        #endregion
    }
}
