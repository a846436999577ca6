/*
 * Hosts the editor window and the plugins that run inside it. The constructor picks a profile from
 * the command line and works out the user, profile, binary, plugin and content folders. Load
 * restores the dock layout, makes sure a log window exists, then reads settings and discovers,
 * orders and starts plugins, which add dock windows and ribbon tabs. Run drives a fixed loop whose
 * OnTick pumps window messages, updates plugins and raises Tick under a shared lock. Closing takes
 * the same lock exclusively, lets plugins veto, saves layout and settings, and disposes plugins.
 * Each settings file is read from the user's profile folder when present, otherwise from
 * Plugins/<profile>/Profile.
 */
namespace VRageEditor
{
    using Sandbox.Engine.Platform;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Permissions;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Telerik.WinControls;
    using Telerik.WinControls.Themes;
    using Telerik.WinControls.UI;
    using Telerik.WinControls.UI.Docking;
    using VRage;
    using VRage.Game;
    using VRage.Game.Common;
    using global::VRageEditor.Managers.Logger;


    public partial class VRageEditor : RadRibbonForm, IVRageEditor
    {
        /// <summary>
        /// Created once in the constructor. It reads both the user and the default editor.xml and
        /// writes the user copy.
        /// </summary>
        XmlSerializer m_editorSettingsSerializer;

        XmlSerializer m_editorLayoutSettingsSerializer;

        /// <summary>
        /// Application data folder plus "VRageEditor". The constructor creates it, so later writes
        /// under it need no directory check.
        /// </summary>
        string m_userPath;
        public string UserPath
        {
            get
            {
                return m_userPath;
            }
        }

        /// <summary>
        /// User path plus profile name, created in the constructor. This is the same folder that
        /// LayoutPathUser points into.
        /// </summary>
        string m_profilePath;
        public string ProfilePath
        {
            get
            {
                return m_profilePath;
            }
        }

        /// <summary>
        /// Folder of the assembly that called the constructor. Custom start-button images and icons
        /// named in settings are resolved relative to it.
        /// </summary>
        string m_binPath;
        public string BinPath
        {
            get
            {
                return m_binPath;
            }
        }

        /// <summary>
        /// bin/../EditorContent. Load reads the ribbon images and the default icon from here.
        /// </summary>
        string m_editorContentPath;
        public string PluginsPath
        {
            get
            {
                return m_pluginsPath;
            }
        }

        public string EditorContentPath
        {
            get
            {
                return m_editorContentPath;
            }
        }

        /// <summary>
        /// bin/../Plugins. Each direct subfolder is a candidate plugin, and
        /// Plugins/&lt;profile&gt;/Profile holds the default settings files.
        /// </summary>
        String m_pluginsPath;

        /// <summary>
        /// Raw command-line arguments. The constructor scans them for "profile:", and OnTick checks
        /// them for "IsAutomaticRun".
        /// </summary>
        private string[] m_args;
        public string[] Args { get { return m_args; } }

        /// <summary>
        /// EditorClose always saves the dock layout here, whether or not the file already exists.
        /// </summary>
        string LayoutPathUser
        {
            get
            {
                return Path.Combine(m_userPath, m_profileName, "layout.xml");
            }
        }

        /// <summary>
        /// Returns the user layout when it exists, otherwise the profile default. The default may
        /// also be missing, so Load checks File.Exists before reading.
        /// </summary>
        string LayoutPath
        {
            get
            {
                string result = LayoutPathUser;
                if (File.Exists(result))
                    return result;

                return Path.Combine(m_pluginsPath, m_profileName, "Profile", "layout.xml");
            }
        }

        /// <summary>
        /// SaveEditorSettings always writes form placement and theme here.
        /// </summary>
        string EditorLayoutSettingsPathUser
        {
            get
            {
                return Path.Combine(m_profilePath, "editor-layout.xml");
            }
        }

        /// <summary>
        /// Reads prefer the user copy and fall back to the default shipped with the profile.
        /// </summary>
        string EditorLayoutSettingsPath
        {
            get
            {
                string result = EditorLayoutSettingsPathUser;
                if (File.Exists(EditorLayoutSettingsPathUser))
                    return result;

                return Path.Combine(m_pluginsPath, m_profileName, "Profile", "editor-layout.xml");
            }
        }


        string EditorSettingsPathUser
        {
            get
            {
                return Path.Combine(m_profilePath, "editor.xml");
            }
        }

        /// <summary>
        /// Read separately in LoadEditorSettings, even when a user copy exists, so that a Locked
        /// default can override the user file.
        /// </summary>
        string EditorSettingsPathDefault
        {
            get
            {
                return Path.Combine(m_pluginsPath, m_profileName, "Profile", "editor.xml");
            }
        }

        string EditorSettingsPath
        {
            get
            {
                string result = EditorSettingsPathUser;
                if (File.Exists(EditorSettingsPathUser))
                    return result;

                return Path.Combine(m_pluginsPath, m_profileName, "Profile", "editor.xml");
            }
        }

        /// <summary>
        /// Order matters. SortPluginsByDependencies replaces this list with one in which required
        /// plugins come first, and initialization, Update, closing and the saved PluginItems all
        /// follow that order.
        /// </summary>
        List<PluginInfo> m_plugins = new List<PluginInfo>();

        /// <summary>
        /// One record per plugin, built from a saved PluginItem, a discovered assembly, or both.
        /// Descriptor and Instance come from the base type. SuccessInit is false after Init or
        /// CreateWindows throws, with ErrorMessage holding the full exception text. Found is true
        /// once a plugin type was found or a descriptor exists.
        /// </summary>
        public class PluginInfo : PluginInfoDescriptor
        {
            public List<DockWindow> Windows;
            public List<RibbonTab> RibbonTabs;
            public bool Enabled;
            public string FileName;
            public string FilePath;
            public bool SuccessInit;
            public string ErrorMessage;
            public bool Found;
            public Type PluginType;
            public Assembly Assembly;
            /// <summary>
            /// Without a descriptor, for example a saved entry whose file was not found, this falls
            /// back to the default type name.
            /// </summary>
            public override string ToString()
            {
                if (Descriptor == null)
                    return base.ToString();
                return Descriptor.Name + " (Enabled:" + Enabled.ToString() + ")";
            }
        }

        /// <summary>
        /// The persisted form of a plugin entry. FileName is only the file name, without its
        /// folder, and LoadPlugins matches it to discovered files case-insensitively.
        /// </summary>
        public struct PluginItem
        {
            public string FileName;
            public override string ToString()
            {
                return FileName + ": " + Enabled.ToString();
            }

            public bool Enabled;
        }

        /// <summary>
        /// Serialized to editor.xml. When the default file has Locked set, it replaces the user
        /// file on load, and SaveEditorSettings stops writing the user copy.
        /// </summary>
        public class EditorSettings
        {
            public PluginItem[] PluginItems;
            public string Name;
            public string StartButtonImage;
            public string EditorIcon;
            public bool Locked;
        }

        /// <summary>
        /// Serialized to editor-layout.xml and written on every close. Theme holds the text of a
        /// theme gallery item.
        /// </summary>
        public class EditorLayoutSettings
        {
            public Point FormLocation;
            public Size FormSize;
            public bool Maximized;
            public string Theme;
        }

        /// <summary>
        /// Null until Load has created the log manager.
        /// </summary>
        public ILogManager LogManager
        {
            get
            {
                return m_logManager;
            }
        }

        /// <summary>
        /// Created in Load. EditorClose disposes it and sets it back to null.
        /// </summary>
        public MyExtDebugClient GameDebugClient
        {
            get
            {
                return m_gameDebugClient;
            }
        }
        EditorSettings m_editorSettings = new EditorSettings();
        EditorLayoutSettings m_editorLayoutSettings = new EditorLayoutSettings();

        /// <summary>
        /// Replaced by the value of a "profile:" argument. It names both the user profile folder
        /// and the default profile under Plugins.
        /// </summary>
        string m_profileName = "Default";

        /// <summary>
        /// Counts ticks during an automatic run. Because the comparison uses the value before the
        /// increment, the result file is first written on the 202nd tick, when the counter compares
        /// 201 &gt; 200.
        /// </summary>
        int m_testcounter;

        /// <summary>
        /// Every occurrence of "profile:" is removed from any argument that contains it, and a
        /// later argument overrides an earlier one. For example, "profile:Medieval" gives
        /// "Medieval". The profile must be known before the folders are built below.
        /// </summary>
        public VRageEditor(string[] args)
        {
            m_editorSettingsSerializer = new XmlSerializer(typeof(EditorSettings));
            m_editorLayoutSettingsSerializer = new XmlSerializer(typeof(EditorLayoutSettings));
            m_preventRepeatedKeyStrokes = false;

            m_args = args;
            foreach (string arg in m_args)
            {
                if (arg.Contains("profile:"))
                {
                    m_profileName = arg.Replace("profile:", "");
                }
            }
            // Designer controls must exist before anything else touches the form. The folder setup
            // after it only computes paths and creates directories.
            InitializeComponent();
            m_userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VRageEditor");
            Directory.CreateDirectory(m_userPath);
            m_profilePath = Path.Combine(m_userPath, m_profileName);
            Directory.CreateDirectory(m_profilePath);

            // GetCallingAssembly is the assembly whose code called this constructor, so the
            // Plugins and EditorContent paths are relative to that binary's folder.
            m_binPath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            m_pluginsPath = Path.Combine(m_binPath, "..", "Plugins");
            m_editorContentPath = Path.Combine(m_binPath, "..", "EditorContent");
        }

        /// <summary>
        /// Taken shared around each plugin Update and each Tick, and exclusively around closing
        /// callbacks, saving and plugin disposal, so these never overlap with an update that holds
        /// the shared lock.
        /// </summary>
        readonly FastResourceLock m_editorTickLock = new FastResourceLock();

        /// <summary>
        /// A broken layout file only shows a message, and startup continues. If no dock window
        /// named "logWindow" exists afterwards, a new window and list replace the designer fields,
        /// so the log manager below binds to whichever list is actually docked.
        /// </summary>
        private void VRageEditor_Load(object sender, EventArgs e)
        {
            if (File.Exists(LayoutPath))
            {
                try
                {
                    radDock1.LoadFromXml(LayoutPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem loading your configuration from: " + LayoutPath + ". Message: " + ExceptionToFullString(ex));
                }
            }

            if(radDock1.DockWindows.FirstOrDefault(x => x.Name == "logWindow") == null)
            {
                logListView = new RadListView();
                logListView.Dock = DockStyle.Fill;

                logWindow = new ToolWindow("Log");
                logWindow.Tag = "AlwaysVisibleMock";
                logWindow.Name = "logWindow";
                logWindow.Controls.Add(logListView);
                radDock1.AddDocument(logWindow, DockPosition.Bottom);
                logWindow.Show();
                logWindow.EnsureVisible();
            }

            m_logManager = new MyLogManager(logListView);
            m_gameDebugClient = new MyExtDebugClient();

            // Settings are loaded here too, which applies the saved window placement and theme.
            // The event handlers are attached after plugins have created their windows.
            LoadPlugins();
            radDock1.DockWindowAdded += radDock1_DockWindowAdded;
            radDock1.DockWindowClosed += radDock1_DockWindowClosed;

            // Starts as null. Concatenating onto a null string treats it as empty, so postfixes
            // "A" and "B" give " A B". A settings Name replaces the designer caption before the
            // postfixes are appended.
            string addCaptionString = null;
            foreach (var plugin in m_plugins)
            {
                if (plugin.Enabled && plugin.Instance != null && plugin.SuccessInit)
                {
                    string postfix = plugin.Instance.EditorCaptionPostfix;
                    if (!string.IsNullOrEmpty(postfix))
                        addCaptionString += " " + postfix;
                }
            }
            if (!String.IsNullOrEmpty(m_editorSettings.Name))
            {
                this.Text = m_editorSettings.Name;
            }
            if (!String.IsNullOrEmpty(addCaptionString))
            {
                this.Text += addCaptionString;
            }


            // Plugins were started with refresh off, so the ribbon order and the window checkboxes
            // are built once here, after every plugin has added its tabs and windows.
            SortRibbonTabs();
            FillWindowsGroup();

            // Image.FromFile throws if a file is missing, and that exception escapes Load.
            office2010BlackButton.Image = Image.FromFile(Path.Combine(EditorContentPath, "Office2010Black.png"));
            office2010BlueButton.Image = Image.FromFile(Path.Combine(EditorContentPath, "Office2010Blue.png"));
            office2010SilverButton.Image = Image.FromFile(Path.Combine(EditorContentPath, "Office2010Silver.png"));
            controlDefaultButton.Image = Image.FromFile(Path.Combine(EditorContentPath, "ControlDefault.png"));
            telerikButton.Image = Image.FromFile(Path.Combine(EditorContentPath, "Telerik.png"));
            settingsButton.Image = Image.FromFile(Path.Combine(EditorContentPath, "Settings.png"));
            pluginsButton.Image = Image.FromFile(Path.Combine(EditorContentPath, "Plugins.png"));

            string startButtonImage = m_editorSettings.StartButtonImage;
            // A custom image or icon named in settings is resolved against BinPath. An empty
            // setting falls back to the file in EditorContent.
            radRibbonBar1.StartButtonImage = String.IsNullOrEmpty(startButtonImage) ? Image.FromFile(Path.Combine(EditorContentPath, "VRage.png")) : Image.FromFile(Path.Combine(BinPath, startButtonImage));

            string icon = m_editorSettings.EditorIcon;
            Icon = String.IsNullOrEmpty(icon) ? new Icon(Path.Combine(EditorContentPath, "Icon32.ico")) : new Icon(Path.Combine(BinPath, icon));
        }

        /// <summary>
        /// Saved entries are added first, with no path and Found false. Each direct subfolder of
        /// the plugins folder is then searched for its first existing file among
        /// &lt;folder&gt;.dll, &lt;folder&gt;.exe, &lt;folder&gt;Plugin.dll and
        /// &lt;folder&gt;Plugin.exe. A folder "Foo" holding both Foo.dll and FooPlugin.dll yields
        /// only Foo.dll. EnumerateDirectories throws if the plugins folder does not exist.
        /// </summary>
        void LoadPlugins()
        {
            LoadEditorSettings();

            m_plugins.Clear();

            if (m_editorSettings.PluginItems != null)
            {
                foreach (var pluginItem in m_editorSettings.PluginItems)
                {
                    var pluginInfo = new PluginInfo() { Enabled = pluginItem.Enabled, FileName = pluginItem.FileName, Found = false };
                    m_plugins.Add(pluginInfo);
                }
            }

            List<String> definedPlugins = new List<string>();

            var dirs = Directory.EnumerateDirectories(m_pluginsPath);

            foreach (var dirPath in dirs)
            {
                var dir = new DirectoryInfo(dirPath);

                // Plugins are defined with their name <folderName>.dll|exe, <foldeName>Plugin.dll|exe
                string filePath = Path.Combine(dirPath, dir.Name + ".dll");
                if (File.Exists(filePath))
                {
                    definedPlugins.Add(filePath);
                    continue;
                }

                filePath = Path.Combine(dirPath, dir.Name + ".exe");
                if (File.Exists(filePath))
                {
                    definedPlugins.Add(filePath);
                    continue;
                }

                filePath = Path.Combine(dirPath, dir.Name + "Plugin.dll");
                if (File.Exists(filePath))
                {
                    definedPlugins.Add(filePath);
                    continue;
                }

                filePath = Path.Combine(dirPath, dir.Name + "Plugin.exe");
                if (File.Exists(filePath))
                {
                    definedPlugins.Add(filePath);
                    continue;
                }
            }

            foreach (var pluginFile in definedPlugins)
            {
                try
                {
                    var name = Path.GetFileName(pluginFile);

                    // A saved entry for the same file name gets the current path. A file with no
                    // saved entry gets a new, disabled entry inside LoadPluginDescriptor. Errors
                    // are swallowed per file, so one bad assembly does not stop the rest from
                    // loading.
                    var pluginInfo = m_plugins.FirstOrDefault(x => string.Compare(x.FileName, name, StringComparison.OrdinalIgnoreCase) == 0);
                    if (pluginInfo != null) // already in the list
                    {
                        pluginInfo.FilePath = pluginFile; // we need to update the path here in case the path changed
                    }

                    LoadPluginDescriptor(pluginFile, pluginInfo);

                }
                catch (Exception)
                {
                }
            }

            // Required plugins must come before the plugins that need them, because the
            // initialization loop below runs in list order.
            SortPluginsByDependencies();

            foreach (var plugin in m_plugins)
            {
                try
                {
                    // InitPlugin records errors from Init and CreateWindows itself. Errors from
                    // GetTypes or from creating the instance reach this catch and are dropped,
                    // leaving that plugin without an instance.
                    InitPlugin(plugin, false);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Every class in the assembly that implements the descriptor interface gets a descriptor
        /// instance. With an existing entry, the last such class's descriptor is kept. With no
        /// existing entry, each such class adds a separate, disabled entry. GetTypes can throw
        /// ReflectionTypeLoadException to the caller.
        /// </summary>
        public void LoadPluginDescriptor(String assemblyFile, PluginInfo existingPluginInfo)
        {
            string name = Path.GetFileName(assemblyFile);
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(assemblyFile);
            }
            catch (BadImageFormatException)
            {
                throw;
            }

            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                if (type.IsClass && typeof(IVRageEditorPluginDescriptor).IsAssignableFrom(type))
                {
                    var pluginInfo = existingPluginInfo;
                    if (existingPluginInfo == null)
                    {
                        pluginInfo = new PluginInfo();
                        pluginInfo.Enabled = false;
                        pluginInfo.FileName = name;
                        pluginInfo.FilePath = assemblyFile;
                    }
                    pluginInfo.Descriptor = (IVRageEditorPluginDescriptor) Activator.CreateInstance(type);

                    if (existingPluginInfo == null)
                    {
                        m_plugins.Add(pluginInfo);
                    }
                    pluginInfo.Assembly = assembly;
                }
            }
        }

        /// <summary>
        /// Runs only for enabled entries whose assembly is loaded. Every class implementing the
        /// plugin interface is created. SuccessInit is set before Init so that a throw turns it
        /// false, and Instance is assigned even then, so callers check both. A disabled entry that
        /// has a descriptor is only marked Found.
        /// </summary>
        public void InitPlugin(PluginInfo pluginInfo, bool refresh = true)
        {
            if (pluginInfo.Enabled && pluginInfo.Assembly != null)
            {
                pluginInfo.Found = false;
                var types = pluginInfo.Assembly.GetTypes();
                foreach (var type in types)
                {
                    if (type.IsClass && typeof(IVRageEditorPlugin).IsAssignableFrom(type))
                    {
                        pluginInfo.PluginType = type;
                        pluginInfo.Found = true;

                        var instance = (IVRageEditorPlugin)Activator.CreateInstance(pluginInfo.PluginType);
                        pluginInfo.SuccessInit = true;
                        try
                        {
                            // Init plugin
                            instance.Init(this);

                            // Create windows (if any)
                            instance.CreateWindows(radDock1, radRibbonBar1, out pluginInfo.Windows, out pluginInfo.RibbonTabs);
                            // Assign plugin instance to windows' tags and disable closing
                            foreach (var window in pluginInfo.Windows)
                            {
                                // Hide keeps the window alive, so a checkbox can bring it back.
                                // The instance Tag makes FillWindowsGroup list the window and lets
                                // radDock1_DockWindowClosing find the owning plugin.
                                window.CloseAction = DockWindowCloseAction.Hide;
                                window.Tag = instance;
                            }
                        }
                        catch (Exception ex)
                        {
                            pluginInfo.SuccessInit = false;
                            pluginInfo.ErrorMessage = ExceptionToFullString(ex);
                        }
                        pluginInfo.Instance = instance;
                    }
                }
            }
            else if (pluginInfo.Descriptor != null)
            {
                pluginInfo.Found = true;
            }

            // Callers outside startup keep refresh on, so new tabs and windows appear in the
            // ribbon at once.
            if (refresh)
            {
                SortRibbonTabs();
                FillWindowsGroup();
            }
        }

        private string ExceptionToFullString(Exception e)
        {
            var sb = new StringBuilder();
            ExceptionToFullStringRecursive(e, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Appends the exception's own text, then recurses into the inner exception chain. For a
        /// ReflectionTypeLoadException it then recurses into each loader exception, so type-load
        /// failures inside a plugin assembly show their real causes.
        /// </summary>
        private void ExceptionToFullStringRecursive(Exception e, StringBuilder sb)
        {
            sb.Append(e);
            // Append inner exceptions
            if (e.InnerException != null)
            {
                sb.Append("\nInnerException:\n");
                ExceptionToFullStringRecursive(e.InnerException, sb);
            }

            var reflectionException = e as ReflectionTypeLoadException;
            if (reflectionException != null)
            {
                var loaderExceptions = reflectionException.LoaderExceptions;
                sb.Append("\nLoaderExceptions:\n");
                foreach (var loaderException in loaderExceptions)
                {
                    ExceptionToFullStringRecursive(loaderException, sb);
                }
            }
        }

        /// <summary>
        /// Orders ribbon elements by ascending ZIndex. The designer tab has ZIndex 99999, so plugin
        /// tabs with lower values come before it.
        /// </summary>
        class RibbonTabsComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((RadElement)x).ZIndex.CompareTo((((RadElement)y).ZIndex));
            }
        }

        RibbonTabsComparer m_ribbonTabsComparer = new RibbonTabsComparer();

        /// <summary>
        /// Re-adding the sorted array rebuilds each collection in ZIndex order. The groups inside
        /// each tab are reordered the same way, using the same comparer.
        /// </summary>
        void SortRibbonTabs()
        {
            radRibbonBar1.CommandTabs.Sort(m_ribbonTabsComparer);
            var tabArray = radRibbonBar1.CommandTabs.ToArray();
            radRibbonBar1.CommandTabs.Clear();
            radRibbonBar1.CommandTabs.AddRange(tabArray);

            foreach (var item in tabArray)
            {
                var tab = (RibbonTab)item;
                tab.Items.Sort(m_ribbonTabsComparer);
                var groupArray = tab.Items.ToArray();
                tab.Items.Clear();
                tab.Items.AddRange(groupArray);
            }
        }

        /// <summary>
        /// Clearing the group also removes the designer's placeholder checkboxes. Only dock windows
        /// with a non-null Tag are listed: plugin windows carry their instance and the log window
        /// carries a string. A new vertical group starts at counts 0, 4, 8 and so on, so six
        /// windows give columns of 4 and 2.
        /// </summary>
        void FillWindowsGroup()
        {
            windowsRibbonBarGroup.Items.Clear();
            var group = (RadRibbonBarButtonGroup)null;
            int dockWindowsCount = 0;
            foreach (var dockWindow in radDock1.DockWindows)
            {
                if (dockWindow.Tag != null)
                {
                    if (dockWindowsCount % 4 == 0)
                    {
                        group = new RadRibbonBarButtonGroup();
                        group.Orientation = Orientation.Vertical;
                        windowsRibbonBarGroup.Items.Add(group);
                    }
                    var checkbox = new RadCheckBoxElement();
                    checkbox.Text = dockWindow.Text;
                    // Checked is set before the handler is attached, so building the list does not
                    // show or hide any window.
                    checkbox.Checked = dockWindow.Visible;
                    checkbox.Tag = dockWindow;
                    group.Items.Add(checkbox);
                    checkbox.CheckStateChanged += windowCheckbox_CheckStateChanged;
                    dockWindowsCount++;
                }
            }
        }

        /// <summary>
        /// The Tag holds the dock window set up by FillWindowsGroup. Every enabled, initialized
        /// plugin that owns the window is told about the change, while a window with no owning
        /// plugin, such as the log, is only shown or hidden.
        /// </summary>
        void windowCheckbox_CheckStateChanged(object sender, EventArgs e)
        {
            var checkbox = (RadCheckBoxElement)sender;
            var dockWindow = checkbox.Tag as DockWindow;
            if (checkbox.IsChecked)
            {
                dockWindow.Show();
                dockWindow.EnsureVisible();
                foreach (var plugin in m_plugins)
                {
                    if (plugin.Enabled && plugin.Instance != null && plugin.SuccessInit && plugin.Windows.Contains(dockWindow))
                    {
                        plugin.Instance.ShowWindow(dockWindow);
                    }
                }
            }
            else
            {
                dockWindow.Hide();
                foreach (var plugin in m_plugins)
                {
                    if (plugin.Enabled && plugin.Instance != null && plugin.SuccessInit && plugin.Windows.Contains(dockWindow))
                    {
                        plugin.Instance.HideWindow(dockWindow);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the ribbon in step with the dock. The casts hold because FillWindowsGroup puts
        /// only button groups of checkboxes into this group.
        /// </summary>
        void radDock1_DockWindowClosed(object sender, DockWindowEventArgs e)
        {
            foreach (RadRibbonBarButtonGroup group in windowsRibbonBarGroup.Items)
            {
                foreach (RadCheckBoxElement checkbox in group.Items)
                {
                    if (checkbox.Tag == e.DockWindow)
                    {
                        checkbox.Checked = false;
                    }
                }
            }
        }

        void radDock1_DockWindowAdded(Object sender, DockWindowEventArgs e)
        {
        }

        /// <summary>
        /// Raised on every loop pass after all plugin updates, while the shared lock is held.
        /// </summary>
        public event Action Tick;

        /// <summary>
        /// EditorClose sets IsDone and checks it first, so its shutdown work runs at most once.
        /// </summary>
        private FixedLoop m_loop = new FixedLoop(null, null);

        /// <summary>
        /// Window messages are pumped only through Application.DoEvents in OnTick, so the form
        /// stays responsive only while the loop keeps calling it.
        /// </summary>
        public void Run()
        {
            m_loop.Run(OnTick);
        }

        void OnTick()
        {
            Application.DoEvents();
            foreach (var plugin in m_plugins)
            {
                if (plugin.Enabled && plugin.SuccessInit && plugin.Instance != null)
                {
                    using (m_editorTickLock.AcquireSharedUsing())
                    {
                        plugin.Instance.Update();
                    }
                }
            }

            using (m_editorTickLock.AcquireSharedUsing())
            {
                var tick = Tick;
                if (tick != null)
                    tick();
            }

            // In an automatic run with at least one plugin, after about 200 ticks the result file
            // is written once per plugin, each write replacing the last. The final content
            // therefore reflects the last plugin in list order: "true" if running, "false" if it
            // failed, and "invalid" if disabled.
            if (Args.Contains("IsAutomaticRun") && m_plugins != null && m_plugins.Count != 0)
            {
                if (m_testcounter++ > 200)
                {
                    foreach (var plugin in m_plugins)
                    {
                        if (plugin.Enabled)
                        {
                            if (plugin.SuccessInit && plugin.Instance != null)
                            {
                                File.WriteAllText("./AutomaticTestRun.test", "true");
                            }
                            else
                            {
                                File.WriteAllText("./AutomaticTestRun.test", "false");
                            }
                        }
                        else
                        {
                            File.WriteAllText("./AutomaticTestRun.test", "invalid");
                        }
                    }

                    // Closing the form raises FormClosing and, if no plugin cancels, FormClosed,
                    // which leads to EditorClose.
                    this.GetMainForm().Close();
                }
            }
        }

        private void VRageEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            EditorClose();
        }

        /// <summary>
        /// Every initialized plugin is asked, even after one has refused, because &amp;= evaluates
        /// its right side every time. A single false cancels the close.
        /// </summary>
        private void VRageEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool closingFlag = true;
            foreach (var plugin in m_plugins)
            {
                using (m_editorTickLock.AcquireExclusiveUsing())
                {
                    if (plugin.Instance != null && plugin.SuccessInit)
                        closingFlag &= plugin.Instance.Closing();
                }
            }
            e.Cancel = !closingFlag;
        }

        /// <summary>
        /// Layout and settings are saved before the plugins are disposed, so the plugin list and
        /// window states still reflect the session. Plugins are closed with refresh off because the
        /// ribbon is about to go away.
        /// </summary>
        private void EditorClose()
        {
            if (m_loop.IsDone)
                return;
            using (m_editorTickLock.AcquireExclusiveUsing())
            {
                radDock1.SaveToXml(LayoutPathUser);
                SaveEditorSettings();
            }

            foreach (var plugin in m_plugins)
            {
                using (m_editorTickLock.AcquireExclusiveUsing())
                {
                    ClosePlugin(plugin, false);
                }
            }
            m_plugins.Clear();

            if (m_gameDebugClient != null)
            {
                m_gameDebugClient.Dispose();
                m_gameDebugClient = null;
            }

            m_loop.IsDone = true;
        }

        /// <summary>
        /// Clearing Tag removes the window from the next FillWindowsGroup and stops close
        /// notifications to the disposed instance. Enabled and SuccessInit are left unchanged, so
        /// InitPlugin can start a new instance later.
        /// </summary>
        public void ClosePlugin(PluginInfo plugin, bool refresh = true)
        {
            if (plugin.Instance != null && plugin.SuccessInit)
            {
                foreach (var window in plugin.Windows)
                {
                    window.Hide();
                    window.Tag = null;
                }
                if (plugin.RibbonTabs != null)
                {
                    foreach (var tab in plugin.RibbonTabs)
                    {
                        radRibbonBar1.CommandTabs.Remove(tab);
                    }
                }
                plugin.Instance.Dispose();
                plugin.Instance = null;
            }

            if (refresh)
            {
                FillWindowsGroup();
            }
        }

        /// <summary>
        /// Each read has its own empty catch, so a corrupt or missing file leaves the earlier
        /// value. The null checks cover a deserializer that returns nothing. With no saved size,
        /// which is Size.Empty, the designer's centered start position is kept.
        /// </summary>
        private void LoadEditorSettings()
        {
            try
            {
                if (File.Exists(EditorSettingsPath))
                {
                    using (var stream = new FileStream(EditorSettingsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        m_editorSettings = (EditorSettings)m_editorSettingsSerializer.Deserialize(stream);
                    }
                }
            }
            catch { }
            try
            {
                if (File.Exists(EditorLayoutSettingsPath))
                {
                    using (var stream = new FileStream(EditorLayoutSettingsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        m_editorLayoutSettings = (EditorLayoutSettings)m_editorLayoutSettingsSerializer.Deserialize(stream);
                    }
                }
            }
            catch { }

            EditorSettings defaultSettings = null;
            try
            {
                if (File.Exists(EditorSettingsPathDefault))
                {
                    using (var stream = new FileStream(EditorSettingsPathDefault, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        defaultSettings = (EditorSettings)m_editorSettingsSerializer.Deserialize(stream);
                    }
                }
            }
            catch { }

            // A Locked default wins over the user's editor.xml, so the profile fixes the plugin
            // list and branding.
            if (defaultSettings != null && defaultSettings.Locked)
                m_editorSettings = defaultSettings;

            if (m_editorSettings == null)
                m_editorSettings = new EditorSettings();
            if (m_editorLayoutSettings == null)
                m_editorLayoutSettings = new EditorLayoutSettings();

            if (m_editorLayoutSettings.Maximized)
            {
                this.WindowState = FormWindowState.Maximized;
            }
            else if (m_editorLayoutSettings.FormSize != Size.Empty)
            {
                // A saved placement lying fully outside the virtual screen maximizes the form. For
                // example, with a screen spanning 0 to 1920, X = 2000 exceeds Right, and X = -900
                // with width 800 ends at -100, left of Left.
                if (m_editorLayoutSettings.FormLocation.X + m_editorLayoutSettings.FormSize.Width < SystemInformation.VirtualScreen.Left
                    || m_editorLayoutSettings.FormLocation.Y + m_editorLayoutSettings.FormSize.Height < SystemInformation.VirtualScreen.Top
                    || m_editorLayoutSettings.FormLocation.X > SystemInformation.VirtualScreen.Right
                    || m_editorLayoutSettings.FormLocation.Y > SystemInformation.VirtualScreen.Bottom)
                {
                    this.WindowState = FormWindowState.Maximized;
                }
                else
                {
                    this.StartPosition = FormStartPosition.Manual;
                    this.Size = m_editorLayoutSettings.FormSize;
                    this.Location = m_editorLayoutSettings.FormLocation;
                }
            }

            ChangeTheme(m_editorLayoutSettings.Theme);
        }

        /// <summary>
        /// When maximized, Size and Location are the maximized bounds, but Maximized = true makes
        /// LoadEditorSettings skip them. The layout write is not guarded, so an I/O error reaches
        /// the caller. The plugin list includes discovered but disabled entries, so they keep their
        /// saved state.
        /// </summary>
        public void SaveEditorSettings()
        {
            m_editorLayoutSettings.Maximized = this.WindowState == FormWindowState.Maximized;
            m_editorLayoutSettings.FormSize = this.Size;
            m_editorLayoutSettings.FormLocation = this.Location;

            using (TextWriter writer = new StreamWriter(EditorLayoutSettingsPathUser))
            {
                m_editorLayoutSettingsSerializer.Serialize(writer, m_editorLayoutSettings);
            }

            if (!m_editorSettings.Locked)
            {
                try
                {
                    List<PluginItem> pluginItems = new List<PluginItem>();
                    foreach (var plugin in m_plugins)
                    {
                        pluginItems.Add(new PluginItem() { FileName = plugin.FileName, Enabled = plugin.Enabled });
                    }

                    m_editorSettings.PluginItems = pluginItems.ToArray();

                    using (TextWriter writer = new StreamWriter(EditorSettingsPathUser))
                    {
                        m_editorSettingsSerializer.Serialize(writer, m_editorSettings);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Windows were given CloseAction Hide in InitPlugin, so closing only hides them. The
        /// owning plugin is found through the Tag.
        /// </summary>
        private void radDock1_DockWindowClosing(object sender, DockWindowCancelEventArgs e)
        {
            var plugin = e.NewWindow.Tag as IVRageEditorPlugin;
            if (plugin != null)
            {
                plugin.HideWindow(e.NewWindow);
            }
        }

        private void pluginsButton_Click(object sender, EventArgs e)
        {
            // The dialog receives the live list, so entries it changes are the ones saved on
            // close.
            var pluginsForm = new Plugins(this, m_plugins);
            pluginsForm.ShowDialog();
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            var settingsForm = new Settings(this, m_plugins);
            settingsForm.ShowDialog();
        }

        private void OnThemeButtonClick(object sender, EventArgs e)
        {
            // The gallery item's Text is the theme name, for example "Office2010Black". Storing it
            // in the layout settings restores it on the next start.
            RadGalleryItem clickedButton = sender as RadGalleryItem;
            ChangeTheme(clickedButton.Text);
        }

        private void ChangeTheme(string theme)
        {
            ThemeResolutionService.ApplicationThemeName = theme;
            m_editorLayoutSettings.Theme = theme;
        }

        /// <summary>
        /// A new snapshot on each read, holding only enabled entries with a non-null instance.
        /// SuccessInit is not checked.
        /// </summary>
        public PluginInfoDescriptor[] Plugins
        {
            get { return m_plugins.Where(x => x.Enabled && x.Instance != null).Select(x => new PluginInfoDescriptor() { Descriptor = x.Descriptor, Instance = x.Instance }).ToArray(); }
        }

        /// <summary>
        /// Walks the current order, appending each plugin and inserting any of its named
        /// requirements at the front. For example, with [A, B] where A requires B: A gives [A], B
        /// is inserted to give [B, A], and B is then already present. Names are matched against
        /// Descriptor.Name, and unknown names are ignored.
        /// </summary>
        private void SortPluginsByDependencies()
        {
            var newPlugins = new List<PluginInfo>();
            foreach (var plugin in m_plugins)
            {
                if (!newPlugins.Contains(plugin))
                    newPlugins.Add(plugin);

                if (plugin.Descriptor != null && plugin.Descriptor.RequiredPlugins != null)
                {
                    foreach (var requiredPluginName in plugin.Descriptor.RequiredPlugins)
                    {
                        var dependantPlugin = m_plugins.FirstOrDefault(x => x.Descriptor != null && x.Descriptor.Name == requiredPluginName);
                        if (dependantPlugin != null && !newPlugins.Contains(dependantPlugin))
                            newPlugins.Insert(0, dependantPlugin);
                    }
                }
            }
            m_plugins = newPlugins;
        }

        /// <summary>
        /// For each enabled plugin, looks for the requested simple name as a .dll and then an .exe
        /// in that plugin's folder, then asks the running instance. The first hit wins, and null
        /// lets resolution fail.
        /// </summary>
        public Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
        {
            foreach (var plugin in m_plugins)
            {
                if (plugin.Enabled)
                {
                    var assemblyName = (new AssemblyName(args.Name)).Name;

                    var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(plugin.FilePath), assemblyName + ".dll");
                    if (File.Exists(path))
                        return Assembly.LoadFile(path);

                    path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(plugin.FilePath), assemblyName + ".exe");
                    if (File.Exists(path))
                        return Assembly.LoadFile(path);

                    if (plugin.Instance != null)
                    {
                        var assembly = plugin.Instance.OnAssemblyResolve(sender, args);
                        if (assembly != null)
                            return assembly;
                    }
                }
            }
            return null;
        }

        public Form GetMainForm()
        {
            return this;
        }

        /// <summary>
        /// When true, OnKeyDown and OnKeyPress suppress auto-repeated key presses.
        /// </summary>
        bool IVRageEditor.PreventRepeatedKeyStrokes
        {
            get
            {
                return m_preventRepeatedKeyStrokes;
            }
            set
            {
                m_preventRepeatedKeyStrokes = value;
            }
        }

        /// <summary>
        /// Forwards to the form's own key events. The designer sets KeyPreview, so plugins
        /// subscribing here see keys before child controls do.
        /// </summary>
        event KeyEventHandler IVRageEditor.KeyDown
        {
            add { KeyDown += value; }
            remove { KeyDown -= value; }
        }

        event KeyEventHandler IVRageEditor.KeyUp
        {
            add { KeyUp += value; }
            remove { KeyUp -= value; }
        }

        event KeyPressEventHandler IVRageEditor.KeyPress
        {
            add { KeyPress += value; }
            remove { KeyPress -= value; }
        }

        /// <summary>
        /// Win32 values. Windows uses the low four bits of a system command's WParam internally,
        /// which is why WndProc masks with 0xFFF0.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MINIMIZE = 0xF020;

        private Keys m_lastPressedKey = Keys.None;
        private KeysConverter m_converter = new KeysConverter();
        private bool m_handled;
        private bool m_preventRepeatedKeyStrokes;
        private ILogManager m_logManager;
        private MyExtDebugClient m_gameDebugClient;
        /// <summary>
        /// Window state saved just before a minimize. Activated restores it.
        /// </summary>
        private FormWindowState _lastState;

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (m_preventRepeatedKeyStrokes)
            {
                // A key is a repeat when it matches the last KeyDown, because OnKeyUp resets the
                // last key. The range 48 to 110 in Keys values spans D0 through Decimal, covering
                // digit, letter and keypad keys. m_handled carries the decision on to the matching
                // KeyPress.
                m_handled = e.Handled = (m_lastPressedKey == e.KeyCode) && (e.KeyValue >= 48 && e.KeyValue <= 110);
                m_lastPressedKey = e.KeyCode;
            }
        }

        /// <summary>
        /// Resetting here means the next press of the same key counts as new.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            m_lastPressedKey = Keys.None;
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (m_preventRepeatedKeyStrokes)
                e.Handled = m_handled;
        }

        [SecurityPermission(SecurityAction.LinkDemand,
    Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_SYSCOMMAND:
                    {
                        // Masks off the low four bits so that the command compares equal to
                        // SC_MINIMIZE.
                        int command = m.WParam.ToInt32() & 0xfff0;
                        if (command == SC_MINIMIZE)
                        {
                            _lastState = WindowState;
                        }
                        break;
                    }
            }
            // The message still reaches the base form, so the minimize itself happens normally.
            base.WndProc(ref m);
        }

        private void VRageEditor_Activated(object sender, EventArgs e)
        {
            // Brings the window back to the state it had before minimizing, maximized or normal.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = _lastState;
            }
        }
    }
}
