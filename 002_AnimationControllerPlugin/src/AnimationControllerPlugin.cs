/*
 * Hosts an animation controller editor inside the VRage editor. It owns one data layer holding the
 * controller definition, builds two docked windows (a state machine view and an animation tree
 * view) and a File ribbon group, and routes New, Load, Save, Save as and rename to that data layer
 * before telling both windows to reload. Init has to run before CreateWindows builds the ribbon,
 * because the button images are loaded from the content path that Init sets, and before any save,
 * because uploading uses the debug client that Init stores. Game messages arrive through
 * ProcessDebugMessage, which only records whether debugging should be on and queues state
 * snapshots. Update later applies that flag and drains the queue into highlight calls on both
 * windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VRage.Game;
using VRage.Game.Common;
using VRage.Game.ObjectBuilder;
using VRage.Utils;
using VRageEditor;
using VRageEditor.Managers.Logger;
using AnimationControllerPlugin.DataInteraction;
using AnimationControllerPlugin.Utils;
using Graph;
using VRage.Game.ObjectBuilders;

namespace AnimationControllerPlugin
{
  
    /// <summary>
    /// A single plugin instance is passed to both window forms in their constructors, so they share
    /// its data layer and debugging helper.
    /// </summary>
    public class AnimationControllerPlugin : IVRageEditorPlugin, IDisposable
    {
        /// <summary>
        /// The field is readonly, so the reference never changes. New and LoadFromFile replace only
        /// its contents, which lets the windows and WindowVariableList keep the same object.
        /// </summary>
        public readonly AnimationControllerPluginDataLayer DataLayer;

        /// <summary>
        /// This folder holds the ribbon button images and is set in Init under the editor's plugins
        /// path.
        /// </summary>
        private string m_editorContentPath;
        /// <summary>
        /// This is the dock passed to CreateWindows and stays null until then, so the GoTo methods
        /// do nothing before the windows exist.
        /// </summary>
        RadDock m_dock;

        /// <summary>
        /// These host windows are cast to the tree and state machine forms wherever they are used,
        /// and a failed cast is skipped rather than treated as an error.
        /// </summary>
        public HostWindow wndAnimationTree;
        public HostWindow wndAnimationStateMachine;

        ILogManager m_logManager;

        /// <summary>
        /// This is the path of the last file loaded or saved. It is null for a new controller,
        /// which makes Save fall back to Save as and stops uploads to the game.
        /// </summary>
        string m_animationControllerFilePath;

        MyExtDebugClient m_extDebugClient;
        readonly MyAnimationControllerDebugging m_animationControllerDebugging;
        /// <summary>
        /// ProcessDebugMessage writes this flag and Update copies it into the debugging helper. It
        /// is true only after the game reports a controller whose name matches the SubtypeId of the
        /// one being edited.
        /// </summary>
        bool m_msgFutureEnabledDebugging = false;

        /// <summary>
        /// These are state snapshots from the game waiting for Update to apply them, in arrival
        /// order.
        /// </summary>
        private readonly Queue<MyExternalDebugStructures.ACSendStateToEditorMsg> m_msgChangeStateQueue = new Queue<MyExternalDebugStructures.ACSendStateToEditorMsg>();

        public MyAnimationControllerDebugging AnimationControllerDebugging { get { return m_animationControllerDebugging; } }

        public ILogManager LogManager { get { return m_logManager; } }

        /// <summary>
        /// The static DataLayer of WindowVariableList is set before anything else so that variable
        /// lists use this plugin's data, and the plugin then starts with an empty controller
        /// through New.
        /// </summary>
        public AnimationControllerPlugin()
        {
            DataLayer = new AnimationControllerPluginDataLayer();
            WindowVariableList.DataLayer = DataLayer;
            m_animationControllerDebugging = new MyAnimationControllerDebugging(this);

            DataLayer.New();
        }


        /// <summary>
        /// Sets up global type metadata, paths, the log manager and the default log, then
        /// subscribes to game debug messages. It returns true unconditionally.
        /// </summary>
        bool IVRageEditorPlugin.Init(IVRageEditor editor)
        {
            MyGlobalTypeMetadata.Static.Init(includeDictionary: true);

            m_editorContentPath = Path.Combine(editor.PluginsPath, "AnimationController", "Content");

            m_logManager = editor.LogManager;
           
            // Init log
            var logPath = Path.Combine(Path.GetTempPath(), "AnimationControllerPlugin.log");
            var log = new MyLog(false);
            log.Init(logPath, new StringBuilder());
            MyLog.Default = log;

            m_extDebugClient = editor.GameDebugClient;
            // Dispose removes this handler, so after Dispose the client no longer calls into this
            // plugin.
            m_extDebugClient.ReceivedMsg += ProcessDebugMessage;

            return true;
        }

        /// <summary>
        /// Expects Init to have stored the debug client, because that is the only place it is set.
        /// </summary>
        public void Dispose()
        {
            m_extDebugClient.ReceivedMsg -= ProcessDebugMessage;
            m_extDebugClient = null;
        }

        /// <summary>
        /// Looks up windows already present in the dock by name and adds new documents only when
        /// none is found. In both cases fresh form content built with this plugin is loaded into
        /// the host window.
        /// </summary>
        void IVRageEditorPlugin.CreateWindows(global::Telerik.WinControls.UI.Docking.RadDock dock, RadRibbonBar ribbon, out List<DockWindow> outWindows, out List<RibbonTab> outRibbonTabs)
        {
            m_dock = dock;

            String nameAnimationStateMachine = "WindowAnimationStateMachine";
            String nameAnimationTree = "AnimationTree";

            // Without a ribbon, no tabs are reported back to the editor.
            if (ribbon != null)
            {
                InitRibbon(ribbon, out outRibbonTabs);
            }
            else
            {
                outRibbonTabs = null;
            }

            // Create AnimationTree window
            wndAnimationTree = dock.DockWindows.FirstOrDefault(x => x.Name == nameAnimationTree) as HostWindow;
            // Because of the as-cast, a window with this name that is not a HostWindow counts as
            // missing, and a new one is created.
            if (wndAnimationTree == null)
            {
                wndAnimationTree = new HostWindow();
                wndAnimationTree.Name = nameAnimationTree;

                InitWindow(wndAnimationTree, new WindowAnimationTree(this));

                dock.AddDocument(wndAnimationTree);
            }
            else
            {
                // An existing host still gets a new form, so its content always refers to this
                // plugin instance.
                InitWindow(wndAnimationTree, new WindowAnimationTree(this));
            }

            // Create plugin window
            wndAnimationStateMachine = dock.DockWindows.FirstOrDefault(x => x.Name == nameAnimationStateMachine) as HostWindow;
            if (wndAnimationStateMachine == null)
            {
                wndAnimationStateMachine = new HostWindow();
                wndAnimationStateMachine.Name = nameAnimationStateMachine;
                
                WindowAnimationStateMachine wnd = new WindowAnimationStateMachine(this);
                InitWindow(wndAnimationStateMachine, wnd);

                dock.AddDocument(wndAnimationStateMachine);
            }
            else
            {
                InitWindow(wndAnimationStateMachine, new WindowAnimationStateMachine(this));
            }

            // Both host windows are reported back to the editor, the state machine window first.
            outWindows = new List<DockWindow>() { wndAnimationStateMachine, wndAnimationTree };
            // Switching to the tree window reloads it from the data; see ActiveWindowChanged.
            dock.ActiveWindowChanged += ActiveWindowChanged;

            // Both forms display the controller name, so each is refreshed once its content
            // exists.
            var animationStateMachine = wndAnimationStateMachine.Content as WindowAnimationStateMachine;

            if (animationStateMachine != null)
            {
                animationStateMachine.ReloadControllerName();
            }

            var animationTree = wndAnimationTree.Content as WindowAnimationTree;

            if (animationTree != null)
            {
                animationTree.ReloadControllerName();
            }
        }
        
        /// <summary>
        /// Always allows the editor to close; unsaved changes are not checked here.
        /// </summary>
        public bool Closing()
        {
            return true;
        }

        /// <summary>
        /// Only the animation tree form reacts to activation, rebuilding its state machine node
        /// list so that edits made in the state machine window appear there. Activating any other
        /// window is ignored.
        /// </summary>
        private void ActiveWindowChanged(object sender, DockWindowEventArgs e)
        {
            HostWindow window = e.DockWindow as HostWindow;

            if (window == null)
                return;

            var wnd = window.Content as WindowAnimationTree;

            if (wnd != null)
            {
                wnd.ReloadFromData(reloadSMNodeList: true);
            }
        }

        /// <summary>
        /// Finds or creates the main tab and the File group by name, so running this again on the
        /// same ribbon adds no duplicate buttons. The tab is returned whether it was found or
        /// created.
        /// </summary>
        private void InitRibbon(RadRibbonBar ribbon, out List<RibbonTab> outRibbonTabs)
        {
            //
            // Command tabs
            //
            RibbonTab mainRibbonTab = ribbon.CommandTabs["mainRibbonTab"] as RibbonTab;
            // An existing tab with this name is reused rather than duplicated.
            if (mainRibbonTab == null)
            {
                mainRibbonTab = new RibbonTab();
                mainRibbonTab.Name = "mainRibbonTab";
                mainRibbonTab.Text = "Animation Controller";
                mainRibbonTab.Visibility = ElementVisibility.Visible;

                ribbon.CommandTabs.AddRange(new RadItem[] { mainRibbonTab });
            }

            RadRibbonBarGroup group = mainRibbonTab.Items["animationsBarGroup"] as RadRibbonBarGroup;
            // Buttons are built only when the group is new, and an existing group keeps the
            // buttons it already has.
            if (group == null)
            {
                RadButtonElement bNew = new RadButtonElement();
                bNew.Name = "btnNewController"; 
                bNew.Text = "New";
                // Image.FromFile throws if the file is missing, so each image named here must
                // exist in the content folder.
                bNew.Image = Image.FromFile(Path.Combine(m_editorContentPath, "new.png"));
                bNew.ImageAlignment = ContentAlignment.MiddleCenter;
                bNew.TextAlignment = ContentAlignment.BottomCenter;
                // Each button only forwards to the same public method that the keyboard shortcuts
                // in GlobalKeyDown call.
                bNew.Click += (sender, args) =>
                {
                    NewFile();
                };

                RadButtonElement bOpen = new RadButtonElement();
                bOpen.Name = "btnLoadController"; 
                bOpen.Text = "Load...";
                bOpen.Image = Image.FromFile(Path.Combine(m_editorContentPath, "load.png"));
                bOpen.ImageAlignment = ContentAlignment.MiddleCenter;
                bOpen.TextAlignment = ContentAlignment.BottomCenter;
                bOpen.Click += (sender, args) =>
                {
                   OpenFileDialog();
                };

                RadButtonElement bSave = new RadButtonElement();
                bSave.Name = "btnSaveController"; 
                bSave.Text = "Save";
                bSave.Image = Image.FromFile(Path.Combine(m_editorContentPath, "save.png"));
                bSave.ImageAlignment = ContentAlignment.MiddleCenter;
                bSave.TextAlignment = ContentAlignment.BottomCenter;
                bSave.Click += (sender, args) =>
                {
                    SaveFileSameName();
                };

                RadButtonElement bSaveAs = new RadButtonElement();
                bSaveAs.Name = "btnSaveControllerAs"; 
                bSaveAs.Text = "Save as...";
                // Save as uses the same icon as Save.
                bSaveAs.Image = Image.FromFile(Path.Combine(m_editorContentPath, "save.png"));
                bSaveAs.ImageAlignment = ContentAlignment.MiddleCenter;
                bSaveAs.TextAlignment = ContentAlignment.BottomCenter;
                bSaveAs.Click += (sender, args) => 
                {
                    SaveFileDialog();
                };

                RadMenuSeparatorItem separator = new RadMenuSeparatorItem();

                RadButtonElement bRenameController = new RadButtonElement();
                bRenameController.Name = "btnRenameController"; 
                bRenameController.Text = "Set Name...";
                bRenameController.Image = Image.FromFile(Path.Combine(m_editorContentPath, "rename.png"));
                bRenameController.ImageAlignment = ContentAlignment.MiddleCenter;
                bRenameController.TextAlignment = ContentAlignment.BottomCenter;
                bRenameController.Click += (sender, args) =>
                {
                    RenameController();
                };

                group = new RadRibbonBarGroup();
                group.Name = "animationsBarGroup";
                group.Text = "File";
                group.Visibility = ElementVisibility.Visible;
                group.ZIndex = 100;

                // Items are added one at a time, so this order is the order in which they appear
                // in the group.
                group.Items.AddRange(new RadItem[] { bNew });
                group.Items.AddRange(new RadItem[] { bOpen });
                group.Items.AddRange(new RadItem[] { bSave });
                group.Items.AddRange(new RadItem[] { bSaveAs });
                group.Items.AddRange(new RadItem[] { separator });
                group.Items.AddRange(new RadItem[] { bRenameController });

                mainRibbonTab.Items.AddRange(new RadItem[] { group });
            }

            outRibbonTabs = new List<RibbonTab>() { mainRibbonTab };
        }

        /// <summary>
        /// Writes to the remembered path and uploads to the game on success, or shows
        /// DataLayer.LastError in a message box and the log on failure. With no remembered path it
        /// opens Save as, whose FileOk handler sets the path.
        /// </summary>
        public void SaveFileSameName()
        {
            if (m_animationControllerFilePath != null)
            {
                if (DataLayer.SaveToFile(m_animationControllerFilePath))
                {
                    m_logManager.AddLog(string.Format("Animation controller saved to file {0}.", m_animationControllerFilePath), LogSeverity.Info);

                    UploadControllerToGame();
                }
                else
                {
                    string message = "Saving of animation controller definition failed: "+DataLayer.LastError;
                    System.Windows.Forms.MessageBox.Show(message);
                    m_logManager.AddLog(message, LogSeverity.Error);
                }
            }
            else
            {
               SaveFileDialog();
            }
        }

        /// <summary>
        /// Sends a reload request only when the client is connected, a controller exists and it has
        /// a file path. The message carries the current content root, the file path and the
        /// controller's SubtypeName.
        /// </summary>
        private void UploadControllerToGame()
        {
            if (m_extDebugClient.ConnectedToGame && DataLayer.Controller != null && m_animationControllerFilePath != null)
            {
                var msg = new MyExternalDebugStructures.ACReloadInGameMsg
                {
                    ACContentAddress = MyPathUtils.CurrentContentPath,
                    ACAddress = m_animationControllerFilePath,
                    ACName = DataLayer.Controller.Id.SubtypeName
                };

                m_extDebugClient.SendMessageToGame(msg);
            }
        }

        /// <summary>
        /// Changes only the controller's SubtypeName in memory, and nothing is saved or uploaded
        /// until the next save. Cancelling the dialog leaves the name as it was, and after a change
        /// both windows refresh the displayed name.
        /// </summary>
        private void RenameController()
        {
            TextEditForm sceneRename = new TextEditForm();
            sceneRename.Text = "Rename animation controller " + DataLayer.Controller.Id.SubtypeName;
            sceneRename.InputText = DataLayer.Controller.Id.SubtypeName;
            if (sceneRename.ShowDialog() == DialogResult.OK)
            {
                DataLayer.Controller.Id.SubtypeName = sceneRename.InputText;

                var animationStateMachine = wndAnimationStateMachine.Content as WindowAnimationStateMachine;

                if (animationStateMachine != null)
                {
                    animationStateMachine.ReloadControllerName();
                }

                var animationTree = wndAnimationTree.Content as WindowAnimationTree;

                if (animationTree != null)
                {
                    animationTree.ReloadControllerName();
                }
            }
        }

        private void InitWindow(HostWindow renderWindow, Form wndContent)
        {
            renderWindow.LoadContent(wndContent);
        }

        /// <summary>
        /// Asks for confirmation first. The file path, used MWM records and content root are
        /// cleared only if DataLayer.New succeeds, so a failed reset leaves them as they were.
        /// </summary>
        public void NewFile()
        {
            if (MessageBox.Show("Create new file? All unsaved changes will be lost.", "Warning", MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                if (DataLayer.New())
                { 
                    m_animationControllerFilePath = null;
                    // MyUsedMwms and MyPathUtils are accessed through the type, so these resets
                    // affect that shared state and not just this plugin.
                    MyUsedMwms.ClearAll();
                    MyPathUtils.CurrentContentPath = null;

                    var animationStateMachine = wndAnimationStateMachine.Content as WindowAnimationStateMachine;

                    if (animationStateMachine != null)
                    {
                        // Lists are rebuilt and the selection dropped, so the state machine window
                        // does not keep objects of the discarded controller selected.
                        animationStateMachine.ReloadFromData(reloadStateMachinesList: true, reloadLayersList: true);
                        animationStateMachine.UnselectAnyObjects();
                    }

                    var animationTree = wndAnimationTree.Content as WindowAnimationTree;

                    if (animationTree != null)
                    {
                        animationTree.ReloadFromData(reloadSMNodeList: true);
                    }

                    m_logManager.AddLog("Created new animation controller.", LogSeverity.Info);
                }
                else
                {
                    m_logManager.AddLog("Creating new animation controller failed.", LogSeverity.Error);
                }
            }
        }

        /// <summary>
        /// Loading happens in the FileOk handler, which runs when the user confirms a file.
        /// Cancelling the dialog loads nothing.
        /// </summary>
        public void OpenFileDialog()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = "*.sbc";
            dlg.Filter = "Definition files (*.sbc)|*.sbc|All files (*.*)|*.*";
            dlg.FileOk += dlgOpenFile_FileOk;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Saving happens in the FileOk handler, so closing the dialog without confirming writes
        /// nothing.
        /// </summary>
        public void SaveFileDialog()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = "*.sbc";
            dlg.Filter = "Definition files (*.sbc)|*.sbc|All files (*.*)|*.*";
            dlg.FileOk += dlgSaveFile_FileOk;
            dlg.ShowDialog();
        }

       /// <summary>
       /// On success the plugin remembers the path and content root, builds interaction nodes for
       /// every animation tree in the loaded controller, and only then reloads and aligns both
       /// windows.
       /// </summary>
       private void dlgOpenFile_FileOk(object sender, CancelEventArgs e)
        {
                OpenFileDialog dlg = (OpenFileDialog)sender;

                // On failure the previous path and content root are kept. e.Cancel stays false, so
                // the dialog closes anyway.
                if (DataLayer.LoadFromFile(dlg.FileName))
                {
                    m_animationControllerFilePath = dlg.FileName;

                    // Used MWM records from the previous controller are cleared before the new
                    // content root is set.
                    MyUsedMwms.ClearAll();
                    MyPathUtils.CurrentContentPath = MyPathUtils.GetContentPath(dlg.FileName);

                    VRage.Game.ObjectBuilders.MyObjectBuilder_AnimationControllerDefinition animController = DataLayer.Controller;

                    // A null content root is treated as the file lying outside the game content
                    // folder. Only warnings are logged, and no interaction nodes are built.
                    if (MyPathUtils.CurrentContentPath == null)
                    {
                        LogManager.AddLog("Animation controller is not in the content path of the game.", LogSeverity.Warning);
                        LogManager.AddLog("Linkage to MWM files might not work. Please move animation controller to content folder.", LogSeverity.Warning);
                    }
                    else if (animController.StateMachines != null)
                    {
                        // Null state machines, node lists, nodes and node trees are skipped. Each
                        // remaining tree gets interaction nodes tagged with its state machine name
                        // and node name, using a new factory per node.
                        foreach (VRage.Game.ObjectBuilders.MyObjectBuilder_AnimationSM stateMachine in animController.StateMachines)
                        {
                            if (stateMachine == null || stateMachine.Nodes == null)
                                continue;

                            foreach(VRage.Game.ObjectBuilders.MyObjectBuilder_AnimationSMNode node in stateMachine.Nodes)
                            {
                                if (node == null || node.AnimationTree == null)
                                    continue;

                                MyAnimTreeNodeInteractionFactory animTreeNodeInteractionFactory = new MyAnimTreeNodeInteractionFactory();
                                animTreeNodeInteractionFactory.CreateInteractionNodes(node.AnimationTree, null, stateMachine.Name, node.Name);
                            }
                        }
                    }

                    var animationStateMachine = wndAnimationStateMachine.Content as WindowAnimationStateMachine;

                    if (animationStateMachine != null)
                    {
                        animationStateMachine.ReloadFromData(reloadStateMachinesList: true, reloadLayersList: true);
                        animationStateMachine.UnselectAnyObjects();
                        // Views are aligned after a load but not after New.
                        animationStateMachine.AlignGraphView();
                    }

                    var animationTree = wndAnimationTree.Content as WindowAnimationTree;

                    if (animationTree != null)
                    {
                        animationTree.ReloadFromData(reloadSMNodeList: true);
                        animationTree.AlignGraphView();
                    }
            
                    m_logManager.AddLog(string.Format("Loaded animation controller {0}.", dlg.FileName), LogSeverity.Info);
                }
                else
                {
                    string message = "Loading of animation controller definition failed: "+DataLayer.LastError;
                    System.Windows.Forms.MessageBox.Show(message);
                    m_logManager.AddLog(message, LogSeverity.Error);
                }
       }

        /// <summary>
        /// Unlike loading, a save outside the content folder keeps the previous content root
        /// instead of clearing it. The new path is remembered either way, and the controller is
        /// then uploaded.
        /// </summary>
        private void dlgSaveFile_FileOk(object sender, CancelEventArgs e)
        {
            SaveFileDialog dlg = (SaveFileDialog)sender;

            if (DataLayer.SaveToFile(dlg.FileName))
            {
                m_animationControllerFilePath = dlg.FileName;

                string newContentPath = MyPathUtils.GetContentPath(dlg.FileName);
                if (newContentPath != null)
                {
                    MyPathUtils.CurrentContentPath = newContentPath;
                }

                m_logManager.AddLog(string.Format("Animation controller saved to file {0}.", dlg.FileName), LogSeverity.Info);

                UploadControllerToGame();
            }
            else
            {
                string message = "Saving of animation controller definition failed: " + DataLayer.LastError;
                System.Windows.Forms.MessageBox.Show(message);
                m_logManager.AddLog(message, LogSeverity.Error);
            }
        }

        /// <summary>
        /// Does nothing before CreateWindows or when the tree window has no content. Setting
        /// ActiveWindow can raise ActiveWindowChanged, which reloads the tree form, and the
        /// selection is made after that.
        /// </summary>
        public void GoToAnimationTree(string stateMachine, string nodeName)
        {
            if (m_dock != null)
            {
                if (wndAnimationTree != null && wndAnimationTree.Content != null)
                {
                    m_dock.ActiveWindow = wndAnimationTree;

                    var animTree = wndAnimationTree.Content as WindowAnimationTree;
                    if (animTree != null)
                    {
                        animTree.SelectAnimationTree(stateMachine, nodeName);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same guards as GoToAnimationTree, and selects the state machine before looking
        /// up the node by name.
        /// </summary>
        public void GoToStateMachineNode(string stateMachineName, string nodeName)
        {
            if (m_dock != null)
            {
                if (wndAnimationStateMachine != null && wndAnimationStateMachine.Content != null)
                {
                    m_dock.ActiveWindow = wndAnimationStateMachine;

                    var win = wndAnimationStateMachine.Content as WindowAnimationStateMachine;
                    if (win != null)
                    {
                        win.SelectStateMachine(stateMachineName);
                        win.SelectNode(nodeName);
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl+Shift+S is Save as, Ctrl+S saves to the remembered path, Ctrl+O opens and Ctrl+N
        /// creates a new file. Alt is not checked, so Ctrl+Alt+S also saves.
        /// </summary>
        public void GlobalKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                if (e.Shift && e.KeyCode == Keys.S)
                {
                    SaveFileDialog();
                }
                else if (!e.Shift && e.KeyCode == Keys.S)
                {
                    SaveFileSameName();
                }
                else if (!e.Shift && e.KeyCode == Keys.O)
                {
                    OpenFileDialog();
                }
                else if (!e.Shift && e.KeyCode == Keys.N)
                {
                    NewFile();
                }
            }
        }

        /// <summary>
        /// Tries each known message type in turn; a false result from ReadMessageFromPtr moves on
        /// to the next type, and unrecognised messages are ignored. Only the flag and the queue are
        /// touched here, and the windows are updated later in Update.
        /// </summary>
        public void ProcessDebugMessage(MyExternalDebugStructures.CommonMsgHeader header, IntPtr data)
        {
            if (!header.IsValid)
                return;

            MyExternalDebugStructures.ACConnectToEditorMsg connectMsg;
            if (MyExternalDebugStructures.ReadMessageFromPtr(ref header, data, out connectMsg))
            {
                // A connect message for another controller, or one arriving with no controller
                // loaded, sets the flag to false, turning debugging off.
                m_msgFutureEnabledDebugging = DataLayer.Controller != null && connectMsg.ACName == DataLayer.Controller.Id.SubtypeId;
                return;
            }

            MyExternalDebugStructures.ACSendStateToEditorMsg stateMsg;
            if (MyExternalDebugStructures.ReadMessageFromPtr(ref header, data, out stateMsg))
            {
                if (m_msgFutureEnabledDebugging)
                {
                    // State messages that arrive while the flag is false are dropped rather than
                    // queued.
                    m_msgChangeStateQueue.Enqueue(stateMsg);
                }
                return;
            }
        }



        /// <summary>
        /// Nothing needs to happen when the editor shows or hides a window.
        /// </summary>
        void IVRageEditorPlugin.ShowWindow(DockWindow window)
        {
        }

        void IVRageEditorPlugin.HideWindow(DockWindow window)
        {
        }

        /// <summary>
        /// Called by the editor; first syncs the debugging helper's enabled state with the flag,
        /// then drains the queue. Each snapshot recomputes highlights from its current node address
        /// and visited tree path before both windows redraw them.
        /// </summary>
        void IVRageEditorPlugin.Update()
        {
            // SetEnabled is called only when the state actually differs, not on every Update.
            if (AnimationControllerDebugging.IsEnabled != m_msgFutureEnabledDebugging)
            {
                AnimationControllerDebugging.SetEnabled(m_msgFutureEnabledDebugging);
            }

            while (m_msgChangeStateQueue.Count > 0)
            {
                var animStateMachine = wndAnimationStateMachine.Content as WindowAnimationStateMachine;
                var animTree = wndAnimationTree.Content as WindowAnimationTree;

                MyExternalDebugStructures.ACSendStateToEditorMsg msg = m_msgChangeStateQueue.Dequeue();

                // Each message is applied in full, so with three queued messages highlights are
                // computed and drawn three times, and the last message's highlights remain
                // visible.
                AnimationControllerDebugging.ProcessHighlights(DataLayer.Controller, msg.CurrentNodeAddress, msg.VisitedTreeNodesPath);
                if (animStateMachine != null)
                {
                    animStateMachine.HighlightActiveNodes();
                }
                if (animTree != null)
                {
                    animTree.HighlightActiveNodes();
                }


            }
                
          

        }

        /// <summary>
        /// Gaining or losing control from the editor needs no work here.
        /// </summary>
        void IVRageEditorPlugin.AcquireControl()
        {

        }

        void IVRageEditorPlugin.ReleaseControl()
        {
        }

        /// <summary>
        /// Returning null means this plugin supplies no assembly for the request.
        /// </summary>
        System.Reflection.Assembly IVRageEditorPlugin.OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return null;
        }

        public string EditorCaptionPostfix { get; private set; }

        /// <summary>
        /// The plugin exposes no settings object.
        /// </summary>
        object IVRageEditorPlugin.Settings
        {
            get
            {
                return null;
            }
        }

        string IVRageEditorPlugin.EditorCaptionPostfix
        {
            get { return ""; }
        }
    }

}
