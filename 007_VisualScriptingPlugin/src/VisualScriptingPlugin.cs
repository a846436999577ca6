/*
 * Hosts the visual scripting tools inside a VRage editor. Init prepares type metadata, settings,
 * the game file system, logging, logic providers, the key handler and compiler references;
 * CreateWindows then builds the ribbon tab and the docked explorer, localization and toolbox
 * windows. Ribbon buttons and keyboard shortcuts lead to scenario commands that create, open,
 * save, view, close and build, mostly through the shared MyInteractionHandler.Instance and the
 * static VisualScriptingTools hub. A scenario opens by reading its .scf file and then every .vs
 * and .vsc file under its folder, and a build turns a script and its dependencies into source that
 * one shared MyVSCompiler compiles. Init must run before CreateWindows, and CreateWindows must run
 * before any handler that touches m_mainDock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VisualScriptingPlugin.Nodes;
using VisualScriptingPlugin.Utils;
using VRage;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.ObjectBuilder;
using VRage.Game.ObjectBuilders.Campaign;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;
using VRage.Game.VisualScripting.ScriptBuilder;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageEditor;
using VRageEditor.Managers.Logger;

namespace VisualScriptingPlugin
{
    /// <summary>
    /// The editor drives the plugin through IVRageEditorPlugin. The per-frame, control and
    /// window-visibility callbacks are empty, so all work happens in Init, CreateWindows and the UI
    /// event handlers they wire up.
    /// </summary>
    public class VisualScriptingPlugin : IVRageEditorPlugin, IDisposable
    {
        /// <summary>
        /// These window names are also lookup keys. InitWindows reuses a dock window whose Name
        /// matches instead of adding a second one, and the scenario editor name is also used as a
        /// substring filter to close or find windows.
        /// </summary>
        private readonly string m_scenarioExplorerName = "Scenario Explorer";
        private readonly string m_scenarioEditorName = "Scenario Editor";
        private readonly string m_toolboxName = "Toolbox";


        /// <summary>
        /// It is static so other code can reach the plugin's image folder. InitFileSystem sets it
        /// under the editor's plugins path, and InitRibbonAndTabs loads every button image from it.
        /// </summary>
        public static string ContentPath;
        /// <summary>
        /// InitWindows closes every dock window whose Name contains this text, so any window named
        /// with it is treated as a script editor.
        /// </summary>
        public static readonly string SCRIPT_EDITOR_WINDOW_NAME = "Script Editor";

        /// <summary>
        /// DeserializeSettings points it at the same object as VisualScriptingTools.Settings, so
        /// changes through either reference are shared.
        /// </summary>
        public object Settings { get; set; }

        public string EditorCaptionPostfix => SCRIPT_EDITOR_WINDOW_NAME;


        #region IDispose

        /// <summary>
        /// It only flushes the log. The null-conditional covers a Dispose with no default log, for
        /// example before Init or after InitFileSystem failed, since Init only assigns
        /// MyLog.Default on success.
        /// </summary>
        public void Dispose()
        {
            MyLog.Default?.Flush();
        }

        #endregion


        #region IVRageEditorPlugin

        /// <summary>
        /// It holds the group created last by InitRibbonAndTabs. It stays unset when the groups
        /// already existed on the ribbon.
        /// </summary>
        private RadRibbonBarGroup m_ribbonBarGroup;
        private Telerik.WinControls.UI.Docking.RadDock m_mainDock;
        /// <summary>
        /// This dock window hosts the WindowScriptsExplorer. New reads its content to add entries
        /// for created scripts.
        /// </summary>
        private HostWindow m_scriptsExplorer = null;
        private IVRageEditor m_editor;
        /// <summary>
        /// InitFileSystem failure sets this flag. CreateWindows then hands the editor empty window
        /// and tab lists, so none of the plugin's UI is built.
        /// </summary>
        private bool m_initFailed = false;

        /// <summary>
        /// Both template paths are derived in InitFileSystem. NewScenario checks that they exist
        /// before copying the directory and filling the .scf template.
        /// </summary>
        private string m_scenarioTemplateDirectory;
        private string m_scenarioTemplateFile;

        /// <summary>
        /// It is the one tracked scenario editor. CreateScenarioWindow does nothing while it is
        /// set; it is cleared when its dock window is removed or when CloseAll closes it.
        /// </summary>
        private WindowCampaignEditor m_campaignEditor = null;

        /// <summary>
        /// One compiler instance serves every build. Compile replaces its source texts each time,
        /// so builds do not share sources.
        /// </summary>
        MyVSCompiler m_compiler;

        /// <summary>
        /// Setup runs in a fixed order: metadata and serializer registration, then settings,
        /// because InitFileSystem reads the content path from them. The method returns true in
        /// every case. A file system failure only sets m_initFailed, and the log, logic providers,
        /// key handler and compiler are then never created.
        /// </summary>
        public bool Init(IVRageEditor editor)
        {
            m_editor = editor;
            VisualScriptingTools.Editor = editor;

            MyGlobalTypeMetadata.Static.Init(true);
            // Registering this assembly lets MyObjectBuilderSerializer handle the plugin's own
            // object builder types, which OpenFile deserializes.
            MyObjectBuilderSerializer.RegisterFromAssembly(GetType().Assembly);

            m_initFailed = false;
            // This must come before InitFileSystem, which dereferences
            // VisualScriptingTools.Settings to read GameContentPath.
            DeserializeSettings();
            if (InitFileSystem())
            {
                // The log file lives under MyFileSystem.UserDataPath, which is only usable after
                // InitFileSystem has called MyFileSystem.Init.
                var filePath = Path.Combine(MyFileSystem.UserDataPath, "VisualScriptingPlugin.log");
                var log = new MyLog(false);
                log.Init(filePath, new StringBuilder());
                MyLog.Default = log;
                MyLog.Default.WriteLine("Visual Scripting Tool Started");
                VisualScriptingTools.Log = editor.LogManager;
                VisualScriptingTools.CompatibilityTable = new MyBackwardsCompatibilityTable();

                // The proxy is initialized before the two logic provider types are registered with
                // it, and the game-side provider gets its own Init afterwards.
                MyVisualScriptingProxy.Init();
                MyVisualScriptingProxy.RegisterLogicProvider(typeof(MyVisualScriptLogicProvider));
                MyVisualScriptingProxy.RegisterLogicProvider(typeof(Sandbox.Game.MyVisualScriptLogicProvider));

                Sandbox.Game.MyVisualScriptLogicProvider.Init();

                // The key handler is attached only when setup succeeds. It uses m_mainDock, which
                // is not set until CreateWindows runs.
                editor.KeyDown += EditorOnKeyDown;

                m_compiler = new MyVSCompiler("SomeRandomTestName");

                // DependencyCollector is static and shared across instances. The eight assemblies
                // below are registered once per process, and later instances see a nonzero count
                // and skip registration.
                if (MyVSCompiler.DependencyCollector.References.Count == 0) // Ensure only first MyPlugin instance gets metadata.
                {
                    MyVSCompiler.DependencyCollector.RegisterAssembly(typeof(Object).Assembly);
                    MyVSCompiler.DependencyCollector.RegisterAssembly(typeof(MyStringId).Assembly);
                    MyVSCompiler.DependencyCollector.RegisterAssembly(GetType().Assembly);
                    MyVSCompiler.DependencyCollector.RegisterAssembly(typeof(VRageMath.Vector3D).Assembly);
                    MyVSCompiler.DependencyCollector.RegisterAssembly(typeof(Sandbox.Game.MyVisualScriptLogicProvider).Assembly);
                    MyVSCompiler.DependencyCollector.RegisterAssembly(typeof(VRage.Game.VisualScripting.MyVisualScriptLogicProvider).Assembly);
                    MyVSCompiler.DependencyCollector.RegisterAssembly(typeof(VRage.Audio.MyXAudio2).Assembly);
                    MyVSCompiler.DependencyCollector.RegisterAssembly(typeof(Sandbox.Graphics.GUI.MyGuiScreenBase).Assembly);
                }
            }
            else
            {
                m_initFailed = true;
            }
            return true;
        }
        

        public void AcquireControl()
        {
        }

        public void ReleaseControl()
        {
        }

        public void Update()
        {
        }

        public void ShowWindow(DockWindow window)
        {
        }

        public void HideWindow(DockWindow window)
        {
        }

        /// <summary>
        /// The method never resolves an assembly. Returning null from an AssemblyResolve handler
        /// leaves the request unresolved for the runtime.
        /// </summary>
        public Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {

            return null;
        }

        #endregion

        /// <summary>
        /// Loads the settings and exposes the same instance through both
        /// VisualScriptingTools.Settings and the Settings property.
        /// </summary>
        private void DeserializeSettings()
        {
            VisualScriptingTools.Settings = VisualScriptingPluginSettings.Load();
            Settings = VisualScriptingTools.Settings;
        }

        /// <summary>
        /// All plugin paths come from the editor's plugins path before the settings check, so
        /// ContentPath and the template paths are set even when this returns false. Example:
        /// plugins path P gives content P\VisualScripting\Content and template file
        /// P\VisualScripting\Templates\ScenarioTemplate.scf.
        /// </summary>
        private bool InitFileSystem()
        {
            ContentPath = Path.Combine(m_editor.PluginsPath, "VisualScripting", "Content");
            MyInteractionHandler.Instance.TemplatesDirectory = Path.Combine(m_editor.PluginsPath, "VisualScripting", "Templates");
            m_scenarioTemplateDirectory = Path.Combine(MyInteractionHandler.Instance.TemplatesDirectory, "Scenario");
            m_scenarioTemplateFile = Path.Combine(MyInteractionHandler.Instance.TemplatesDirectory, "ScenarioTemplate.scf");

            VisualScriptingTools.ContentPath = ContentPath;

            // A null or empty game content path and a path to a missing directory both show a
            // message and return false. The messages ask the user to set the path and restart.
            if (!string.IsNullOrEmpty(VisualScriptingTools.Settings.GameContentPath))
            {
                var contentDir = new DirectoryInfo(VisualScriptingTools.Settings.GameContentPath);
                if (!contentDir.Exists)
                {
                    MessageBox.Show("Content path is not set correctly. You need to set up content path and restart editor to apply changes.");
                    return false;
                }

                // The user folder is the parent of the editor's user path plus a fixed folder
                // name. A user path ending in \Data\Editor yields \Data plus that name.
                var userDir = Path.Combine(Path.GetDirectoryName(m_editor.UserPath), "SpaceEngineers");
                // Reset comes before Init so that an already initialized file system is replaced
                // by one rooted at the configured content directory.
                MyFileSystem.Reset();
                MyFileSystem.Init(contentDir.FullName, userDir);
                return true;
            }
            MessageBox.Show("Content path is empty. You need to set up content path and restart editor to apply changes.");
            return false;
        }


        /// <summary>
        /// Shift+F5 with Ctrl and Alt up recreates the Builder Tester document. Ctrl+S saves the
        /// active document and Ctrl+Shift+S saves all, with Alt up in both cases. Only the F5
        /// shortcut marks the key as handled.
        /// </summary>
        private void EditorOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5 && e.Alt == false && e.Control == false && e.Shift == true)
            {
                // Any existing tester window is removed and disposed first, so at most one Builder
                // Tester window exists and it always gets fresh content.
                if (m_mainDock.DockWindows.FirstOrDefault(x => x.Name == "Builder Tester") is HostWindow hostWindow)
                {
                    m_mainDock.RemoveWindow(hostWindow);
                    hostWindow.Dispose();
                }
                hostWindow = new HostWindow() { Name = "Builder Tester" };
                m_mainDock.AddDocument(hostWindow);
                hostWindow.LoadContent(new WindowScriptBuilderTester());
                hostWindow.Text = "Builder Tester";
                hostWindow.Focus();
                e.Handled = true;
            }

            // Shift selects between saving only the active document and saving every open document
            // plus the interaction handler's state.
            if (e.KeyCode == Keys.S && e.Control == true && e.Alt == false)
            {
                if (e.Shift == false)
                {
                    SaveButtonClicked();
                }
                else
                {
                    SaveAll();
                }
            }
        }

        /// <summary>
        /// After a failed Init both outputs are empty lists. Otherwise they start as null and stay
        /// null when ribbon or dock is null, so callers can receive null rather than an empty list.
        /// </summary>
        public void CreateWindows(RadDock dock, RadRibbonBar ribbon, out List<DockWindow> outWindows, out List<RibbonTab> outRibbonTabs)
        {
            if (m_initFailed)
            {
                outWindows = new List<DockWindow>();
                outRibbonTabs = new List<RibbonTab>();
                return;
            }
            // m_mainDock must be stored before InitWindows and before any ribbon or key handler
            // runs, since they all read it.
            m_mainDock = dock;
            outWindows = null;
            outRibbonTabs = null;
            VisualScriptingTools.MainPluginDock = m_mainDock;
            // The interaction handler is initialized before the windows are built, so their
            // content can use it.
            MyInteractionHandler.Instance.Init();

            if (ribbon != null)
            {
                InitRibbonAndTabs(ribbon, out outRibbonTabs);
            }

            if (dock != null)
            {
                InitWindows(out outWindows);
            }

            var x = MyInteractionHandler.Instance;
        }

        public bool Closing()
        {
            return true;
        }

        /// <summary>
        /// Every element is looked up by name first and created only when missing, so a second call
        /// on the same ribbon adds no duplicate tab, groups or click handlers. The tab is returned
        /// whether it was found or created.
        /// </summary>
        private void InitRibbonAndTabs(RadRibbonBar ribbon, out List<RibbonTab> tabs)
        {
            var tab =
                ribbon.CommandTabs["visualScriptingRibbonTab"] as RibbonTab;
            if (tab == null)
            {
                tab = new RibbonTab()
                {
                    Name = "visualScriptingRibbonTab",
                    Text = "Visual Scripting",
                    Visibility = Telerik.WinControls.ElementVisibility.Visible
                };
                ribbon.CommandTabs.AddRange(new[] { tab });
            }

            RadRibbonBarGroup newGroup =
            tab.Items["ScenarioBarGroup"] as RadRibbonBarGroup;

            if (newGroup == null)
            {
                // Each image is loaded from ContentPath and scaled to a 32 by 32 thumbnail. A
                // missing image file makes Image.FromFile throw and stops the ribbon setup.
                RadItem[] buttons = new[]
                {
					new RadButtonElement()
					{
						Name = "btnNewController",
						Text = "New",
                        Image =
                            Image.FromFile(Path.Combine(ContentPath, "new-file.png"))
                                .GetThumbnailImage(32, 32, null, IntPtr.Zero),
						ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
						TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
						Size = new System.Drawing.Size(40, 50)
					},

                    new RadButtonElement()
                    {
                        Name = "btnNewController",
                        Text = "Open",
                        Image =
                            Image.FromFile(Path.Combine(ContentPath, "open-file.png"))
                                .GetThumbnailImage(32, 32, null, IntPtr.Zero),
                        ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
                        TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
                    },

                    new RadButtonElement()
                    {
                        Name = "btnNewController",
                        Text = "Save",
                        Image =
                            Image.FromFile(Path.Combine(ContentPath, "save-file.png"))
                                .GetThumbnailImage(32, 32, null, IntPtr.Zero),
                        ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
                        TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
                        Size = new System.Drawing.Size(40, 50)
                    },

                    new RadButtonElement()
                    {
                        Name = "btnViewController",
                        Text = "View",
                        Image =
                            Image.FromFile(Path.Combine(ContentPath, "view.png"))
                                .GetThumbnailImage(32, 32, null, IntPtr.Zero),
                        ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
                        TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
                        Size = new System.Drawing.Size(40, 50)
                    },

                    new RadButtonElement()
                    {
                        Name = "btnCloseController",
                        Text = "Close",
                        Image =
                            Image.FromFile(Path.Combine(ContentPath, "close.png"))
                                .GetThumbnailImage(32, 32, null, IntPtr.Zero),
                        ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
                        TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
                        Size = new System.Drawing.Size(40, 50)
                    },
                };

				// Event for on click.
				buttons[0].Click += (sender, args) => NewScenario();
                // Handlers are bound by array index: 0 New, 1 Open, 2 Save, 3 View, 4 Close.
                // Reordering the array above changes which command each button runs.
                buttons[1].Click += (sender, args) => OpenScenario();
                buttons[2].Click += (sender, args) => SaveScenario();
                buttons[3].Click += (sender, args) => ViewScenario();
                buttons[4].Click += (sender, args) => CloseScenario();

				newGroup = new RadRibbonBarGroup
				{
					Name = "ScenarioBarGroup",
					Text = "Scenario",
					Visibility = Telerik.WinControls.ElementVisibility.Visible,
					ZIndex = 100
				};

				newGroup.Items.AddRange(buttons);

                // Stores the scenario group. The tester group assignment below overwrites it when
                // both groups are created in the same call.
                m_ribbonBarGroup = newGroup;
                tab.Items.Add(newGroup);

			}

            var testerGroup =
            tab.Items["TesterBarGroup"] as RadRibbonBarGroup;

            if (testerGroup == null)
            {
                RadItem[] buttons = new[]
                {
                    new RadButtonElement()
                    {
                        Name = "btnBuildScript",
                        Text = "Build Script",
                        Image =
                            Image.FromFile(Path.Combine(ContentPath, "BuildSelection_32x.png"))
                                .GetThumbnailImage(32, 32, null, IntPtr.Zero),
                        ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
                        TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
                        Size = new System.Drawing.Size(40, 50)
                    },
                };

                // Event for on click.
                buttons[0].Click += (sender, args) => BuildScipt();

                testerGroup = new RadRibbonBarGroup
                {
                    Name = "TesterBarGroup",
                    Text = "Tester",
                    Visibility = Telerik.WinControls.ElementVisibility.Visible,
                    ZIndex = 100
                };

                testerGroup.Items.AddRange(buttons);

                m_ribbonBarGroup = testerGroup;
                tab.Items.Add(testerGroup);

            }

            var graphGroup = tab.Items["GraphBarGroup"] as RadRibbonBarGroup;

            if (graphGroup == null)
            {
                RadButtonElement centerButton = new RadButtonElement()
                {
                    Name = "centerController",
                    Text = "Center",
                    Image =
                        Image.FromFile(Path.Combine(ContentPath, "document-center.png"))
                            .GetThumbnailImage(32, 32, null, IntPtr.Zero),
                    ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
                    TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
                };

                // Event for on click.
                centerButton.Click += (sender, args) =>  MyInteractionHandler.Instance.CenterOnLeftTop();

                // Snapping applies to the active graph only, so each open graph keeps its own
                // setting.
                RadButtonElement snapButton = new RadButtonElement()
                {
                    Name = "SnapController",
                    Text = "Snap to Grid",
                    Alignment = System.Drawing.ContentAlignment.MiddleCenter,
                    Image =
                        Image.FromFile(Path.Combine(ContentPath, "snap.png"))
                            .GetThumbnailImage(32, 32, null, IntPtr.Zero),
                    ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter,
                    TextAlignment = System.Drawing.ContentAlignment.BottomCenter,
                };

                // Event for on click.
                snapButton.Click += (sender, args) =>
                {
                    // Only a HostWindow whose content implements IGraphOwner is affected. Any
                    // other active window, or none, makes the click a no-op.
                    var host = m_mainDock.ActiveWindow as HostWindow;
                    if (host == null)
                    {
                        return;
                    }
                    var graphOwner = host.Content as IGraphOwner;

                    if (graphOwner != null)
                    {
                        var graph = graphOwner.GraphControl;
                        // Snapping and the small grid step are toggled together: turning snapping
                        // on sets a step of 8, and turning it off resets the step to 0.
                        graph.GridSnapping = !graph.GridSnapping;
                        graph.SmallGridStep = graph.GridSnapping ? 8 : 0;
                    }
                };

                graphGroup = new RadRibbonBarGroup
                {
                    Name = "GraphBarGroup",
                    Text = "Graph",
                    Visibility = Telerik.WinControls.ElementVisibility.Visible,
                    ZIndex = 100
                };

               
                    graphGroup.Items.Add(centerButton);
                    graphGroup.Items.Add(snapButton);
               

                tab.Items.Add(graphGroup);
            }

            // The one tab is returned whether it existed already or was created above.
            tabs = new List<RibbonTab>() { tab };
        }

        /// <summary>
        /// Asks for a world file named Sandbox.sbc and opens the attach tool on it. A cancelled
        /// dialog or a path that no longer exists ends the method without a message.
        /// </summary>
        private void OnAttachButtonClicked(object sender, EventArgs eventArgs)
        {
            var browseWindow = new OpenFileDialog();
            browseWindow.Filter = "World files (Sandbox.sbc)|Sandbox.sbc";
            var result = browseWindow.ShowDialog();
            if (result != DialogResult.OK)
            {
                return;
            }

            var worldPath = browseWindow.FileName;
            if (!File.Exists(worldPath))
            {
                return;
            }

            var window = new WindowAttachTool(worldPath);
            if (!window.IsDisposed)
            {
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Allows several files to be chosen. Opening happens in the FileOk handler, so each chosen
        /// file is loaded before the dialog returns.
        /// </summary>
        private void OpenFileDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog() { DefaultExt = "*.vs", Filter = "Visual Script files (*.vs, *.vsc)|*.vs;*.vsc|All files (*.*)|*.*|Campaign Files (*.sc)|*.sc" };
            openFileDialog.FileOk += OpenScript;
            openFileDialog.Multiselect = true;
            openFileDialog.ShowDialog();
        }

        /// <summary>
        /// OpenFile also calls this directly, with a dialog built only to carry one file name and
        /// null event args. That works because e is never read. Each file is opened separately, so
        /// an exception from one file skips it and the loop goes on.
        /// </summary>
        private void OpenScript(object sender, System.ComponentModel.CancelEventArgs e)
        {
            OpenFileDialog fileDialog = sender as OpenFileDialog;
            foreach (var file in fileDialog.FileNames)
            {
                try
                {
                    OpenFile(file);
                }
                catch (Exception exc)
                {
                }
            }
        }

        /// <summary>
        /// First tries the bundled MyObjectBuilder_VSFiles format: a campaign goes to the scenario
        /// editor, and any script or state machine goes to MyInteractionHandler. Otherwise it tries
        /// the bare formats, wraps the first that deserializes into a .vs bundle beside the file
        /// and reopens that bundle. It returns null when no format matches.
        /// </summary>
        private MyObjectBuilder_VSFiles OpenFile(string filePath)
        {
            MyObjectBuilder_VSFiles files;
            if (MyObjectBuilderSerializer.DeserializeXML(filePath, out files))
            {
                //If campaign
                if (files.Campaign != null)
                {
                    // A campaign in the bundle takes priority; any scripts stored in the same
                    // bundle are not loaded by this branch.
                    CreateScenarioWindow(filePath, files.Campaign);
                }
                else if (files.LevelScript != null || files.VisualScript != null || files.StateMachine != null)
                {
                    MyInteractionHandler.Instance.Load(filePath, files, true);
                }
            }
            else
            {
                /* States machines, Level and Global scripts are stored as not recognized objects */
                MyObjectBuilder_VisualLevelScript levelScript = null;
                MyObjectBuilder_VisualScript script = null;
                MyObjectBuilder_ScriptSM sm = null;
                MyObjectBuilder_Campaign campaign = null;

                // The bundle name keeps the original file name but changes the extension, for
                // example Scripts\Mission01_SM.vsc becomes Scripts\Mission01_SM.vs.
                var scriptName = Path.GetFileNameWithoutExtension(filePath);
                var directoryPath = Path.GetDirectoryName(filePath);

                //Try loading scenario
                if (!MyObjectBuilderSerializer.DeserializeXML(filePath, out campaign))
                {

                    //Try loading script, State Machine, Level Script, Global Script
                    if (!MyObjectBuilderSerializer.DeserializeXML(filePath, out sm))
                    {
                        if (!MyObjectBuilderSerializer.DeserializeXML(filePath, out levelScript))
                        {
                            if (!MyObjectBuilderSerializer.DeserializeXML(filePath, out script))
                            {
                                return null;
                            }
                        }
                    }
                }

                // For a file that already ends in .vs, this is the same path, so the original file
                // is overwritten by the new bundle.
                var vsFilePath = Path.Combine(directoryPath, scriptName + ".vs");
                var vsFiles = new MyObjectBuilder_VSFiles() { Campaign = campaign, VisualScript = script, LevelScript = levelScript, StateMachine = sm };
                if (MyObjectBuilderSerializer.SerializeXML(vsFilePath, false, vsFiles))
                {
                    VisualScriptingTools.Log.AddLog("Script: " + scriptName + " was successfully converted to VSFiles bundle.", LogSeverity.Info);
                      // Reopening goes through OpenScript with a dialog that only carries the new
                      // path. OpenFile then reads the bundle in its first branch, and any
                      // exception is caught in OpenScript.
                      OpenFileDialog dialog = new OpenFileDialog() { FileName = vsFilePath };
                    OpenScript(dialog, null);
                }
                else
                {
                    VisualScriptingTools.Log.AddLog("Script: " + scriptName + " failed serialization as VSFile bundle.", LogSeverity.Error);

                }
            }

            return files;
        }

        /// <summary>
        /// Creates ScenarioWindow
        /// </summary>
        /// <param name="campaign"></param>
        private void CreateScenarioWindow(string filePath, MyObjectBuilder_Campaign campaign)
        {
            // Only one tracked scenario editor may exist. A call while one is open does nothing,
            // which is why ViewScenario checks m_campaignEditor before calling this.
            if (m_campaignEditor !=null)
            {
                return;
            }

            m_campaignEditor = new WindowCampaignEditor(null);

            // Deserialize must run before the name is built, because the caption uses
            // CampaignName. For a campaign named C the window is called "Scenario Editor(C)".
            m_campaignEditor.Deserialize(filePath, campaign);
            

            var windowName = m_scenarioEditorName + "(" + m_campaignEditor.CampaignName + ")";
            m_campaignEditor.Name = windowName;
            var host = CreateNewToolWindow(m_campaignEditor, windowName, windowName);
            // A dock window with the same name makes CreateNewToolWindow return null. This method
            // then returns with m_campaignEditor set but with no focus handlers and no current
            // scenario recorded.
            if (host == null)
            {
                return;
            }

            host.GotFocus += host_GotFocus;
            m_campaignEditor.GotFocus += m_campaignEditor_GotFocus;
            // Recording the scenario and its file lets ViewScenario rebuild the editor later, and
            // BuildScipt requires a current scenario.
            MyInteractionHandler.Instance.CurrentScenario = campaign;
            MyInteractionHandler.Instance.CurrentScenarioFile = filePath;

            // Removing the editor's dock window runs this handler, which clears m_campaignEditor
            // so a later open or view can create a new editor.
            m_mainDock.DockWindowRemoved += m_mainDock_DockWindowRemoved;
        }

        /// <summary>
        /// Reacts only to the removal of the HostWindow whose Name equals the tracked editor's. It
        /// detaches the focus handlers and drops the reference; other removed windows are ignored.
        /// </summary>
        private void m_mainDock_DockWindowRemoved(object sender, DockWindowEventArgs e)
        {
            var host = e.DockWindow as HostWindow;
            if (host == null)
            {
                return;
            }

            if (m_campaignEditor != null && host.Name == m_campaignEditor.Name)
            {
                host.GotFocus -= host_GotFocus;
                m_campaignEditor.GotFocus -= m_campaignEditor_GotFocus;
                m_campaignEditor = null;
            }
            
        }

        /// <summary>
        /// Forwards focus from the host window to the editor form, whose own GotFocus handler then
        /// registers its properties.
        /// </summary>
        private void host_GotFocus(object sender, EventArgs e)
        {
            m_campaignEditor.Focus();
        }

        /// <summary>
        /// Registers the focused editor's properties. The safe cast makes a sender of another type
        /// do nothing.
        /// </summary>
        private void m_campaignEditor_GotFocus(object sender, EventArgs e)
        {
            var selectedWindow = sender as WindowCampaignEditor;
            selectedWindow?.RegisterProperties();
        }

        /// <summary>
        /// Create window on top.
        /// </summary>
        /// <param name="contentWindow"></param>
        /// <param name="caption"></param>
        private HostWindow CreateNewToolWindow(Form contentWindow, string caption, string nameId)
        {
            // Names are unique keys in the dock. A duplicate logs an error and returns null, so
            // every caller has to check the result.
            if (m_mainDock.DockWindows.FirstOrDefault(window => window.Name == nameId) != null)
            {
                VisualScriptingTools.Log.AddLog("Unable to create new window: " + nameId + ". Window of same name already exists.", LogSeverity.Error);

                return null;
            }
            var newWindow = new HostWindow();
            newWindow.Name = nameId;
            newWindow.LoadContent(contentWindow);
            newWindow.Text = caption;
            m_mainDock.AddDocument(newWindow);
            // The new document becomes the active window at once, so focus-driven behaviour such
            // as property registration follows it.
            m_mainDock.ActiveWindow = newWindow;

            return newWindow;
        }

        /// <summary>
        /// Reuses existing dock windows found by name and always loads fresh content into them. It
        /// then closes every window whose Name contains the state machine, script editor, scenario
        /// editor or Builder Tester text. The explorer, localization and toolbox windows are
        /// returned in that order.
        /// </summary>
        private void InitWindows(out List<DockWindow> windows)
        {
            // The function picker is created first and published through VisualScriptingTools for
            // other windows to use.
            VisualScriptingTools.FunctionPicker = new WindowFunctionPicker();

            var localizationWindow = m_mainDock.DockWindows.FirstOrDefault(x => x.Name == "Localization") as HostWindow;
            WindowLocalization localizationContent = new WindowLocalization();
            if (localizationWindow == null)
            {
                localizationWindow = new HostWindow() {Name = "Localization"};
                m_mainDock.AddDocument(localizationWindow);
            }
            localizationWindow.LoadContent(localizationContent);
            localizationWindow.Text = "Localization Tool";

            // Later code reaches these windows through the static VisualScriptingTools properties,
            // not through this class.
            VisualScriptingTools.LocalizationWindow = localizationWindow;

            m_scriptsExplorer = m_mainDock.DockWindows.FirstOrDefault(x => x.Name == m_scenarioExplorerName) as HostWindow;

            if (m_scriptsExplorer ==null)
            {
                m_scriptsExplorer = new HostWindow() { Name = m_scenarioExplorerName };
                m_mainDock.AddDocument(m_scriptsExplorer);
             }
            WindowScriptsExplorer windowScriptsContent = new WindowScriptsExplorer();
            
            m_scriptsExplorer.LoadContent(windowScriptsContent);
            m_scriptsExplorer.Text = m_scenarioExplorerName;

            VisualScriptingTools.ScriptExplorerWindow = m_scriptsExplorer;

            var eventPickerWindow = m_mainDock.DockWindows.FirstOrDefault(x => x.Name == m_toolboxName) as HostWindow;

       
            if (eventPickerWindow == null)
            {
                eventPickerWindow = new HostWindow() {Name = m_toolboxName};
                m_mainDock.AddDocument(eventPickerWindow);
            }
            eventPickerWindow.LoadContent(new WindowEventPicker());
            eventPickerWindow.Text = m_toolboxName;

            VisualScriptingTools.EventWindow = eventPickerWindow;

            // Matching is by substring, so a window such as "Scenario Editor(C)" is caught by the
            // scenario editor filter below.
            var toClose = m_mainDock.DockWindows.Where(x => x.Name.Contains("StateMachine"));
            m_mainDock.CloseWindows(toClose);

            toClose = m_mainDock.DockWindows.Where(x => x.Name.Contains(SCRIPT_EDITOR_WINDOW_NAME));
            m_mainDock.CloseWindows(toClose);


            toClose = m_mainDock.DockWindows.Where(x => x.Name.Contains(m_scenarioEditorName));
            m_mainDock.CloseWindows(toClose);

            toClose = m_mainDock.DockWindows.Where(x => x.Name.Contains("Builder Tester"));
            m_mainDock.CloseWindows(toClose);

            windows = new List<DockWindow>() { m_scriptsExplorer, localizationWindow, eventPickerWindow};
        }

        /// <summary>
        /// Shows the script creator near the middle of the dock's parent. On OK it creates the
        /// chosen kind in MyInteractionHandler and adds the matching explorer entry, and a Scenario
        /// choice opens a new campaign editor document instead. It returns early when the explorer
        /// content is not a WindowScriptsExplorer.
        /// </summary>
        private void New()
        {
            var window = m_scriptsExplorer.Content as WindowScriptsExplorer;
            if (window == null)
            {
                return;
            }
            WindowScriptCreator newFileWindow = new WindowScriptCreator();
            newFileWindow.StartPosition = FormStartPosition.Manual;
            // Converts the parent's centre from client to screen coordinates and puts the dialog's
            // top-left corner there. A parent 800 wide and 600 high gives client point (400, 300).
            newFileWindow.Location = m_mainDock.Parent.PointToScreen(new System.Drawing.Point(m_mainDock.Parent.Width/2, m_mainDock.Parent.Height/2));

            if (newFileWindow.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var type = newFileWindow.FileType;
            var name = newFileWindow.ScriptName;
            // File types map to handler script types as follows: Script to Common, LevelScript to
            // Mission, StateMachineScript to Objective, StateMachine to StateMachine.
            switch (type)
            {

                case ScenarioFileType.Script:
                    MyInteractionHandler.Instance.CreateScript(name, MyInteractionHandler.ScriptType.Common);
                    window.AddCommonScript(name);
                    break;
                case ScenarioFileType.LevelScript:
                    MyInteractionHandler.Instance.CreateScript(name, MyInteractionHandler.ScriptType.Mission);
                    window.AddMissionScript(name);
                    break;
                case ScenarioFileType.StateMachineScript:
                    MyInteractionHandler.Instance.CreateScript(name, MyInteractionHandler.ScriptType.Objective);
                    window.AddObjectiveScript(name, null);
                    break;
                case ScenarioFileType.StateMachine:
                    MyInteractionHandler.Instance.CreateScript(name, MyInteractionHandler.ScriptType.StateMachine);
                    window.AddStateMachine(name);
                    break;
				// This campaign editor is not tracked in m_campaignEditor and always gets the
				// plain scenario editor name. Its properties are registered now and again each
				// time its window gains focus.
				case ScenarioFileType.Scenario:
                    var campaignWindow = new HostWindow();
					WindowCampaignEditor newCampaignWindow = new WindowCampaignEditor(name);
                    campaignWindow.Name = m_scenarioEditorName;
                    campaignWindow.LoadContent(newCampaignWindow);
                    campaignWindow.GotFocus += (sender, args) =>
                    {
                        newCampaignWindow.RegisterProperties();
                    };
                    m_mainDock.AddDocument(campaignWindow);
                    m_mainDock.ActiveWindow = campaignWindow;
                    newCampaignWindow.RegisterProperties();
                    break;
            }
        }

        /// <summary>
        /// Asks the active document to save with true passed to Save, which the plain save path
        /// does not pass. Windows that are not HostWindows or have no savable content are ignored.
        /// </summary>
        private void SaveAsButtonClicked()
        {
            if (m_mainDock.ActiveWindow == null)
            {
                return;
            }
            
            var hostWindow = m_mainDock.ActiveWindow as HostWindow;
            if (hostWindow == null)
            {
                return;
            }

            var savable = hostWindow.Content as ISavableForm;
            savable?.Save(true);
        }

        /// <summary>
        /// Saves every hosted savable document except script editors, whose dirty flag is only
        /// cleared here. MyInteractionHandler's SaveAll runs last.
        /// </summary>
        private void SaveAll()
        {
            foreach (var window in m_mainDock.DockWindows)
            {
                var host = window as HostWindow;

                if (host == null)
                {
                    continue;
                }

                var savable = host.Content as ISavableForm;

                if (savable == null)
                {
                    continue;
                }

                if (savable is WindowScriptEditor)
                {
                    savable.IsDirty = false;
                    continue;
                }

                savable.Save();
            }

            MyInteractionHandler.Instance.SaveAll();
        }

        /// <summary>
        /// The pattern match rejects both a null active window and one that is not a HostWindow
        /// before Save is called.
        /// </summary>
        private void SaveButtonClicked()
        {
            if (!(m_mainDock.ActiveWindow is HostWindow hostWindow))
            {
                return;
            }
            var savable = hostWindow.Content as ISavableForm;
            savable?.Save();
        }

        /// <summary>
        /// The active window is captured before SaveAll and restored afterwards, so the document
        /// the user was on stays in front.
        /// </summary>
        private void SaveScenario()
        {
            var activeWindow = m_mainDock.ActiveWindow;
            SaveAll();
            m_mainDock.ActiveWindow = activeWindow;
        }

        /// <summary>
        /// The file dialog starts in the game's mods folder and only offers .scf files.
        /// </summary>
        private void OpenScenario()
        {
            var openFileDialog = new OpenFileDialog();
            var p = MyFileSystem.ModsPath;
            openFileDialog.InitialDirectory = p;
            openFileDialog.DefaultExt = "*.scf";
            openFileDialog.Filter = "Scenario file (*.scf)|*.scf";

            // CloseAll runs before opening the new file. Choosing Cancel in its prompt keeps the
            // current scenario, and the new one is not opened.
            if (openFileDialog.ShowDialog() == DialogResult.OK && CloseAll())
            {
                OpenScenario(openFileDialog.FileName);
            }

        }

        /// <summary>
        /// Returns false only when the user cancels the save prompt. In every other case it clears
        /// loaded scripts and returns true.
        /// </summary>
        private bool CloseAll()
        {
            // The prompt appears only when at least one hosted savable is dirty; the scan stops at
            // the first dirty one.
            bool hasChanges = false;
            foreach (var window in m_mainDock.DockWindows)
            {
                var host = window as HostWindow;
                if (host == null)
                {
                    continue;
                }

                var savable = host.Content as ISavableForm;


                if (savable == null)
                {
                    continue;
                }

                if (savable.IsDirty)
                {
                    hasChanges = true;
                    break;
                }
            }

            if (hasChanges)
            {
                // Yes saves everything first. No clears every dirty flag so the discarded changes
                // cause no later prompts. Cancel leaves everything open.
                var result = RadMessageBox.Show("Do you want to save changes?", "Changes detected",
                    MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Yes)
                {
                    SaveAll();
                }
                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                if (result == DialogResult.No)
                {
                    foreach (var window in m_mainDock.DockWindows)
                    {
                        var host = window as HostWindow;
                        if (host == null)
                        {
                            continue;
                        }

                        var savable = host.Content as ISavableForm;

                        if (savable == null)
                        {
                            continue;
                        }
                        savable.IsDirty = false;
                    }
                }
            }

            // The handler and the explorer are cleared even when no campaign editor is open. That
            // is the only part that runs in that case.
            MyInteractionHandler.Instance.Clear();
            ((WindowScriptsExplorer)VisualScriptingTools.ScriptExplorerWindow.Content).Clear();

            if (m_campaignEditor != null)
            {
                m_campaignEditor.Close();
                // Removes every document window, not only the scenario editor. The scenario state
                // is then reset so ViewScenario cannot rebuild the old editor.
                m_mainDock.RemoveAllDocumentWindows();
                m_campaignEditor = null;
                MyInteractionHandler.Instance.CurrentScenario = null;
                MyInteractionHandler.Instance.CurrentScenarioFile = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// Loads the .scf file through OpenFile and requires a Campaign in the result. It then
        /// opens every .vs file and after that every .vsc file under the scenario folder and its
        /// subfolders, scans for localization files and clears the active state. The first script
        /// that throws stops loading, and files already opened stay open.
        /// </summary>
        private void OpenScenario(string scenarioFile)
        {
            if (!MyFileSystem.FileExists(scenarioFile))
            {
                MessageBox.Show("File does bot exist. " + scenarioFile);
                return;
            }
            MyObjectBuilder_VSFiles campaignObject = null;
            try
            {
                campaignObject = OpenFile(scenarioFile);
            }
            catch (Exception ex)
            {
                MyLog.Default.WriteLine("Could not open file: " + scenarioFile);
                MessageBox.Show("Could not open scenario file.");
                return;
            }

            if (campaignObject == null || campaignObject.Campaign == null)
            {
                MessageBox.Show("Could not open scenario file.");
                return;
            }

            var directory = Path.GetDirectoryName(scenarioFile);

            // Subfolders are searched too, so a file such as Scripts\Mission01\Mission01_Start.vs
            // under the scenario folder is found.
            var scriptFiles = MyFileSystem.GetFiles(directory, "*.vs", MySearchOption.AllDirectories);

            foreach (var file in scriptFiles)
            {
                try
                {
                    OpenFile(file);
                }
                catch (Exception exception)
                {
                    MyLog.Default.WriteLine("Could not open script file: " + file);
                    MyLog.Default.WriteLine(exception.Message);
                    MessageBox.Show("Could not open script file. ");
                    return;
                }
            }

            var scriptFilesSM = MyFileSystem.GetFiles(directory, "*.vsc", MySearchOption.AllDirectories);
            foreach (var file in scriptFilesSM)
            {
                try
                {
                    OpenFile(file);
                }
                catch (Exception exception)
                {
                    MyLog.Default.WriteLine("Could not open state machine file: " + file);
                    MyLog.Default.WriteLine(exception.Message);
                    MessageBox.Show("Could not open state machine file. ");
                    return;
                }
            }

            // Localization scanning and clearing the active state run only when every script and
            // state machine file opened without an exception.
            VisualScriptingTools.LocalizationManager.ScanForNewFiles(directory);
            MyInteractionHandler.Instance.ClearActiveState();
        }

        /// <summary>
        /// Prompts for a name, then closes the current scenario; cancelling either step aborts. The
        /// mod folder is built from the templates, with placeholders filled, and opened at the end.
        /// </summary>
        private void NewScenario()
        {
            WindowNewScenario windowNewScenario = new WindowNewScenario();
            if (windowNewScenario.ShowDialog() != DialogResult.OK || !CloseAll())
            {
                return;
            }
            var scenarioName = windowNewScenario.ScenarioName;
            //Create mod directory structure.
            var directoryName = scenarioName;
            // Only characters that are invalid in paths are replaced, for example "Mission|One"
            // becomes "Mission_One". The unchanged scenario name is still used for the
            // {ScenarioName} placeholder.
            foreach (char c in Path.GetInvalidPathChars())
            {
                directoryName = directoryName.Replace(c, '_');
            }

            var modTargetDirectory = Path.Combine(MyFileSystem.ModsPath, directoryName);

            // An existing mod folder aborts before anything is written, so an earlier scenario is
            // never overwritten.
            if (MyFileSystem.DirectoryExists(modTargetDirectory))
            {
                MessageBox.Show("Mod directory already exists. " + modTargetDirectory);
                return;
            }

            // Example: name "Alpha" gives ModsPath\Alpha\Scenarios\Alpha as the scenario folder.
            var scenarioDirectory = Path.Combine(Path.Combine(modTargetDirectory, "Scenarios"), directoryName);
            MyFileSystem.EnsureDirectoryExists(scenarioDirectory);

            if (!MyFileSystem.DirectoryExists(m_scenarioTemplateDirectory))
            {
                MessageBox.Show("Scenario Template directory does not exist.");
                MyLog.Default.WriteLine("Directory does not exist: " + m_scenarioTemplateDirectory);
                return;
            }

            if (!MyFileSystem.FileExists(m_scenarioTemplateFile))
            {
                MessageBox.Show("Scenario file Template does not exist.");
                MyLog.Default.WriteLine("File does not exist: " + m_scenarioTemplateFile);
                return;
            }

            // The copied template directory must contain Worlds\Mission01\Sandbox.sbc and the two
            // Scripts\Mission01 files, because the next steps rewrite them in place.
            MyFileSystem.CopyAll(m_scenarioTemplateDirectory, scenarioDirectory);


            // The .scf is the only file built from a separate template. With name "Alpha" it
            // becomes Alpha.scf in the scenario folder, and OpenScenario opens it at the end.
            var scenarioTarget = Path.Combine(scenarioDirectory, directoryName+".scf");

            CreateFileFromTemplate(m_scenarioTemplateFile, scenarioName, directoryName, scenarioTarget);

            var worldTarget = Path.Combine(Path.Combine(scenarioDirectory, "Worlds", "Mission01"), "Sandbox.sbc");

            CreateFileFromTemplate(worldTarget, scenarioName, directoryName, worldTarget);

            var scriptsFolder = Path.Combine(scenarioDirectory, "Scripts", "Mission01");

            var newMission = Path.Combine(scriptsFolder, "Mission01_SM.vsc");

            CreateFileFromTemplate(newMission, scenarioName, directoryName, newMission);

            var newStartMission = Path.Combine(scriptsFolder, "Mission01_Start.vs");

            CreateFileFromTemplate(newStartMission, scenarioName, directoryName, newStartMission);

            OpenScenario(scenarioTarget);
            VisualScriptingTools.Log.AddLog("New scenario created in directory: " + modTargetDirectory, LogSeverity.Info);
        }

        /// <summary>
        /// Reads the whole file, replaces {ScenarioDirectory} and then {ScenarioName}, and writes
        /// the result. The template and the target may be the same path because the reader is
        /// closed before writing. Encoding.UTF8 writes the text with a byte order mark.
        /// </summary>
        private void CreateFileFromTemplate(string templateFile, string scenarioName, string directoryName, string target)
        { 
            var template = string.Empty;
            using (var reader = File.OpenText(templateFile))
            {
                template = reader.ReadToEnd();
                template = template.Replace("{ScenarioDirectory}", directoryName);
                template = template.Replace("{ScenarioName}", scenarioName);
            }
            File.WriteAllText(target, template, Encoding.UTF8);
        }

        /// <summary>
        /// Rebuilds the scenario editor from the stored scenario when it has been closed. Otherwise
        /// it activates the first dock window whose caption contains the scenario editor name, if
        /// there is one.
        /// </summary>
        private void ViewScenario()
        {
            if (MyInteractionHandler.Instance.CurrentScenario != null && !string.IsNullOrEmpty(MyInteractionHandler.Instance.CurrentScenarioFile) && m_campaignEditor == null)
            {
                CreateScenarioWindow(MyInteractionHandler.Instance.CurrentScenarioFile, MyInteractionHandler.Instance.CurrentScenario);
                return;
            }
            else
            { 
                var window = m_mainDock.DockWindows.FirstOrDefault(win => win.Text.Contains(m_scenarioEditorName));

                if (window != null)
                    m_mainDock.ActiveWindow = window;
            }
        }

        /// <summary>
        /// The result of CloseAll is not used, so a cancelled prompt simply leaves the scenario
        /// open.
        /// </summary>
        private void CloseScenario()
        {
            CloseAll();
        }

        private void BuildAll()
        {
            var campaign = MyInteractionHandler.Instance.CurrentScenario;
        }

        /// <summary>
        /// Needs a current scenario, an active script name and an active script editor. It saves
        /// that editor first because the build loads scripts from their files. Success is only
        /// logged, while any failure text is logged as an error and shown in a dialog.
        /// </summary>
        private void BuildScipt()
        {
            var scriptName = MyInteractionHandler.Instance.ActiveScriptName;
            var scriptType = MyInteractionHandler.Instance.ActiveScriptType;

            if (MyInteractionHandler.Instance.CurrentScenario == null || string.IsNullOrEmpty(scriptName) || MyInteractionHandler.Instance.ActiveScriptEditor == null)
            {
                return;
            }

            MyInteractionHandler.Instance.ActiveScriptEditor.Save(false);

            var result = BuildScript(scriptName, scriptType);
            if (string.IsNullOrEmpty(result))
            {
                result = "Build successful.";
                VisualScriptingTools.Log.AddLog(string.Format("Script {0}: Build Successful.", scriptName), LogSeverity.Info);
                return;
            }
            VisualScriptingTools.Log.AddLog(result, LogSeverity.Error);
            RadMessageBox.Show(result, "Diagnostics", MessageBoxButtons.OK, RadMessageIcon.Info);
        }

        /// <summary>
        /// Orders the files as dependencies first and the requested script last. It returns the
        /// compiler diagnostics, the build-failed message when code generation fails, or the
        /// exception message when anything throws. The caller treats an empty string as success.
        /// </summary>
        string BuildScript(string script, MyInteractionHandler.ScriptType scriptType)
        {
            var outcome = "";

            var dependencies = MyInteractionHandler.Instance.GetDependencyPaths(script, scriptType);

            var files = new List<string>();
            foreach (var d in dependencies)
            {
                // Each dependency path is reduced to a bare name before lookup, for example
                // Scripts\Common.vs becomes Common. Names with no registered file are skipped.
                var scriptFilePath = MyInteractionHandler.Instance.GetScriptFilePath(Path.GetFileNameWithoutExtension(d));
                if (string.IsNullOrEmpty(scriptFilePath))
                {
                    continue;
                }
                files.Add(scriptFilePath);
            }

            var startScriptPath = MyInteractionHandler.Instance.GetScriptFilePath(script);
            files.Add(startScriptPath);
            
            try
            {
                var source = GenerateCode(files);

                if (source == null)
                {
                    var message = string.Format("Script {0}: Build Failed.", script);

                    VisualScriptingTools.Log.AddLog(message, LogSeverity.Error);

                    return message;
                }
                    outcome =  Compile(source);
            }
            catch (Exception exception)
            {
                MyLog.Default.WriteLine(exception.Message);
                VisualScriptingTools.Log.AddLog(string.Format("Script {0}: Build Failed.", script), LogSeverity.Error);
                return exception.Message;
            }

            return outcome;
        }

        /// <summary>
        /// One builder is reused for every file: its path is set, then Load and Build run. The
        /// first file that fails logs the builder's error and returns null, so nothing is compiled.
        /// Otherwise the syntax list follows the input order.
        /// </summary>
        List<string> GenerateCode(List<string> files)
        {
            var generatedSyntax = new List<string>();

            MyVisualScriptBuilder builder = new MyVisualScriptBuilder();
            StringBuilder log = new StringBuilder();
            foreach (var filePath in files)
            {
                builder.ScriptFilePath = filePath;

                if (builder.Load())
                {
                    if (builder.Build())
                    {
                        log.Append(builder.Syntax);
                        log.AppendLine();

                        generatedSyntax.Add(builder.Syntax);
                        continue;
                    }
                }

                VisualScriptingTools.Log.AddLog(builder.ErrorMessage, LogSeverity.Error);
                return null;
            }

            return generatedSyntax;
        }


        /// <summary>
        /// Clears the shared compiler's previous sources before adding the new ones, so an earlier
        /// build's code is never compiled again. It returns the diagnostics text from this compile.
        /// </summary>
        private string Compile(List<string> source)
        {
            m_compiler.SourceTexts.Clear();
            m_compiler.SourceTexts.AddRange(source);
            m_compiler.Compile();
            return m_compiler.GetDiagnosticMessage();
        }

    }
}
