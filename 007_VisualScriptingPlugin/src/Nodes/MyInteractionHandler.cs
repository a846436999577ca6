/*
 * A single shared instance holds the editor's visual scripts, and all node edits go through one
 * "active" script. Loaded graphs are node lists kept by name in three dictionaries, one each for
 * common, mission and objective scripts; state machines are kept apart as object builders plus
 * file paths. Switch picks the active script and points m_activeList at that script's stored list.
 * Focus calls Switch and then opens, reuses or rebuilds the dock window. Load deserializes a file,
 * loads its dependencies first, then builds the nodes. Save writes the active list back to a file.
 * Node edits, saves and lookups act on m_activeList, so callers must first select a script through
 * Switch or Focus. The class also creates mission folders from templates and rewrites the world
 * file to point at them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Graph;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VisualScriptingPlugin.Utils;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.Campaign;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRage.Collections;
using VRageMath;

namespace VisualScriptingPlugin.Nodes
{

    public sealed class MyInteractionHandler
    {
        /// <summary>
        /// Maps a state machine name to the file it was loaded from. LoadStateMachine fills it
        /// together with m_stateMachineInstances, and Focus needs an entry in both before it can
        /// build a state machine window.
        /// </summary>
        private readonly Dictionary<string, string> m_stateMachines = new Dictionary<string, string>();

        // dictionary of state machine graphs
        private readonly Dictionary<string, MyObjectBuilder_ScriptSM> m_stateMachineInstances = new Dictionary<string, MyObjectBuilder_ScriptSM>();
        /// <summary>
        /// Each of these three maps a script name to its node list, one dictionary per script type.
        /// CreateScript checks a name against all three to reject duplicates, and Switch creates an
        /// empty list the first time a name is used with a type.
        /// </summary>
        private readonly Dictionary<string, List<MyScriptNodeInteraction>> m_scripts = new Dictionary<string, List<MyScriptNodeInteraction>>();
        private readonly Dictionary<string, List<MyScriptNodeInteraction>> m_missionScripts = new Dictionary<string, List<MyScriptNodeInteraction>>();
        private readonly Dictionary<string, List<MyScriptNodeInteraction>> m_objectiveScripts = new Dictionary<string, List<MyScriptNodeInteraction>>();
        
        /// <summary>
        /// Interface type of each script (level or state machine script, or one read from the
        /// file). It is set on creation or load, and Switch copies it into ActiveScriptInterface.
        /// </summary>
        private readonly Dictionary<string, Type> m_scriptInterfacesByName = new Dictionary<string, Type>();
        /// <summary>
        /// Where each script was loaded from or last saved to. A script with no entry has never
        /// been written, so Save, SaveAll, GetDependencyPaths and ForceSaveScript fall back to a
        /// save dialog for it.
        /// </summary>
        private readonly Dictionary<string, string> m_scriptNamesToFilePaths = new Dictionary<string, string>();
        /// <summary>
        /// Editor window per script. Focus treats an entry whose window is disposed or has no
        /// parent as stale and rebuilds it.
        /// </summary>
        private readonly Dictionary<string, WindowScriptEditor> m_scriptWindows = new Dictionary<string, WindowScriptEditor>();
        /// <summary>
        /// Cache of the variable nodes in the active list. DeclaredVariables rebuilds it after a
        /// Switch, and AddInteraction and RemoveInteraction keep it current between rebuilds.
        /// </summary>
        private readonly HashSet<MyScriptNodeVariableInteraction> m_activeVariableSet = new HashSet<MyScriptNodeVariableInteraction>();
        private readonly Dictionary<string, WindowStateMachine> m_stateMachinesWindows = new Dictionary<string, WindowStateMachine>();
        private readonly MyClipboardHandler m_clipboard = new MyClipboardHandler();
        /// <summary>
        /// Cached output node of the active script. Switch finds it only for common scripts, and
        /// AddInteraction and RemoveInteraction update it.
        /// </summary>
        private MyScriptNodeOutputInteraction m_activeOutputNode;
        /// <summary>
        /// Set while scripts are being created or loaded. AddInteraction and RemoveInteraction
        /// return at once while it is true, so no EventAdded or BeforeEventRemoved fires during
        /// that time.
        /// </summary>
        private bool m_loading;
        /// <summary>
        /// The same list object that is stored in one of the script dictionaries, so adding to it
        /// changes the stored script directly. It is null when no script is active.
        /// </summary>
        private List<MyScriptNodeInteraction> m_activeList;
        /// <summary>
        /// Set by Switch. It tells DeclaredVariables that the variable cache belongs to another
        /// list and must be rebuilt.
        /// </summary>
        private bool m_variableSetNeedsInit = true;

        /// <summary>
        /// Backing field for Instance, created on first access.
        /// </summary>
        private static MyInteractionHandler m_instance;

        public RichTextBox DebugTextBox;
        public ProgressBar ProgressBar;

        // For saving scenario into whole world
        public MyObjectBuilder_Campaign CurrentScenario { get; set; }
        /// <summary>
        /// The directory of this file is the root under which Save, CreateMission and the
        /// AddExisting methods place their Scripts, Worlds and Screens folders.
        /// </summary>
        public string CurrentScenarioFile { get; set; }

        public ScriptType ActiveScriptType { get; private set; }
        public string ActiveScriptName { get; private set; }
        public Type ActiveScriptInterface { get; private set; }
        public WindowScriptEditor ActiveScriptEditor { get; private set; }

        /// <summary>
        /// Focus clears this set on every call, and CopySelection sends it to the clipboard.
        /// </summary>
        public HashSet<MyScriptNodeInteraction> SelectedInteractions { get; private set; }

        public event Action<MyScriptNodeEventInteraction> EventAdded;
        public event Action<MyScriptNodeEventInteraction> BeforeEventRemoved;
        public event Action<string, string, ScriptType> ScriptLoaded;

        public static MyInteractionHandler Instance
        {
            // The constructor is private, so this getter is the only place an instance is created.
            get { return m_instance ?? (m_instance = new MyInteractionHandler()); }
        }

        public string[] LoadedScriptNames
        {
            // Lists common scripts only. CreateNode offers these names when a script-call node is
            // placed.
            get { return m_scripts.Keys.ToArray(); }
        }

        public bool HasInput
        {
            // Compares exact types, so a subclass of the input node does not count as an input.
            get { return m_activeList.Any(interaction => typeof(MyScriptNodeInputInteraction) == interaction.GetType()); }
        }

        public MyScriptNodeOutputInteraction Output
        {
            get { return m_activeOutputNode; }
        }

        public string[] MissionLogicScripts
        {
            // Despite the name, this returns the names of objective scripts.
            get { return m_objectiveScripts.Keys.ToArray(); }
        }
        

        // Logic templates folder
        public string TemplatesDirectory { get; set; }

        public HashSetReader<MyScriptNodeVariableInteraction> DeclaredVariables
        {
            // Returns null when no script is active. Otherwise it rebuilds the cache once after
            // each Switch and hands out a read-only view over the live set, so later
            // AddInteraction and RemoveInteraction calls show through that view.
            get {
                if (m_activeList == null)
                    return null;
                if (m_variableSetNeedsInit)
                {
                    m_activeVariableSet.Clear();
                    m_activeList?.OfType<MyScriptNodeVariableInteraction>().ForEach(variable => m_activeVariableSet.Add(variable));
                    m_variableSetNeedsInit = false;
                }
                return new HashSetReader<MyScriptNodeVariableInteraction>(m_activeVariableSet);
            }
        }

        /// <summary>
        /// Private so that every caller goes through Instance.
        /// </summary>
        private MyInteractionHandler()
        {
            SelectedInteractions = new HashSet<MyScriptNodeInteraction>();
        }

        /// <summary>
        /// Must be called once the main dock exists; without it, closing windows gives no save
        /// prompt and does not reset the active script.
        /// </summary>
        public void Init()
        {
            VisualScriptingTools.MainPluginDock.DockWindowClosed += MainPluginDock_DockWindowClosed;
            VisualScriptingTools.MainPluginDock.DockWindowClosing += MainPluginDock_DockWindowClosing;
        }

        /// <summary>
        /// Runs before a dock window closes. Each savable editor kind (script, state machine,
        /// campaign) is checked in turn, and a dirty one gets a Yes/No/Cancel prompt. Yes saves and
        /// closes, No closes without saving, and Cancel stops the close. Because the window content
        /// is a single object, at most one of the three checks can match.
        /// </summary>
        private void MainPluginDock_DockWindowClosing(object sender, DockWindowCancelEventArgs e)
        {
            HostWindow window = e.NewWindow as HostWindow;
            if (window != null)
            {
                WindowScriptEditor editor = window.Content as WindowScriptEditor;
                ISavableForm savable = editor;

                // Starts at No so that a window with nothing unsaved closes without any prompt.
                DialogResult result = DialogResult.No;
                // Ask the user if the script wasn't saved
                if (editor != null && savable != null && savable.IsDirty)
                {
                    result = RadMessageBox.Show("Do you want to save changes?", editor.ScriptName, MessageBoxButtons.YesNoCancel);

                    if (result == DialogResult.Yes)
                        savable.Save();
                }

                WindowStateMachine stateMachineEditor = window.Content as WindowStateMachine;
                savable = stateMachineEditor;
                if (stateMachineEditor != null && savable != null && savable.IsDirty)
                {
                    result = RadMessageBox.Show("Do you want to save changes?", stateMachineEditor.Text, MessageBoxButtons.YesNoCancel);

                    if (result == DialogResult.Yes)
                        savable.Save();
                }

                WindowCampaignEditor campaignEditor = window.Content as WindowCampaignEditor;
                savable = campaignEditor;
                if (campaignEditor != null && savable != null && savable.IsDirty)
                {
                    result = RadMessageBox.Show("Do you want to save changes?", campaignEditor.Text, MessageBoxButtons.YesNoCancel);

                    if (result == DialogResult.Yes)
                        savable.Save();
                }

                // Cancel the event if the user wanted to cancel the closing
                if (result == DialogResult.Cancel)
                    e.Cancel = true;
                
            }
        }
        

        /// <summary>
        /// Runs after a dock window has closed. It drops the active state when the closed window
        /// was the active script's editor or any state machine window. The script's nodes stay
        /// loaded in their dictionary.
        /// </summary>
        private void MainPluginDock_DockWindowClosed(object sender, DockWindowEventArgs e)
        {
           HostWindow window = e.DockWindow as HostWindow;
           if (window != null)
           {
               WindowStateMachine stateMachine = window.Content as WindowStateMachine;
               WindowScriptEditor editor = window.Content as WindowScriptEditor;
               // Any state machine window triggers the reset, even one that was not active. A
               // script editor triggers it only when its ScriptName matches ActiveScriptName.
               if ((editor != null && m_activeList != null && editor.ScriptName == ActiveScriptName ) || stateMachine != null)
               {
                   ClearActiveState();
               }
           }
        }

        /// <summary>
        /// Drops only the selection of the active script. Nothing is removed from the dictionaries,
        /// so the script stays loaded and Focus can reopen it. DeclaredVariables returns null while
        /// m_activeList is null.
        /// </summary>
        public void ClearActiveState()
        {
            ActiveScriptName = null;
            ActiveScriptType = ScriptType.None;
            ActiveScriptInterface = null;
            ActiveScriptEditor = null;
            m_activeList = null;
            m_activeOutputNode = null;
        }

        /// <summary>
        /// Creates an empty script of the given type and opens it. Returns false if the name is
        /// already in any of the three script dictionaries (state machine names are not checked) or
        /// if the type's helper refuses. m_loading is cleared on every exit path. For StateMachine
        /// the call only focuses an already loaded state machine, and for None nothing happens;
        /// both still return true.
        /// </summary>
        public bool CreateScript(string scriptName, ScriptType type, string missionName = null)
        {
            // prevent adding unnecessary observers while creating script
            m_loading = true;

            // check if the script isn't duplicated
            if (m_scripts.ContainsKey(scriptName) || m_missionScripts.ContainsKey(scriptName) || m_objectiveScripts.ContainsKey(scriptName))
            {
                m_loading = false;
                return false;
            }
            
            // set the type of the script and create output node
            m_activeOutputNode = null;
            switch (type)
            {
                case ScriptType.Common:
                // CreateNormalScript has no failure path, so this case always reaches the final
                // return true.
                CreateNormalScript(scriptName, type);
                    break;
                case ScriptType.Mission:
                {
                    bool result = CreateMissionScript(scriptName, type);
                    if (!result)
                    {
                        m_loading = false;
                        return result;
                    }
                }
                    break;
                case ScriptType.Objective:
                {
                    bool result = CreateObjectiveScript(scriptName, type, missionName);
                    if (!result)
                    {
                        m_loading = false;
                        return result;
                    }
                }
                    break;
                case ScriptType.StateMachine:
                    // Nothing is created for state machines here. If the name is not loaded, Focus
                    // returns null and the method still reports success.
                    Focus(scriptName);
                    break;
                default:
                    m_loading = false;
                    break;
            }
            m_loading = false;

            return true;
        }

        /// <summary>
        /// The name is bound to the state machine interface, or the call fails if the name is
        /// already bound to another interface. The order matters: Switch creates the node list,
        /// Focus builds the window, and only then are the interface nodes created, because
        /// CreateInteractionInCenterWithOffset reads ActiveScriptEditor.GraphControl.
        /// </summary>
        private bool CreateObjectiveScript(string scriptName, ScriptType type, string missionName)
        {
            if (!m_scriptInterfacesByName.ContainsKey(scriptName))
                m_scriptInterfacesByName.Add(scriptName, typeof(IMyStateMachineScript));
            else if (m_scriptInterfacesByName[scriptName] != typeof(IMyStateMachineScript))
                return false;

            Switch(scriptName, type);
            // Focus must come before CreateInteractionsFromInterface so that ActiveScriptEditor is
            // this script's window when nodes are placed at its center.
            var savable = Focus(scriptName);

            // create methods from Interface
            CreateInteractionsFromInterface(typeof(IMyStateMachineScript));

            // first save is used to set the parent mission (used for the location)
            if (savable != null && !String.IsNullOrEmpty(missionName))
                savable.Save(missionName: missionName);

            return true;
        }

        /// <summary>
        /// Same steps as the objective case, bound to the level script interface. No first save is
        /// made, so the file path stays unset until the user saves.
        /// </summary>
        private bool CreateMissionScript(string scriptName, ScriptType type)
        {
            if (!m_scriptInterfacesByName.ContainsKey(scriptName))
                m_scriptInterfacesByName.Add(scriptName, typeof(IMyLevelScript));
            else if(m_scriptInterfacesByName[scriptName] != typeof(IMyLevelScript))
                return false;

            Switch(scriptName, type);
            Focus(scriptName);

            // create methods from Interface
            CreateInteractionsFromInterface(typeof(IMyLevelScript));

            return true;
        }

        /// <summary>
        /// A common script starts with a single input node at the center of the new window. The
        /// node is added to m_activeList directly, because m_loading blocks AddInteraction during
        /// creation. The first save passes "Common" as the mission folder name.
        /// </summary>
        private void CreateNormalScript(string scriptName, ScriptType type)
        {
            Switch(scriptName, type);
            var savable = Focus(scriptName);
            MyScriptNodeInteraction interaction = CreateInteractionInCenterWithOffset(typeof(MyScriptNodeInputInteraction), Vector2.Zero);
            m_activeList.Add(interaction);

            if (savable != null)
                savable.Save(missionName: "Common");
        }

        /// <summary>
        /// Makes a script active and shows its window, then returns that window as ISavableForm.
        /// Returns null when the name is unknown or when no name is given and none is active. The
        /// script type is taken from the first dictionary that holds the name, checked in the order
        /// mission, common, objective; state machines are tried last.
        /// </summary>
        public ISavableForm Focus(string scriptName = null)
        {
            if (scriptName == null)
                scriptName = ActiveScriptName;

            if(scriptName == null)
                return null;

            SelectedInteractions.Clear();
            WindowScriptEditor window;
            if (m_missionScripts.ContainsKey(scriptName))
            {
                Switch(scriptName, ScriptType.Mission);
            }
            else if (m_scripts.ContainsKey(scriptName))
            {
                Switch(scriptName, ScriptType.Common);
            }
            else if (m_objectiveScripts.ContainsKey(scriptName))
            {
                Switch(scriptName, ScriptType.Objective);
            }
            else
            {
                // A state machine window is rebuilt when it is missing, disposed or detached from
                // its host. Both the stored object builder and the file path must be present for
                // it to be built.
                if (m_stateMachines.ContainsKey(scriptName))
                {
                    ActiveScriptName = scriptName;
                    ActiveScriptType = ScriptType.StateMachine;
                    HostWindow host;

                    WindowStateMachine sm = null;
                    if (!m_stateMachinesWindows.TryGetValue(scriptName, out sm) || sm.IsDisposed || sm.Parent == null)
                    {
                        m_stateMachinesWindows.Remove(scriptName);
                        sm = null;
                        MyObjectBuilder_ScriptSM smOb;
                        string filePath;
                        if (m_stateMachineInstances.TryGetValue(scriptName, out smOb) && m_stateMachines.TryGetValue(scriptName, out filePath))
                        {
                            // Edits live only in the window, so a window built again reads what was last saved.
                            MyObjectBuilder_VSFiles saved;
                            // If the file cannot be read back, the object builder held in memory
                            // is used instead.
                            if (MyObjectBuilderSerializer.DeserializeXML(filePath, out saved) && saved.StateMachine != null)
                                m_stateMachineInstances[scriptName] = smOb = saved.StateMachine;
                            sm = new WindowStateMachine(scriptName);
                            sm.Deserialize(smOb, filePath);

                            host = CreateStateMachineHostWindow(scriptName, sm);
                            // An old dock window with the same host name ("StateMachine_" plus the
                            // name) is removed first, so the dock never holds two tabs for one
                            // state machine.
                            var previousWindow = VisualScriptingTools.MainPluginDock.GetWindow<HostWindow>(host.Name);
                            if (previousWindow != null)
                                VisualScriptingTools.MainPluginDock.RemoveWindow(previousWindow);
                            VisualScriptingTools.MainPluginDock.AddDocument(host);
                            m_stateMachinesWindows.Add(scriptName, sm);
                        }
                    }

                    // The host is shown and made the dock's active window whether the window was
                    // reused or just built.
                    host = sm.Parent as HostWindow;
                    if (host != null)
                    {
                        host.Show();
                        VisualScriptingTools.MainPluginDock.ActiveWindow = host;
                    }
                    return sm;
                }
                return null;
            }

            // Script editors follow the same reuse rule as state machines. CreateScriptingWindow
            // builds node visuals from m_activeList, which is correct here because Switch above
            // has already pointed it at this script.
            if (!m_scriptWindows.ContainsKey(scriptName))
                window = CreateScriptingWindow(scriptName);
            else
            {
                window = m_scriptWindows[scriptName];
                if (window.IsDisposed || window.Parent == null)
                {
                    m_scriptWindows.Remove(scriptName);
                    window = CreateScriptingWindow(scriptName);
                }
                else
                    (window.Parent as HostWindow).Show();
            }

            // The window becomes the active editor on both paths. CreateScriptingWindow also sets
            // this, but only when the window is built without error.
            ActiveScriptEditor = window;
            VisualScriptingTools.MainPluginDock.ActiveWindow = window.Parent as HostWindow;

            return window;
        }

        /// <summary>
        /// Registers the window first, then builds the graph from m_activeList in full passes.
        /// Builder binding is switched off, every node gets its visuals, then every node recreates
        /// its connections, and finally binding is switched back on. Each connection is therefore
        /// rebuilt only after every node in the list already has visuals.
        /// </summary>
        private WindowScriptEditor CreateScriptingWindow(string scriptName)
        {
            string windowName = "Script Editor (" + scriptName + ")";
            var window = new WindowScriptEditor(scriptName);
            window.Text = windowName;
            m_scriptWindows.Add(scriptName, window);
            try
            {
                // Disable the object builder that is bound to the visual scripting classes
                m_activeList.ForEach(interaction => interaction.DisableObjectBuilderInteraction = true);
                m_activeList.ForEach(interaction => interaction.InitVisuals(window.GraphControl));
                m_activeList.ForEach(interaction => interaction.RecreateConnections());
                // Re-enable the object builder
                m_activeList.ForEach(interaction => interaction.DisableObjectBuilderInteraction = false);
                // Nodes whose data is still invalid after the rebuild are disposed and then
                // removed from the script's list, so they are dropped from the stored script as
                // well.
                m_activeList.ForEach(interaction => { if (!interaction.HasValidData) interaction.Dispose(); });
                m_activeList.RemoveAll(interaction => !interaction.HasValidData);

                var host = new HostWindow(window){Name = windowName};
                host.CloseAction = DockWindowCloseAction.CloseAndDispose;
                //remove previously opened window if found
                var previousWindow = VisualScriptingTools.MainPluginDock.GetWindow<HostWindow>(host.Name);
                // The closed handler is unhooked while the old window is removed. That handler
                // would otherwise see the same ScriptName as ActiveScriptName and clear the active
                // state that Switch just set.
                if (previousWindow != null)
                {
                    VisualScriptingTools.MainPluginDock.DockWindowClosed -= MainPluginDock_DockWindowClosed;
                    VisualScriptingTools.MainPluginDock.RemoveWindow(previousWindow);
                    VisualScriptingTools.MainPluginDock.DockWindowClosed += MainPluginDock_DockWindowClosed;
                }

                VisualScriptingTools.MainPluginDock.AddDocument(host);
                ActiveScriptEditor = window;
                // Every time this window gains focus, its script becomes the active one again, so
                // m_activeList follows the tab the user is working in.
                host.GotFocus += (sender, args) => Focus(scriptName);
                CenterOnLeftTop();
            }
            catch (Exception)
            {
                VisualScriptingTools.Log.AddLog("Error occurred while reconstructing the graph.", VRageEditor.Managers.Logger.LogSeverity.Error);
                Debugger.Break();
                m_scriptWindows.Remove(scriptName);
            }

            return window;
        }

        /// <summary>
        /// The "StateMachine_" prefix on the host name is what Focus uses to find and remove an
        /// older tab for the same machine.
        /// </summary>
        private static HostWindow CreateStateMachineHostWindow(string scriptName, WindowStateMachine stateMachineWindow)
        {
            var host = new HostWindow(stateMachineWindow) {Name = "StateMachine_" + scriptName};
            host.CloseAction = DockWindowCloseAction.CloseAndDispose;
            host.Text = "State Machine - " + scriptName;
            return host;
        }

        /// <summary>
        /// An empty or null name clears the active state. Otherwise the name, type and interface
        /// become active, and m_activeList points at the stored list of that type, created empty on
        /// first use. For the None and StateMachine types no case matches, so m_activeList keeps
        /// its previous value. The output node cache is filled only for common scripts.
        /// </summary>
        public void Switch(string scriptName, ScriptType scriptType)
        {
            if (String.IsNullOrEmpty(scriptName))
            {
                ClearActiveState();
                m_variableSetNeedsInit = true;
                return;
            }

            ActiveScriptName = scriptName;
            ActiveScriptType = scriptType;
            ActiveScriptInterface = m_scriptInterfacesByName.ContainsKey(ActiveScriptName) ? m_scriptInterfacesByName[ActiveScriptName] : null;
            m_variableSetNeedsInit = true;
            m_activeOutputNode = null;

            switch (scriptType)
            {
                case ScriptType.Common:
                {
                    if (!m_scripts.ContainsKey(scriptName))
                    {
                        m_activeList = new List<MyScriptNodeInteraction>();
                        m_scripts.Add(scriptName, m_activeList);
                    }
                    else
                    {
                        m_activeList = m_scripts[scriptName];

                        // Exact type match. Only the first output node found is cached.
                        m_activeOutputNode = m_activeList.FirstOrDefault(interaction => typeof(MyScriptNodeOutputInteraction) == interaction.GetType()) as MyScriptNodeOutputInteraction;
                    }
                }
                    break;
                case ScriptType.Mission:
                {
                    if (!m_missionScripts.ContainsKey(scriptName))
                    {
                        m_activeList = new List<MyScriptNodeInteraction>();
                        m_missionScripts.Add(scriptName, m_activeList);
                    }
                    else
                    {
                        m_activeList = m_missionScripts[scriptName];
                    }
                }
                    break;
                case ScriptType.Objective:
                {
                    if (!m_objectiveScripts.ContainsKey(scriptName))
                    {
                        m_activeList = new List<MyScriptNodeInteraction>();
                        m_objectiveScripts.Add(scriptName, m_activeList);
                    }
                    else
                    {
                        m_activeList = m_objectiveScripts[scriptName];
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Each dependency path is resolved against a root folder. If the parent file sits under
        /// the content path, the dependency is looked up only there. Otherwise it is looked up in
        /// the parent's mod folder and then in the content path. Dependencies are loaded with
        /// promptForReload false, so names that are already loaded are skipped without a prompt. A
        /// missing file is only written to the log.
        /// </summary>
        private void LoadDependencies(List<string> dependencyFilePaths, string parentFilePath)
        {
            // let's recognize whether we are loading a mod world or vanilla
            bool isVanilla = parentFilePath.Contains(MyFileSystem.ContentPath);
            foreach (var filePath in dependencyFilePaths)
            {
                // if loading a vanilla world then simply look for the file in **VS bin64**
                if (isVanilla)
                {
                    string completeFilePath = Path.Combine(MyFileSystem.ContentPath, filePath);
                    if (MyFileSystem.FileExists(completeFilePath))
                        Load(completeFilePath, false);
                    else
                        MyLog.Default.WriteLine("Unable to locate dependency file: " + filePath);
                }
                else
                {
                    // if loading a mod world, see if the dependency is in the mod's folder obtained from parentFilePath
                    string relativeParentPath = parentFilePath.Replace(MyFileSystem.ModsPath + Path.DirectorySeparatorChar, "");
                    // Keeps the first path segment after the mods root. For example,
                    // ModsPath\MyMod\Scripts\a.vs becomes MyMod\Scripts\a.vs after the replace and
                    // then MyMod after the cut, so the dependency is looked for under
                    // ModsPath\MyMod.
                    relativeParentPath = relativeParentPath.Remove(relativeParentPath.IndexOf(Path.DirectorySeparatorChar));
                    string modCompleteFilePath = Path.Combine(MyFileSystem.ModsPath, relativeParentPath, filePath);
                    string vanillaCompleteFilePath = Path.Combine(MyFileSystem.ContentPath, filePath);
                    if (MyFileSystem.FileExists(modCompleteFilePath))
                        Load(modCompleteFilePath, false);
                    // or if its a dependecy from vanilla
                    else if (MyFileSystem.FileExists(vanillaCompleteFilePath))
                        Load(vanillaCompleteFilePath, false);
                    else
                        MyLog.Default.WriteLine("Unable to locate dependency file: " + filePath);
                }
            }
        }

        /// <summary>
        /// The bundle part picks the script type, checked in the order level script, visual script,
        /// state machine. A level script loads as Mission. A visual script whose interface is the
        /// state machine interface loads as Objective. Any other visual script, including one with
        /// no interface, loads as Common. The local type variable is used only in the visual script
        /// branch.
        /// </summary>
        public void Load(string filePath, MyObjectBuilder_VSFiles bundle ,bool promptForReload = false)
        {
            Type type = null;

            if (bundle.LevelScript != null)
            {
                LoadInternal(filePath, ScriptType.Mission, MyVisualScriptingProxy.GetType(bundle.LevelScript.Interface), bundle.LevelScript, promptForReload);
            }
            else if (bundle.VisualScript != null)
            {
                if (bundle.VisualScript.Interface != null)
                    type = MyVisualScriptingProxy.GetType(bundle.VisualScript.Interface);

                if (type != null && type == typeof(IMyStateMachineScript))
                    LoadInternal(filePath, ScriptType.Objective, type, bundle.VisualScript, promptForReload);
                else
                    LoadInternal(filePath, ScriptType.Common, type, bundle.VisualScript, promptForReload);
            }
            else if (bundle.StateMachine != null)
            {
                LoadStateMachine(filePath, bundle.StateMachine);
            }
        }

        /// <summary>
        /// The first state machine loaded under a name wins; later loads of the same name are
        /// ignored and raise no event.
        /// </summary>
        private void LoadStateMachine(string filePath, MyObjectBuilder_ScriptSM stateMachine)
        {
            if (!m_stateMachines.ContainsKey(stateMachine.Name))
            {
                m_stateMachines.Add(stateMachine.Name, filePath);
                m_stateMachineInstances.Add(stateMachine.Name, stateMachine);
                ScriptLoaded(stateMachine.Name, null, ScriptType.StateMachine);
            }
        }

        /// <summary>
        /// Reads a file into the bundle form. A file that fails to parse is logged, and nothing is
        /// loaded.
        /// </summary>
        public void Load(string filePath, bool promptForReload = false)
        {
            MyObjectBuilder_VSFiles objectBuilder;
            if (!MyObjectBuilderSerializer.DeserializeXML<MyObjectBuilder_VSFiles>(filePath, out objectBuilder))
            {
                VisualScriptingTools.Log.AddLog("Failed opening the script file!", VRageEditor.Managers.Logger.LogSeverity.Error);
                return;
            }

            Load(filePath, objectBuilder, promptForReload);
        }

        /// <summary>
        /// If the name is already known, the script is either closed and loaded again (when
        /// promptForReload is set and the user agrees) or left as it is. The interface is
        /// registered before dependencies load. The file path is recorded before the nodes are
        /// built. ScriptLoaded receives the name of the folder holding the file as the mission
        /// name; for example, ...\Scripts\Mission1\a.vs gives "Mission1".
        /// </summary>
        private void LoadInternal(string filePath, ScriptType type, Type @interface, MyObjectBuilder_VisualScript ob, bool promptForReload = false)
        {
            // check that we are not loading the same scripts over again
            if (m_scriptNamesToFilePaths.ContainsKey(ob.Name))
            {
                if (promptForReload)
                {
                    var choice = MessageBox.Show("Do you really want to reload this project " + ob.Name + "?\n"
                                + "You will lose any unsaved data.", "Reload Project", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);
                    if (choice == DialogResult.Yes)
                        Close(ob.Name);
                    else
                    {
                        m_loading = false;
                        return;
                    }
                }
                else
                {
                    m_loading = false;
                    return;
                }
            }
            if (@interface != null)
                m_scriptInterfacesByName.Add(ob.Name, @interface);

            // Load dependencies
            var dependencyFilePaths = ob.DependencyFilePaths;
            LoadDependencies(dependencyFilePaths, filePath);

            // Load interfaces
            try
            {
                // initialize members
                m_scriptNamesToFilePaths.Add(ob.Name, filePath);
                // LoadScript only builds node objects, not visuals. Visuals are made later, when
                // Focus calls CreateScriptingWindow.
                LoadScript(ob, type);

                if (ScriptLoaded != null)
                {
                    DirectoryInfo parentFolder = new DirectoryInfo(Path.GetDirectoryName(filePath));
                    string loadedMissionName = null;
                    if (parentFolder != null)
                        loadedMissionName = parentFolder.Name;
                    ScriptLoaded(ob.Name, loadedMissionName, type);
                }
            }
            catch (Exception e)
            {
                // On failure the path and interface entries for this name are removed, so a later
                // load of the same name is not rejected as a duplicate.
                VisualScriptingTools.Log.AddLog(e.ToString(), VRageEditor.Managers.Logger.LogSeverity.Error);
                Debugger.Break();
                m_scriptNamesToFilePaths.Remove(ob.Name);
                m_scriptInterfacesByName.Remove(ob.Name);
                m_loading = false;
            }

            m_loading = false;
        }

        /// <summary>
        /// Switch selects or creates the node list. The saved nodes are sorted and turned into
        /// interactions with builder binding off, and they are added to m_activeList directly
        /// because m_loading blocks AddInteraction. Afterwards, any interface methods that have no
        /// node in the file get a new node.
        /// </summary>
        private void LoadScript(MyObjectBuilder_VisualScript ob, ScriptType scriptType)
        {
            m_loading = true;
            Switch(ob.Name, scriptType);

            // Sorting puts variables first, then events, inputs, outputs, other nodes and comments
            // last. Variable nodes are therefore created before the nodes that come after them.
            ob.Nodes.Sort(Comparison);
            ob.Nodes.ForEach(nodeOb =>
            {
                MyScriptNodeInteraction interaction = MyVisualNodeFactory.CreateNode(nodeOb);
                if (interaction != null)
                {
                    interaction.DisableObjectBuilderInteraction = true;
                    m_activeList.Add(interaction);
                }
            });

            CheckInterfaceMethodsAndAddMissing();
            
            VisualScriptingTools.Log.AddLog("Script: " + ActiveScriptName + " has been successfully loaded!");

            m_loading = false;
        }

        /// <summary>
        /// Orders by priority and breaks ties by ascending ID. For example, a variable with ID 9
        /// against an event with ID 2 gives 1 minus 2, which is -1, so the variable comes first.
        /// Two event nodes with IDs 7 and 3 put ID 3 first. The priorities are small, so the
        /// subtraction cannot overflow.
        /// </summary>
        private int Comparison(MyObjectBuilder_ScriptNode firstNode, MyObjectBuilder_ScriptNode secondNode)
        {
            int firstPriority = GetPriority(firstNode);
            int secondPriority = GetPriority(secondNode);

            if (firstPriority == secondPriority)
                return firstNode.ID.CompareTo(secondNode.ID);

            return firstPriority - secondPriority;
        }

        /// <summary>
        /// The checks run in this order. Any node type not listed gets 5, and comment nodes get
        /// 666, which is above every other value, so they always sort last.
        /// </summary>
        private int GetPriority(MyObjectBuilder_ScriptNode node)
        {
            if (node is MyObjectBuilder_VariableScriptNode)
                return 1;

            if (node is MyObjectBuilder_EventScriptNode)
                return 2;

            if (node is MyObjectBuilder_InputScriptNode)
                return 3;

            if (node is MyObjectBuilder_OutputScriptNode)
                return 4;
            
            if (node is MyObjectBuilder_CommentScriptNode)
                return 666;

            return 5;
        }

        /// <summary>
        /// Unloads everything. Each pass of the loop closes the active editor's host, which also
        /// runs the save prompt. The loop ends only when ActiveScriptEditor becomes null, which
        /// happens through ClearActiveState when the closed handler runs. After that, all
        /// dictionaries are emptied, state machine windows are closed, and the scenario fields are
        /// reset.
        /// </summary>
        public void Clear()
        {
            while (ActiveScriptEditor != null)
            {
                HostWindow hostWindow = ActiveScriptEditor.Parent as HostWindow;
                if (hostWindow != null)
                {
                    hostWindow.Close();
                    VisualScriptingTools.MainPluginDock.RemoveWindow(hostWindow);
                }
            }

            m_missionScripts.Clear();
            m_scripts.Clear();
            m_objectiveScripts.Clear();

            m_scriptNamesToFilePaths.Clear();
            m_scriptInterfacesByName.Clear();

            // Reset here because Clear may run while a load or creation has left the flag set.
            m_loading = false;

            // clear state machines
            m_stateMachines.Clear();

            // reset to default state = nothing is loaded
            ClearActiveState();
            // Runs after ClearActiveState, so closing these hosts cannot leave a state machine
            // active.
            foreach (var window in m_stateMachinesWindows.Values)
            {
                HostWindow host = window.Parent as HostWindow;
                if (host != null)
                {
                    host.Close();
                    VisualScriptingTools.MainPluginDock.RemoveWindow(host);
                }
            }
            m_stateMachinesWindows.Clear();
            m_stateMachineInstances.Clear();

            m_scriptWindows.Clear();

            CurrentScenario = null;
            CurrentScenarioFile = string.Empty;
        }

        /// <summary>
        /// Makes the named script active so that m_activeList is its list, then disposes every node
        /// and removes the name from the script, path and interface dictionaries. Its window is
        /// closed last. LoadInternal relies on this to reload a project from scratch.
        /// </summary>
        public void Close(string scriptName)
        {
            // if the script has been loaded?
            if (m_missionScripts.ContainsKey(scriptName))
            {
                Switch(scriptName, ScriptType.Mission);
            }
            else if (m_scripts.ContainsKey(scriptName))
            {
                Switch(scriptName, ScriptType.Common);
            }
            else if (m_objectiveScripts.ContainsKey(scriptName))
            {
                Switch(scriptName, ScriptType.Objective);
            }

            // Unload it
            m_activeList.ForEach(interaction => interaction.Dispose());
            m_missionScripts.Remove(scriptName);
            m_scripts.Remove(scriptName);
            m_objectiveScripts.Remove(scriptName);

            m_scriptNamesToFilePaths.Remove(scriptName);
            m_scriptInterfacesByName.Remove(scriptName);

            if (m_scriptWindows.ContainsKey(scriptName))
            {
                // the tear down of UI properties (variables, forms) is handled by event SetNotFocus in WindowScriptEditor
                ((HostWindow)m_scriptWindows[scriptName].Parent).Close(); // the rest is cleared by a different call to this dispose method by the dock
                m_scriptWindows.Remove(scriptName);
            }
        }

        /// <summary>
        /// Common and objective scripts share one file format, and mission scripts use the level
        /// script format. Returns false for None and StateMachine, writing nothing.
        /// </summary>
        public bool SaveScript(string filePath)
        {
            switch (ActiveScriptType)
            {
                case ScriptType.Common:
                case ScriptType.Objective:
                    return SaveNormalScript(filePath);
                case ScriptType.Mission:
                    return SaveWorldScript(filePath);
            }

            return false;
        }

        /// <summary>
        /// A script that already has a path is written back to it. A new script goes into
        /// Scripts\missionName under the scenario folder when a mission name and a scenario are
        /// both set, and through a save dialog otherwise. For example, scenario file C:\S\s.sbx
        /// with mission M1 gives C:\S\Scripts\M1\Name.vs. Returns true once a path is chosen;
        /// SaveScript's own result is not passed on.
        /// </summary>
        public bool Save(string missionName = null)
        {
            if(String.IsNullOrEmpty(ActiveScriptName))
                return false;

            if (!m_scriptNamesToFilePaths.ContainsKey(ActiveScriptName))
            {
                string filePath;
                if (String.IsNullOrEmpty(missionName) || String.IsNullOrEmpty(CurrentScenarioFile) || CurrentScenario == null)
                {
                    filePath = VisualScriptingTools.ShowSaveDialog("Save as - " + ActiveScriptName, ActiveScriptName);
                    if (filePath == null)
                    {
                        VisualScriptingTools.Log.AddLog("Save attempt failed, save dialog canceled.", VRageEditor.Managers.Logger.LogSeverity.Warning);
                        return false;
                    }
                }
                else // save a new file into the corresponding folder (mission vs common)
                {
                    string targetDir = Path.Combine(Path.GetDirectoryName(CurrentScenarioFile), "Scripts", missionName);
                    MyFileSystem.EnsureDirectoryExists(targetDir);
                    filePath = Path.Combine(targetDir, ActiveScriptName + ".vs");
                }
                SaveScript(filePath);
            }
            else
            {
                SaveScript(m_scriptNamesToFilePaths[ActiveScriptName]);
            }

            return true;
        }

        /// <summary>
        /// Saves every loaded script, in the order common, mission, objective, switching to each in
        /// turn. If any save dialog is cancelled, the method returns at once, and the active script
        /// stays the one that was being saved. At the end it focuses ActiveScriptName, which by
        /// then is the last script saved rather than the one active before the call.
        /// </summary>
        public void SaveAll()
        {
            string filePath;

            foreach (var pair in m_scripts)
            {
                Switch(pair.Key, ScriptType.Common);

                if (!m_scriptNamesToFilePaths.ContainsKey(ActiveScriptName))
                {
                    filePath = VisualScriptingTools.ShowSaveDialog("Save as - " + ActiveScriptName, ActiveScriptName);
                    if (filePath == null)
                    {
                        VisualScriptingTools.Log.AddLog("Save attempt failed, save dialog canceled.", VRageEditor.Managers.Logger.LogSeverity.Warning);
                        return;
                    }

                    SaveScript(filePath);
                }
                else
                {
                    SaveScript(m_scriptNamesToFilePaths[ActiveScriptName]);
                }
            }

            foreach (var pair in m_missionScripts)
            {
                Switch(pair.Key, ScriptType.Mission);

                if (!m_scriptNamesToFilePaths.ContainsKey(ActiveScriptName))
                {
                    filePath = VisualScriptingTools.ShowSaveDialog("Save as - " + ActiveScriptName, ActiveScriptName);
                    if (filePath == null)
                    {
                        VisualScriptingTools.Log.AddLog("Save attempt failed, save dialog canceled.", VRageEditor.Managers.Logger.LogSeverity.Warning);
                        return;
                    }

                    SaveScript(filePath);
                }
                else
                {
                    SaveScript(m_scriptNamesToFilePaths[ActiveScriptName]);
                }
            }

            foreach (var pair in m_objectiveScripts)
            {
                Switch(pair.Key, ScriptType.Objective);

                if (!m_scriptNamesToFilePaths.ContainsKey(ActiveScriptName))
                {
                    filePath = VisualScriptingTools.ShowSaveDialog("Save as - " + ActiveScriptName, ActiveScriptName);
                    if (filePath == null)
                    {
                        VisualScriptingTools.Log.AddLog("Save attempt failed, save dialog canceled.", VRageEditor.Managers.Logger.LogSeverity.Warning);
                        return;
                    }

                    SaveScript(filePath);
                }
                else
                {
                    SaveScript(m_scriptNamesToFilePaths[ActiveScriptName]);
                }
            }

            Focus(ActiveScriptName);
        }

        /// <summary>
        /// The stored Name comes from the file name, not from ActiveScriptName, but the path is
        /// recorded under ActiveScriptName. Visuals are committed and only nodes with valid data
        /// are written. Dependencies may open save dialogs for called scripts that were never
        /// saved. Nodes are sorted with Comparison so that the file holds them in the order
        /// LoadScript rebuilds them.
        /// </summary>
        private bool SaveNormalScript(string filePath)
        {
            string shortName = Path.GetFileNameWithoutExtension(filePath);

            // create
            Type interfaceType;
            m_scriptInterfacesByName.TryGetValue(ActiveScriptName, out interfaceType);
            MyObjectBuilder_VisualScript objectBuilder = 
            new MyObjectBuilder_VisualScript
            {
                Name = shortName,
                Nodes = new List<MyObjectBuilder_ScriptNode>(),
                Interface = interfaceType == null ? null : interfaceType.FullName
            };

            m_activeList.ForEach(interaction => { if (interaction.HasValidData) { interaction.CommitVisuals(); objectBuilder.Nodes.Add(interaction.GetObjectBuilder()); } });

            // GetDependencyPaths can Switch to a called script that has never been saved in order
            // to write it, which changes ActiveScriptName before the lines below run.
            objectBuilder.DependencyFilePaths = GetDependencyPaths(m_activeList);


            MyObjectBuilder_VSFiles bundle = new MyObjectBuilder_VSFiles { VisualScript = objectBuilder };
            objectBuilder.Nodes.Sort(Comparison);
            
            // try to serialize
            if (!MyObjectBuilderSerializer.SerializeXML(filePath, false, bundle))
            {
                VisualScriptingTools.Log.AddLog("Failed to serialize the script.", VRageEditor.Managers.Logger.LogSeverity.Error);
                return false;
            }

            // The path is recorded only after serialization succeeds, so a failed first save
            // leaves the script unsaved.
            if (m_scriptNamesToFilePaths.ContainsKey(ActiveScriptName))
                m_scriptNamesToFilePaths[ActiveScriptName] = filePath;
            else
                m_scriptNamesToFilePaths.Add(ActiveScriptName, filePath);

            VisualScriptingTools.Log.AddLog("Script: " + ActiveScriptName + " has been successfully saved!");
            return true;
        }

        /// <summary>
        /// Same steps as SaveNormalScript, but the builder goes into the bundle's LevelScript part,
        /// so Load reads the file back as a mission script.
        /// </summary>
        private bool SaveWorldScript(string filePath)
        {
            string shortName = Path.GetFileNameWithoutExtension(filePath);

            // create
            Type interfaceType;
            m_scriptInterfacesByName.TryGetValue(ActiveScriptName, out interfaceType);
            MyObjectBuilder_VisualLevelScript objectBuilder = new MyObjectBuilder_VisualLevelScript
            {
                Name = shortName,
                Nodes = new List<MyObjectBuilder_ScriptNode>(),
                Interface = interfaceType == null ? null : interfaceType.FullName
            };

            m_activeList.ForEach(interaction => { if (interaction.HasValidData) { interaction.CommitVisuals(); objectBuilder.Nodes.Add(interaction.GetObjectBuilder()); } });

            objectBuilder.DependencyFilePaths = GetDependencyPaths(m_activeList);


            MyObjectBuilder_VSFiles bundle = new MyObjectBuilder_VSFiles { LevelScript = objectBuilder };
            objectBuilder.Nodes.Sort(Comparison);
            // try to serialize
            if (!MyObjectBuilderSerializer.SerializeXML(filePath, false, bundle))
            {
                VisualScriptingTools.Log.AddLog("Failed to serialize the world script.", VRageEditor.Managers.Logger.LogSeverity.Error);
                return false;
            }

            if (m_scriptNamesToFilePaths.ContainsKey(ActiveScriptName))
                m_scriptNamesToFilePaths[ActiveScriptName] = filePath;
            else
                m_scriptNamesToFilePaths.Add(ActiveScriptName, filePath);

            VisualScriptingTools.Log.AddLog("World Script: " + ActiveScriptName + " has been successfully saved!");
            return true;
        }

        /// <summary>
        /// Double-clicking a script-call node opens the called script as a common script. The node
        /// ID is logged for any node that carries an interaction.
        /// </summary>
        public void OnInteractionDoubleClicked(Node node)
        {
            if (node == null)
                return;

            MyScriptNodeInteraction interaction = node.Tag as MyScriptNodeInteraction;
            if (interaction == null)
                return;

            if (interaction is MyScriptNodeScriptInteraction)
            {
                // should search form others scripts this one
                MyObjectBuilder_ScriptScriptNode scriptNode = interaction.GetObjectBuilder() as MyObjectBuilder_ScriptScriptNode;
                if (scriptNode != null)
                {
                    string scriptName = scriptNode.Name;
                    if (String.IsNullOrEmpty(scriptName))
                        return;
                    Switch(scriptName, ScriptType.Common);
                    Focus(scriptName);
                }
            }

            VisualScriptingTools.Log.AddLog("NodeID: " + interaction.NodeID);
        }

        /// <summary>
        /// Ignored while loading. Event nodes raise EventAdded, variable nodes join the cached set,
        /// and an output node replaces the cached one; every node is then appended to the active
        /// list. An event node added with no EventAdded subscriber falls through the remaining
        /// checks and is only appended.
        /// </summary>
        public void AddInteraction(MyScriptNodeInteraction interaction)
        {
            if (m_loading)
                return;

            if (interaction is MyScriptNodeEventInteraction && EventAdded != null)
                EventAdded((MyScriptNodeEventInteraction) interaction);
            else if (interaction is MyScriptNodeVariableInteraction)
                m_activeVariableSet.Add((MyScriptNodeVariableInteraction) interaction);
            else if (interaction is MyScriptNodeOutputInteraction)
                m_activeOutputNode = (MyScriptNodeOutputInteraction) interaction;

            m_activeList.Add(interaction);
        }

        /// <summary>
        /// Input nodes and interface method nodes can never be removed; the call returns false and
        /// the list is unchanged. When the cached output node is removed, the cache moves to
        /// another output node in the list, or to null if none is left. The return value is whether
        /// the node was in the active list.
        /// </summary>
        public bool RemoveInteraction(MyScriptNodeInteraction interaction)
        {
            if (m_loading)
                return false;

            if (interaction is MyScriptNodeInputInteraction || interaction is MyScriptNodeInterfaceMethodInteraction)
                return false;

            if (interaction is MyScriptNodeVariableInteraction)
                m_activeVariableSet.Remove((MyScriptNodeVariableInteraction)interaction);

            if (interaction is MyScriptNodeEventInteraction && BeforeEventRemoved != null)
                BeforeEventRemoved((MyScriptNodeEventInteraction) interaction);
            else if (interaction == m_activeOutputNode)
                m_activeOutputNode =
                    m_activeList.FirstOrDefault(node => node != interaction && typeof(MyScriptNodeOutputInteraction) == node.GetType()) as MyScriptNodeOutputInteraction;

            return m_activeList.Remove(interaction);
        }

        /// <summary>
        /// Returns the first node with the ID even if its data is invalid, unlike the overload
        /// below.
        /// </summary>
        public bool TryGetInteractionByID(int id, out MyScriptNodeInteraction output)
        {
            output = m_activeList.FirstOrDefault(interaction => interaction.NodeID == id);
            return output != null;
        }

        /// <summary>
        /// Returns null both for an unknown ID and for a node whose data is invalid.
        /// </summary>
        public MyScriptNodeInteraction TryGetInteractionByID(int id)
        {
            MyScriptNodeInteraction interaction = m_activeList.FirstOrDefault(interaction2 => interaction2.NodeID == id);
            if (interaction == null || !interaction.HasValidData)
                return null;
            return interaction;
        }

        /// <summary>
        /// Matches by reference to the graph node object.
        /// </summary>
        public MyScriptNodeInteraction TryGetInteractionByNode(Node node)
        {
            return m_activeList.FirstOrDefault(interaction => interaction.Node == node);
        }

        /// <summary>
        /// Sets zoom to 1 and shifts the view by the negated average node location, then adds half
        /// the control size. For example, nodes at (100,200) and (300,400) average to (200,300), so
        /// the translation is (-200,-300); with an 800 by 600 control the final translation is
        /// (200,0). Does nothing when no script is active or its list is empty.
        /// </summary>
        public void CenterOnLeftTop()
        {
            if (m_activeList == null || m_activeList.Count == 0)
                return;

            PointF averageLocation = new PointF
            {
                X = 0,
                Y = 0
            };

            foreach (var interaction in m_activeList)
            {
                averageLocation.X += interaction.Node.Location.X;
                averageLocation.Y += interaction.Node.Location.Y;
            }

            averageLocation.X = -averageLocation.X / m_activeList.Count;
            averageLocation.Y = -averageLocation.Y / m_activeList.Count;
            
            ActiveScriptEditor.GraphControl.SetZoomAndTranslation(1, averageLocation);

            // now we need to find the central point of the window so that the the graph
            // lies in the left top corner of the window
            var offset = ActiveScriptEditor.GraphControl.Translation;
            offset.X += ActiveScriptEditor.GraphControl.Bounds.Width / 2;
            offset.Y += ActiveScriptEditor.GraphControl.Bounds.Height / 2;
            m_scriptWindows[ActiveScriptName].GraphControl.SetZoomAndTranslation(1, offset);
        }

        /// <summary>
        /// Pushes each node's current visual state back into its data. Does nothing when no script
        /// is active.
        /// </summary>
        public void CommitVisuals()
        {
            if (m_activeList != null)
                m_activeList.ForEach(interaction => interaction.CommitVisuals());
        }

        //Returns Enumerator of desired interaction type from ActiveList
        public IEnumerable<T> GetInteractionsOfType<T>() where T: MyScriptNodeInteraction
        {
           // Lazy: the filter runs when the result is enumerated, against the list as it is at
           // that time.
           return m_activeList.OfType<T>();
        }

        /// <summary>
        /// Looks only at common scripts; mission and objective names return null.
        /// </summary>
        public List<MyScriptNodeInteraction> GetScriptNodes(string scriptName)
        {
            if (m_scripts.ContainsKey(scriptName))
                return m_scripts[scriptName];
            return null;
        }

        /// <summary>
        /// After the active script's signature changes, every script-call node that targets it, in
        /// any loaded script of the three kinds, reloads its signature so its pins match.
        /// </summary>
        public void ScriptSignatureChanged()
        {
            foreach (var pair in m_scripts)
            {
                foreach (var interaction in pair.Value)
                {
                    MyScriptNodeScriptInteraction scriptNode = interaction as MyScriptNodeScriptInteraction;
                    if (scriptNode != null && scriptNode.ObjectBuilder.Name == ActiveScriptName)
                        scriptNode.ReloadSignature(false);
                }
            }

            foreach (var pair in m_missionScripts)
            {
                foreach (var interaction in pair.Value)
                {
                    MyScriptNodeScriptInteraction scriptNode = interaction as MyScriptNodeScriptInteraction;
                    if (scriptNode != null && scriptNode.ObjectBuilder.Name == ActiveScriptName)
                        scriptNode.ReloadSignature(false);
                }
            }

            foreach (var pair in m_objectiveScripts)
            {
                foreach (var interaction in pair.Value)
                {
                    MyScriptNodeScriptInteraction scriptNode = interaction as MyScriptNodeScriptInteraction;
                    if (scriptNode != null && scriptNode.ObjectBuilder.Name == ActiveScriptName)
                        scriptNode.ReloadSignature(false);
                }
            }
        }

        /// <summary>
        /// Returns null when the name is not loaded under that type, or when the type is None or
        /// StateMachine.
        /// </summary>
        public List<string> GetDependencyPaths(string scriptName, ScriptType scriptType)
        {
            List<MyScriptNodeInteraction> interactions = null;
            switch (scriptType)
            {
                case ScriptType.Common:
                    m_scripts.TryGetValue(scriptName, out interactions);
                    break;
                case ScriptType.Mission:
                    m_missionScripts.TryGetValue(scriptName, out interactions);
                    break;
                case ScriptType.Objective:
                    m_objectiveScripts.TryGetValue(scriptName, out interactions);
                    break;
            }


            return interactions == null ? null : GetDependencyPaths(interactions);
        }

        /// <summary>
        /// Collects the files that the script-call nodes point to. A called script that has never
        /// been saved gets a save dialog that reopens until a path is chosen, and is then saved as
        /// a common script, which makes it the active script. Paths are made relative; empty
        /// results and duplicates are skipped, and the list is sorted so the saved order does not
        /// depend on node order.
        /// </summary>
        public List<string> GetDependencyPaths(List<MyScriptNodeInteraction> interactions)
        {
            List<string> dependencyPaths = new List<string>();
            foreach (MyScriptNodeScriptInteraction scriptNode in interactions.OfType<MyScriptNodeScriptInteraction>())
            {
                if (!scriptNode.HasValidData) continue;

                if (!m_scriptNamesToFilePaths.ContainsKey(scriptNode.ObjectBuilder.Name))
                {
                    string filePath;
                    do
                    {
                        filePath = VisualScriptingTools.ShowSaveDialog("Save as - " + scriptNode.ObjectBuilder.Name, scriptNode.ObjectBuilder.Name);
                    } while (filePath == null);

                    Switch(scriptNode.ObjectBuilder.Name, ScriptType.Common);
                    SaveScript(filePath);
                }

                string newFilePath = VisualScriptingTools.ConvertPathToRelative(m_scriptNamesToFilePaths[scriptNode.ObjectBuilder.Name]);
                if (!String.IsNullOrEmpty(newFilePath) && !dependencyPaths.Contains(newFilePath))
                    dependencyPaths.Add(newFilePath);
            }

            dependencyPaths.Sort();
            return dependencyPaths;
        }

        /// <summary>
        /// Only common and objective scripts are searched for callers; calls from mission scripts
        /// are not counted.
        /// </summary>
        public bool IsScriptDependency(string scriptName)
        {
            if (IsDependency(scriptName, m_scripts))
                return true;
            if (IsDependency(scriptName, m_objectiveScripts))
                return true;

            return false;
        }

        /// <summary>
        /// Returns true as soon as any other script holds a script-call node whose target is this
        /// name.
        /// </summary>
        private bool IsDependency(string scriptName, Dictionary<string, List<MyScriptNodeInteraction>> scripts)
        {
            foreach (var pair in scripts)
            {
                // not counting our single window (making a script dependent on itself)
                if (pair.Key == scriptName) continue;

                foreach (MyScriptNodeScriptInteraction scriptNode in pair.Value.OfType<MyScriptNodeScriptInteraction>())
                {
                    if (scriptNode.ObjectBuilder.Name == scriptName)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether a value of type assigned may feed a slot of type assignedInto. Element
        /// types (arrays, by-ref and pointer types) are unwrapped on the assigned side only, so
        /// int[] into int passes. Beyond normal assignability, int and float convert both ways, and
        /// anything except void may go into string.
        /// </summary>
        public static bool IsAssignable(Type assignedInto, Type assigned)
        {
            if (assigned == null)
                return false;

            if (assigned.HasElementType)
                assigned = assigned.GetElementType();

            if (assigned == null || assignedInto == null)
                return false;

            if (assignedInto.IsAssignableFrom(assigned))
                return true;
            if (assignedInto == typeof(int))
                return assigned == typeof(float);
            if (assignedInto == typeof(float))
                return assigned == typeof(int);
            if (assignedInto == typeof(string) && assigned != typeof(void))
                return true;

            return false;
        }

        
        /// <summary>
        /// Adds the parameter to every output node in the active list.
        /// </summary>
        public void NewInputAddedToOutputNode(string name, Type type)
        {
            // Currently, output node can be odd (in other words has system-given parameters), so something like "if(activeOutputNode != null) activeOutputNode.AddParam(name, type);" won't work.
            foreach (var interaction in m_activeList)
            {
                MyScriptNodeOutputInteraction outputNode = interaction as MyScriptNodeOutputInteraction;
                if (outputNode != null)
                    outputNode.AddParam(name, type);
            }
        }

        /// <summary>
        /// Removes the parameter from every output node in the active list.
        /// </summary>
        public void InputRemovedFromOutputNode(string name)
        {
            foreach (var interaction in m_activeList)
            {
                MyScriptNodeOutputInteraction outputNode = interaction as MyScriptNodeOutputInteraction;
                if (outputNode != null)
                    outputNode.RemoveParam(name);
            }
        }
        /// <summary>
        /// Takes the control's center in screen space, adds the offset, and converts the result to
        /// graph coordinates, so the node appears centered in the visible area. Needs
        /// ActiveScriptEditor to be set.
        /// </summary>
        public MyScriptNodeInteraction CreateInteractionInCenterWithOffset(Type interactiontype, Vector2 offset, params object[] args)
        {
            var graph = ActiveScriptEditor.GraphControl;
            PointF location = graph.UnprojectPoint(new PointF(graph.Width / 2 + offset.X, graph.Height / 2 + offset.Y));
            return MyVisualNodeFactory.CreateNode(interactiontype, location, graph, args);
        }

        /// <summary>
        /// Adds one method node for each interface method that carries VisualScriptingMember and is
        /// not reserved, stacking them 80 units apart downward from the center. The nodes go into
        /// m_activeList directly. Their order follows reflection's method order, which is not
        /// fixed.
        /// </summary>
        private void CreateInteractionsFromInterface(Type @interface)
        {
            Vector2 offset = Vector2.Zero;
            MethodInfo[] methodInfos = @interface.GetMethods();
            foreach (MethodInfo methodInfo in methodInfos)
            {
                VisualScriptingMember member = methodInfo.GetCustomAttribute<VisualScriptingMember>();
                if (member == null || member.Reserved)
                    continue;
                m_activeList.Add(CreateInteractionInCenterWithOffset(typeof(MyScriptNodeInterfaceMethodInteraction), offset, methodInfo));
                offset.Y += 80;
            }
        }



        /// <summary>
        /// Used after loading, so that a file written before a method was added to the interface
        /// still gets a node for it. Methods are matched by MethodInfo equality. Missing ones get a
        /// new ID and are placed from (0,0) downward in steps of 80, with builder binding off like
        /// loaded nodes. methodNodes is a lazy query, so each outer pass re-reads m_activeList,
        /// including nodes added in earlier passes.
        /// </summary>
        private void CheckInterfaceMethodsAndAddMissing()
        {
            Type @interface = ActiveScriptInterface;
            if (@interface == null) return;

            var methodNodes = GetInteractionsOfType<MyScriptNodeInterfaceMethodInteraction>();
            Vector2 location = Vector2.Zero;

            /*
             * find all the methods of the interface
             * search all the method nodes for occurrency of the method
             * => if the method interface wasn't there we must add it
             */
            var methodInfos = @interface.GetMethods();
            foreach (var methodInfo in methodInfos)
            {
                var member = methodInfo.GetCustomAttribute<VisualScriptingMember>();
                if(member == null || member.Reserved)
                    continue;

                bool found = false;
                foreach (var methodNode in methodNodes)
                {
                    if (methodNode.MethodInfo == methodInfo)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    MyObjectBuilder_InterfaceMethodNode objectBuilder = new MyObjectBuilder_InterfaceMethodNode();
                    objectBuilder.ID = MyVisualNodeFactory.AllocateId();
                    objectBuilder.Position = location;
                    objectBuilder.MethodName = methodInfo.Name;
                    MyScriptNodeInteraction node = MyVisualNodeFactory.CreateNode(objectBuilder);
                    node.DisableObjectBuilderInteraction = true;
                    m_activeList.Add(node);
                    location.Y += 80;
                }

            }
        }

        /// <summary>
        /// For an unknown name, the null left by TryGetValue is what gets passed to the converter.
        /// </summary>
        public string GetScriptRelativeFilePath(string scriptName)
        {
            string filePath;
            m_scriptNamesToFilePaths.TryGetValue(scriptName, out filePath);
            filePath = VisualScriptingTools.ConvertPathToRelative(filePath);
            return filePath;
        }

        /// <summary>
        /// Absolute path as stored; null when the script was never loaded or saved.
        /// </summary>
        public string GetScriptFilePath(string scriptName)
        {
            string filePath;
            m_scriptNamesToFilePaths.TryGetValue(scriptName, out filePath);
            return filePath;
        }

        // dialog in case of non-existing file for the given script
        public string ForceSaveScript(string scriptName)
        {
            if (m_scriptNamesToFilePaths.ContainsKey(scriptName))
                return m_scriptNamesToFilePaths[scriptName];

            string filePath;
            do
            {
                filePath = VisualScriptingTools.ShowSaveDialog("Save as - " + scriptName, scriptName);
            } while (filePath == null);

            filePath = VisualScriptingTools.ConvertPathToRelative(filePath);
            if(string.IsNullOrEmpty(filePath))
                return string.Empty;
            Switch(scriptName, ScriptType.Objective);
            SaveScript(filePath);
            return filePath;
        }

        /// <summary>
        /// The clipboard receives the current selection set.
        /// </summary>
        public void CopySelection()
        {
            m_clipboard.Copy(SelectedInteractions);
        }

        /// <summary>
        /// Pastes at a position already given in graph coordinates, then selects the pasted nodes
        /// so they can be moved as a group.
        /// </summary>
        public void PasteSelection(Vector2 cursorUnprojectedPosition)
        {
            if(ActiveScriptEditor == null || ActiveScriptEditor.GraphControl == null)
                return;

            var pastedInteractions = m_clipboard.Paste(ActiveScriptEditor.GraphControl, cursorUnprojectedPosition);
            var pastedNodesSelecion = new NodeSelection(pastedInteractions.Select(interaction => interaction.Node));
            ActiveScriptEditor.GraphControl.FocusElement = pastedNodesSelecion;
        }

        /// <summary>
        /// Needs CurrentScenarioFile, CurrentScenario and TemplatesDirectory to be set. Under the
        /// scenario folder it copies the world to Worlds\mission, the image to Screens\mission plus
        /// its extension, and the Mission template to Scripts\mission. The template files are
        /// renamed with spaces turned into underscores, so "Mission One" gives Mission_One_MS.vs,
        /// Mission_One_SM.vsc and Mission_One_Start.vs. The placeholders are then filled in, the
        /// world file is pointed at the new files, and all three are loaded.
        /// </summary>
        internal void CreateMission(string missionName, string worldFile, string loadingImage, string loadingText)
        {
            string directory = Path.GetDirectoryName(CurrentScenarioFile);
            // copy over world
            string destinationDir = Path.Combine(directory, "Worlds", missionName);
            MyFileSystem.CopyAll(Path.GetDirectoryName(worldFile), destinationDir);

            // copy over loading screen
            string imgExt = Path.GetExtension(loadingImage);
            string imgDestPath = Path.Combine(directory, "Screens", missionName + imgExt);
            MyFileSystem.EnsureDirectoryExists(Path.GetDirectoryName(imgDestPath));
            // Copies without overwrite, so the call throws if a screen image with this name
            // already exists.
            File.Copy(loadingImage, imgDestPath);

            // copy over scripting stuff
            string missionScriptDir = Path.Combine(directory, "Scripts", missionName);
            MyFileSystem.EnsureDirectoryExists(missionScriptDir);
            MyFileSystem.CopyAll(Path.Combine(TemplatesDirectory, "Mission"), missionScriptDir);

            string oldMissionScriptPath = Path.Combine(missionScriptDir, "MissionScript.vs");
            string newMissionName = missionName.Replace(' ', '_');
            string newMissionScriptPath = Path.Combine(missionScriptDir, newMissionName + "_MS.vs");
            // File.Move throws if the template lacks this file or the target name already exists,
            // and the steps that follow do not run.
            File.Move(oldMissionScriptPath, newMissionScriptPath);

            string oldStateMachinePath = Path.Combine(missionScriptDir, "StateMachine.vsc");
            string newStateMachinePath = Path.Combine(missionScriptDir, newMissionName + "_SM.vsc");
            File.Move(oldStateMachinePath, newStateMachinePath);

            string oldStartObjectivePath = Path.Combine(missionScriptDir, "Start.vs");
            string newStartObjectivePath = Path.Combine(missionScriptDir, newMissionName + "_Start.vs");
            File.Move(oldStartObjectivePath, newStartObjectivePath);
            
            // adjust them to fit this mission folder (vs\vsc files)
            string scenarioDir = CurrentScenario.Name;

            // 1) StateMachine
            ProcessTemplate(newStateMachinePath, newMissionName, scenarioDir, string.Empty, newStateMachinePath);

            // 2) MissioNScript
            string smName = Path.GetFileNameWithoutExtension(newStateMachinePath); // has to be have the resulting name
            // The mission script template receives the state machine's file name without
            // extension, for example Mission_One_SM, in its {StateMachine} placeholder.
            ProcessTemplate(newMissionScriptPath, newMissionName, scenarioDir, smName, newMissionScriptPath);

            // 3) StartObjective
            ProcessTemplate(newStartObjectivePath, newMissionName, scenarioDir, string.Empty, newStartObjectivePath);

            // adjust world file (sandbox.sbc)
            string worldSBC = Path.Combine(destinationDir, "Sandbox.sbc");
            string localModFolder = Path.Combine(MyFileSystem.ModsPath, CurrentScenario.Name);
            // Makes the path relative to the local mod folder. For example,
            // ModsPath\Scen\Scripts\M\M_MS.vs becomes Scripts\M\M_MS.vs. If the path is not under
            // that folder, Replace changes nothing and the absolute path is kept.
            string levelScriptFile = newMissionScriptPath.Replace(localModFolder, string.Empty).TrimStart(Path.DirectorySeparatorChar);
            string stateMachineFile = newStateMachinePath.Replace(localModFolder, string.Empty).TrimStart(Path.DirectorySeparatorChar);
            string loadingImageFile = imgDestPath.Replace(localModFolder, string.Empty).TrimStart(Path.DirectorySeparatorChar);
            ModifyWorld(scenarioDir, missionName, newMissionName, worldSBC, levelScriptFile, stateMachineFile, loadingImageFile, loadingText);

            // load the newly loaded files
            Load(newMissionScriptPath);
            Load(newStateMachinePath);
            Load(newStartObjectivePath);
        }

        /// <summary>
        /// Fills the three placeholders by plain text replacement and writes the result as UTF-8.
        /// The reader is closed when the using block ends, before the write, which allows target to
        /// be the same file as templateFile, as CreateMission does.
        /// </summary>
        private void ProcessTemplate(string templateFile, string missionName, string scenarioName, string stateMachine, string target)
        {
            string content = string.Empty;
            using (StreamReader reader = File.OpenText(templateFile))
            {
                content = reader.ReadToEnd();
                content = content.Replace("{ScenarioDirectory}", scenarioName);
                content = content.Replace("{MissionName}", missionName);
                content = content.Replace("{StateMachine}", stateMachine);
            }

            File.WriteAllText(target, content, Encoding.UTF8);
        }

        /// <summary>
        /// Opens the world file through UnwrapGZip, so compressed and plain files are both read.
        /// Session components are found by the value of their first attribute. The level script and
        /// state machine lists are each replaced by the single new path, and one cursor is created
        /// that starts the "_SM" machine at its "_Start" node, using the same clean name that
        /// CreateMission used for the file names. Any exception, such as a missing element, is
        /// logged and shown. The file is not saved in that case, because doc.Save is the last step.
        /// </summary>
        private void ModifyWorld(string scenarioName, string missionName, string cleanMissionName, string worldFile, string levelScript, string stateMachinePath, string loadingImage, string loadingText)
        {
            try
            {
                // XML! :(

                XDocument doc;
                using (var stream = MyFileSystem.OpenRead(worldFile).UnwrapGZip())
                {
                    doc = XDocument.Load(stream);
                }

                XElement root = doc.Root;
                var visualScriptManager = root.Element("SessionComponents").Elements().FirstOrDefault(element => element.FirstAttribute.Value == "MyObjectBuilder_VisualScriptManagerSessionComponent");

                var levelScriptFiles = visualScriptManager.Element("LevelScriptFiles");
                levelScriptFiles.RemoveAll();
                levelScriptFiles.Add(new XElement("FilePath", levelScript));

                var stateMachines = visualScriptManager.Element("StateMachines");
                stateMachines.RemoveAll();
                stateMachines.Add(new XElement("FilePath", stateMachinePath));

                // optional - is first run required?
                visualScriptManager.Element("FirstRun").Value = "false";

                root.Element("SessionName").Value = missionName;

                // create cursors
                
                var activeStateMachines = visualScriptManager.Element("ScriptStateMachineManager").Element("ActiveStateMachines");

                // clear previous cursors
                activeStateMachines.RemoveNodes();

                var cursorStruct = new XElement("CursorStruct");
                activeStateMachines.Add(cursorStruct);
                cursorStruct.Add(new XElement("StateMachineName", cleanMissionName + "_SM"));

                XElement cursors;
                cursorStruct.Add(cursors = new XElement("Cursors"));
                XElement cursor;
                cursors.Add(cursor = new XElement("MyObjectBuilder_ScriptSMCursor"));
                cursor.Add(new XElement("NodeName", cleanMissionName + "_Start"));

                // add mission  
                var campaignManager = root.Element("SessionComponents").Elements().FirstOrDefault(element => element.FirstAttribute.Value == "MyObjectBuilder_CampaignSessionComponent");
                // Every existing child of the campaign component is replaced, so the world belongs
                // to this scenario and mission only.
                campaignManager.RemoveNodes();
                campaignManager.Add(new XElement("CampaignName", scenarioName));
                campaignManager.Add(new XElement("ActiveState", cleanMissionName));
                campaignManager.Add(new XElement("IsVanilla", false));
                campaignManager.Add(new XElement("LocalModFolder", scenarioName));

                // add loading screen image
                var loadingScreenImage = root.Element("CustomLoadingScreenImage");
                // Created when absent, so worlds without a custom loading screen also receive one.
                if (loadingScreenImage == null)
                {
                    loadingScreenImage = new XElement("CustomLoadingScreenImage");
                    root.Add(loadingScreenImage);
                }
                loadingScreenImage.Value = loadingImage;


                // add loading text
                var loadingScreenText = root.Element("CustomLoadingScreenText");
                if (loadingScreenText == null)
                {
                    loadingScreenText = new XElement("CustomLoadingScreenText");
                    root.Add(loadingScreenText);
                }
                loadingScreenText.Value = loadingText;
                
                // save
                doc.Save(worldFile);
            }
            catch (Exception)
            {
                VisualScriptingTools.Log.AddLog("Unable to modify the world.", VRageEditor.Managers.Logger.LogSeverity.Error);
                MessageBox.Show("Unable to modify the world.");
            }
        }

        #region Creation helper methods

        /// <summary>
        /// Copies the file into Scripts\Common under the scenario folder, overwriting any file with
        /// the same name, and then loads the copy. A name that is already loaded asks the user
        /// before reloading. Needs CurrentScenarioFile and CurrentScenario to be set.
        /// </summary>
        internal void AddExistingCommonScript(string filePath)
        {
            if(!File.Exists(filePath))
                return;

            string directory = Path.GetDirectoryName(CurrentScenarioFile);
            string scenarioName = CurrentScenario.Name;

            // most basic case where file is a common script
            // copy the file to the scenario
            string destinationPath = Path.Combine(Path.Combine(directory, "Scripts","Common"), Path.GetFileName(filePath));
            MyFileSystem.EnsureDirectoryExists(Path.GetDirectoryName(destinationPath));
            File.Copy(filePath, destinationPath, true);

            MyObjectBuilder_VSFiles objectBuilder;
            if (MyObjectBuilderSerializer.DeserializeXML(destinationPath, out objectBuilder))
                MyInteractionHandler.Instance.Load(destinationPath, objectBuilder, true);
        }

        /// <summary>
        /// Same as the common case, but the target is the mission's Scripts folder. That folder
        /// must already exist, because no directory is created here before the copy.
        /// </summary>
        internal void AddExistingObjectiveScript(string filePath, string missionName)
        {
            if (!File.Exists(filePath))
                return;

            string directory = Path.GetDirectoryName(CurrentScenarioFile);
            string scenarioName = CurrentScenario.Name;

            // most basic case where file is an objective script
            // copy the file to the scenario
            string destinationPath = Path.Combine(Path.Combine(directory, "Scripts", missionName), Path.GetFileName(filePath));
            File.Copy(filePath, destinationPath, true);

            MyObjectBuilder_VSFiles objectBuilder;
            if (MyObjectBuilderSerializer.DeserializeXML(destinationPath, out objectBuilder))
                MyInteractionHandler.Instance.Load(destinationPath, objectBuilder, true);
        }

        #endregion

        /// <summary>
        /// Checks common and objective scripts only; mission scripts and state machines report
        /// false.
        /// </summary>
        public bool IsScriptLoaded(string name)
        {
            return m_scripts.ContainsKey(name) || m_objectiveScripts.ContainsKey(name);
        }
        #region Re-interpreted from VisualScriptingMysPluginEditor

        /// <summary>
        /// Called when the user places a node on the graph. Special node types are matched by full
        /// type name: output, new list, localization, logic gate and script call. Every other type
        /// is created directly. A null result means nothing was placed, either because the user
        /// cancelled a dialog or because the rules forbid the node. The ref position is passed on
        /// but not changed here.
        /// </summary>
        public static MyScriptNodeInteraction CreateNode(GraphControl graph, ref PointF position, ScriptNodeData node)
        {
            MyScriptNodeInteraction interaction = null;

            // Special case checks

            if (node.ScriptNodeInteractionType.FullName == typeof(MyScriptNodeOutputInteraction).FullName)
            {
                // Output nodes are allowed only in common scripts.
                if (Instance.ActiveScriptType != ScriptType.Common)
                {
                    VisualScriptingTools.Log.AddLog("Output nodes are allowed for common scripts only.", VRageEditor.Managers.Logger.LogSeverity.Warning);
                    return null;
                }

                // if there exists output node, validate the location and return the id
                if (Instance.Output != null)
                {
                    // When an output node already exists, a copy of it is made with a new ID and
                    // shifted by 10 on each axis, and its visuals are built here. Null is still
                    // returned, so the caller receives no interaction for the copy.
                    MyObjectBuilder_ScriptNode newNode = Instance.Output.GetObjectBuilderCopy(MyVisualNodeFactory.AllocateId());

                    // adjust the position since output nodes have super weird position even though there is just 1
                    newNode.Position.X += 10;
                    newNode.Position.Y += 10;

                    MyVisualNodeFactory.CreateNode(newNode).InitVisuals(graph);
                    return null;
                }

                //else create normal node
                interaction = MyVisualNodeFactory.CreateNode(node.ScriptNodeInteractionType, position, graph);
            }
            else if (node.ScriptNodeInteractionType.FullName == typeof(MyScriptNodeNewListInteraction).FullName)
            {
                // The element type of the new list is picked from these four options;
                // SelectedIndex refers to this array.
                Type[] types = { typeof(float), typeof(int), typeof(string), typeof(MyEntity) };

                SelectionForm typeSelectionForm = new SelectionForm();
                typeSelectionForm.Items = types.Select(type => MyVisualScriptingProxy.ReadableName(type)).ToArray();
                typeSelectionForm.SelectedIndex = 0;
                typeSelectionForm.Text = "Select List type";
                if (typeSelectionForm.ShowDialog() == DialogResult.OK)
                    interaction = MyVisualNodeFactory.CreateNode(node.ScriptNodeInteractionType, position, graph, types[typeSelectionForm.SelectedIndex]);
            }
            else if (node.ScriptNodeInteractionType.FullName == typeof(MyScriptNodeLocalizationInteraction).FullName)
            {
                var dialog = new LocalizationNodeCreationDialog();
                if (dialog.ShowDialog() == DialogResult.OK)
                    interaction = MyVisualNodeFactory.CreateNode(node.ScriptNodeInteractionType, position, graph, dialog.Id.ResourceId, dialog.SelectedContext);
            }
            else if (node.ScriptNodeInteractionType.FullName == typeof(MyScriptNodeLogicGateInteraction).FullName)
            {
                interaction = MyVisualNodeFactory.CreateNode(node.ScriptNodeInteractionType, position, graph, node.LogicGateOperation);
            }
            else if (node.ScriptNodeInteractionType.FullName == typeof(MyScriptNodeScriptInteraction).FullName)
            {
                // Offers the loaded common script names in a dialog at the cursor. Cancelling, or
                // closing with no item selected, returns null.
                SelectionForm selectionForm = new SelectionForm();
                selectionForm.Text = "Script selection";
                selectionForm.Items = Instance.LoadedScriptNames;
                selectionForm.StartPosition = FormStartPosition.Manual;
                selectionForm.Location = Cursor.Position;
                DialogResult dialogResult = selectionForm.ShowDialog();
                if ((dialogResult != DialogResult.OK && dialogResult != DialogResult.Yes) || selectionForm.SelectedIndex == -1)
                    return null;

                string targetName = selectionForm.Items[selectionForm.SelectedIndex];
                interaction = MyVisualNodeFactory.CreateNode(node.ScriptNodeInteractionType, position, graph, targetName);
            }
            else
            {
                interaction = MyVisualNodeFactory.CreateNode(node.ScriptNodeInteractionType, position, graph);
            }

            return interaction;
        }
        #endregion

        /// <summary>
        /// Common, Mission and Objective match the three script dictionaries. StateMachine is set
        /// only by Focus, and Switch treats it like None.
        /// </summary>
        public enum ScriptType
        {
            // no script is loaded
            None,
            Common,
            Mission,
            Objective,
            StateMachine
        }
    }
}
