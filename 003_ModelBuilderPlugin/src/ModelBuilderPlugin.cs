/*
 * Loads build-session settings from settings.xml in the editor profile folder, keeps one selected
 * session, and shows it in a ribbon drop-down, a builder window and a settings window. Init must
 * run before CreateWindows, because the ribbon loads its images from the content path and the
 * drop-down is filled from the settings that Init prepares. The add, delete and select handlers
 * each change m_currentBuilderSession, refresh both windows and save the settings again. Build
 * runs the model builder on a separate thread, with command-line style arguments taken from the
 * current session. Dispose first takes settings back from the content analyzer and then saves.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using Telerik.WinControls.UI;
using VRageEditor;
using System.Xml.Serialization;
using System.Linq;
using Telerik.WinControls.UI.Docking;
using System.Diagnostics;
using System.Reflection;
using MwmBuilder;
using ModelBuilderPlugin;
using ModelBuilderPlugin.Diagnostics;

namespace ModelBuilderPlugin
{
    /// <summary>
    /// Editor plugin that owns the settings object and the current session, which every window and
    /// handler below reads.
    /// </summary>
    public class ModelBuilderPlugin : IVRageEditorPlugin, IDisposable
    {
        ModelBuilderWindow m_builderWindow;
        string m_contentPath;
        string m_userPath;
        /// <summary>
        /// Points at one element of m_modelBuilderSettings.Sessions, so edits made through it
        /// change what is saved.
        /// </summary>
        BuilderSessionSettings m_currentBuilderSession;
        /// <summary>
        /// Created in InitRibbon and null until then; its items carry the session objects in their
        /// Tag.
        /// </summary>
        RadDropDownListElement m_buildSessionsList;
        /// <summary>
        /// Replaced as a whole by DeserializeData and by the content analyzer in Dispose, so other
        /// code must not cache the old instance.
        /// </summary>
        ModelBuilderSettings m_modelBuilderSettings = new ModelBuilderSettings();
        XmlSerializer m_settingsSerializer = new XmlSerializer(typeof(ModelBuilderSettings));
        ModelBuilderSettingsWindow m_modelBuilderSettingsWindow;
        
        /// <summary>
        /// Starts from the loaded settings in Init and writes its part back into them in Dispose.
        /// </summary>
        ContentAnalyzer m_contentAnalyzer = new ContentAnalyzer();
        /// <summary>
        /// Nothing resets this flag, so once a read fails, no save happens for the rest of the
        /// plugin's life.
        /// </summary>
        bool m_settingsUnreadable;

        private LogWindow m_modelBuilderLogWindow;

        /// <summary>
        /// Created only when the log window exists, and handed to the builder in StartBuild.
        /// </summary>
        private WindowLogger m_windowLogger;

        /// <summary>
        /// Valid only after Init has set m_userPath.
        /// </summary>
        string DataSettingsPath { get { return Path.Combine(m_userPath, "settings.xml"); } }
        public string DataContentPath { get { return m_contentPath; } }

        public BuilderSessionSettings CurrentBuilderSession { get { return m_currentBuilderSession; } }

        /// <summary>
        /// Read-only content such as icons sits under the plugin folder, and per-user data sits
        /// under the editor profile. CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public bool Init(IVRageEditor editor)
        {
            m_contentPath = Path.Combine(editor.PluginsPath, "ModelBuilder", "Content");
            m_userPath = Path.Combine(editor.ProfilePath, "ModelBuilder");
            Directory.CreateDirectory(m_userPath);
            DeserializeData();
            m_contentAnalyzer.InitFromSettings(m_modelBuilderSettings);
            // Keeps the rule that at least one session exists, which Sessions[...] below and the
            // delete handler depend on.
            if (m_modelBuilderSettings.Sessions.Length == 0)
            {
                m_modelBuilderSettings.Sessions = new BuilderSessionSettings[] { new BuilderSessionSettings() };
                m_modelBuilderSettings.SelectedSession = 0;
            }
            // An index saved for a longer list is reset, e.g. 3 with two sessions becomes 0.
            if (m_modelBuilderSettings.SelectedSession >= m_modelBuilderSettings.Sessions.Length)
            {
                m_modelBuilderSettings.SelectedSession = 0;
            }
            m_currentBuilderSession = m_modelBuilderSettings.Sessions[m_modelBuilderSettings.SelectedSession];
            // Both events are subscribed through the type, so a change to any session instance
            // runs these handlers.
            BuilderSessionSettings.ContentPathChanged += OnSettingsContentPathChanged;
            BuilderSessionSettings.NameChanged += OnBuildSessionNameChanged;

            return true;
        }

        /// <summary>
        /// GetSettings takes the field by ref and may replace it, so the save must follow it.
        /// </summary>
        public void Dispose()
        {
            m_contentAnalyzer.GetSettings(ref m_modelBuilderSettings);
            SerializeData();
        }

        /// <summary>
        /// Any read or parse failure is swallowed, and the defaults from the field initializer stay
        /// in place; the file is then left as it is. The null check covers a file that deserializes
        /// to null.
        /// </summary>
        void DeserializeData()
        {
            try
            {
                if (File.Exists(DataSettingsPath))
                {
                    using (FileStream stream = new FileStream(DataSettingsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        m_modelBuilderSettings = (ModelBuilderSettings)m_settingsSerializer.Deserialize(stream);
                    }
                }
            }
            catch
            {
                m_settingsUnreadable = true;
            }
            if (m_modelBuilderSettings == null)
            {
                m_modelBuilderSettings = new ModelBuilderSettings();
            }
        }

        /// <summary>
        /// Overwrites settings.xml on every call, unless it could not be read, and write failures
        /// are silently ignored. It is called after each session change, so the file follows the
        /// UI state.
        /// </summary>
        void SerializeData()
        {
            if (m_settingsUnreadable)
                return;
            try
            {
                using (TextWriter writer = new StreamWriter(DataSettingsPath))
                {
                    m_settingsSerializer.Serialize(writer, m_modelBuilderSettings);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// outRibbonTabs stays null when there is no ribbon. The dock windows are created after the
        /// ribbon, and the drop-down is filled last.
        /// </summary>
        public void CreateWindows(RadDock dock, RadRibbonBar ribbon, out List<DockWindow> outWindows, out List<RibbonTab> outRibbonTabs)
        {
            outRibbonTabs = null;
            if (ribbon != null)
            {
                InitRibbon(ribbon, out outRibbonTabs);
            }
            var model_builder_window = PluginUtils.CreateDockWindow<ModelBuilderWindow>(dock, "ModelBuilder", "Model builder", ref m_builderWindow);
            var settings_window = PluginUtils.CreateDockWindow<ModelBuilderSettingsWindow>(dock, "ModelBuilderSettings", "Model builder settings", ref m_modelBuilderSettingsWindow);
            var log_window = PluginUtils.CreateDockWindow<LogWindow>(dock, "LogWindow", "Log", ref m_modelBuilderLogWindow);

            // The logger is only built when the log window was created.
            if (log_window != null)
            {
                m_windowLogger = new WindowLogger(m_modelBuilderLogWindow);
            }

            // Replaces the placeholder items that InitRibbon put in the drop-down with the real
            // sessions, and selects the current one.
            UpdateBuildSessionList();

            outWindows = new List<DockWindow> { model_builder_window, settings_window, log_window };
        }

        public bool Closing()
        {
            return true;
        }

        /// <summary>
        /// Called after the current session changes. It gives this plugin to the builder window's
        /// Init again, and shows the new session object in the property window.
        /// </summary>
        void UpdateSessionData()
        {
            m_builderWindow.Init(this);
            m_modelBuilderSettingsWindow.ShowObject(m_currentBuilderSession);
        }

        /// <summary>
        /// Items are added in array order, so a drop-down index equals an index in Sessions. The
        /// selection is found by comparing each Tag with the current session object; if none
        /// matches, nothing is selected.
        /// </summary>
        void UpdateBuildSessionList()
        {
            m_buildSessionsList.Items.Clear();
            foreach (var item in m_modelBuilderSettings.Sessions)
            {
                var listItem = new RadListDataItem();
                listItem.Text = item.Name;
                listItem.Tag = item;
                m_buildSessionsList.Items.Add(listItem);
            }
            m_buildSessionsList.SelectedItem = m_buildSessionsList.Items.FirstOrDefault(x => x.Tag == m_currentBuilderSession);
        }

        /// <summary>
        /// Reuses a tab named "builderRibbonTab" if the ribbon already has one, otherwise adds it,
        /// then appends three groups: session list with Add/Delete, Build and Check outdated;
        /// Examine; Check Content.
        /// </summary>
        void InitRibbon(RadRibbonBar ribbon, out List<RibbonTab> outRibbonTabs)
        {
            RibbonTab builderTab = ribbon.CommandTabs["builderRibbonTab"] as RibbonTab;
            if (builderTab == null)
            {
                builderTab = new RibbonTab();
                builderTab.Name = "builderRibbonTab";
                builderTab.Text = "Builder";
                builderTab.Visibility = Telerik.WinControls.ElementVisibility.Visible;
                ribbon.CommandTabs.AddRange(new Telerik.WinControls.RadItem[] { builderTab });
            }

            m_buildSessionsList = new Telerik.WinControls.UI.RadDropDownListElement();
            m_buildSessionsList.ArrowButtonMinWidth = 17;
            m_buildSessionsList.AutoCompleteAppend = null;
            m_buildSessionsList.AutoCompleteDataSource = null;
            m_buildSessionsList.AutoCompleteDisplayMember = null;
            m_buildSessionsList.AutoCompleteSuggest = null;
            m_buildSessionsList.AutoCompleteValueMember = null;
            m_buildSessionsList.DefaultItemsCountInDropDown = 6;
            m_buildSessionsList.DefaultValue = null;
            m_buildSessionsList.DisplayMember = "";
            m_buildSessionsList.DropDownAnimationEasing = Telerik.WinControls.RadEasingType.InQuad;
            m_buildSessionsList.DropDownAnimationEnabled = true;
            m_buildSessionsList.EditableElementText = "";
            m_buildSessionsList.Focusable = true;
            m_buildSessionsList.ItemHeight = 18;
            m_buildSessionsList.SelectedIndexChanged += m_buildSessionsList_SelectedIndexChanged;
            // Placeholder items; UpdateBuildSessionList clears them when CreateWindows fills the
            // list.
            Telerik.WinControls.UI.RadListDataItem dropDownListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
            dropDownListDataItem1.Text = "ListItem 1";
            dropDownListDataItem1.TextWrap = true;
            Telerik.WinControls.UI.RadListDataItem dropDownListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
            dropDownListDataItem2.Text = "ListItem 2";
            dropDownListDataItem2.TextWrap = true;
            Telerik.WinControls.UI.RadListDataItem dropDownListDataItem3 = new Telerik.WinControls.UI.RadListDataItem();
            dropDownListDataItem3.Text = "ListItem 3";
            Telerik.WinControls.UI.RadListDataItem dropDownListDataItem4 = new Telerik.WinControls.UI.RadListDataItem();
            dropDownListDataItem3.TextWrap = true;
            dropDownListDataItem4.Text = "ListItem 4";
            dropDownListDataItem4.TextWrap = true;
            Telerik.WinControls.UI.RadListDataItem dropDownListDataItem5 = new Telerik.WinControls.UI.RadListDataItem();
            dropDownListDataItem5.Text = "ListItem 5";
            dropDownListDataItem5.TextWrap = true;
            m_buildSessionsList.Items.Add(dropDownListDataItem1);
            m_buildSessionsList.Items.Add(dropDownListDataItem2);
            m_buildSessionsList.Items.Add(dropDownListDataItem3);
            m_buildSessionsList.Items.Add(dropDownListDataItem4);
            m_buildSessionsList.Items.Add(dropDownListDataItem5);
            m_buildSessionsList.Name = "radDropDownListElement1";
            m_buildSessionsList.NullValue = null;
            m_buildSessionsList.OwnerOffset = 0;
            m_buildSessionsList.ShowImageInEditorArea = true;
            m_buildSessionsList.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;


            RadButtonElement addSessionButton = new RadButtonElement();
            addSessionButton.AccessibleDescription = "Add session";
            addSessionButton.AccessibleName = "Add session";
            addSessionButton.Name = "radButtonElement4";
            addSessionButton.Text = "Add";
            addSessionButton.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            addSessionButton.Click += addSessionButton_Click;

            RadButtonElement deleteSessionButton = new RadButtonElement();
            deleteSessionButton.AccessibleDescription = "Delete session";
            deleteSessionButton.AccessibleName = "Delete session";
            deleteSessionButton.Name = "radButtonElement5";
            deleteSessionButton.Text = "Delete";
            deleteSessionButton.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            deleteSessionButton.Click += deleteSessionButton_Click;

            // An empty group placed between the drop-down and the Add/Delete group in the vertical
            // stack.
            RadRibbonBarButtonGroup radRibbonBarButtonGroup28 = new RadRibbonBarButtonGroup();
            radRibbonBarButtonGroup28.Name = "buildSessionListButtonsGroup0";
            radRibbonBarButtonGroup28.Visibility = Telerik.WinControls.ElementVisibility.Visible;

            RadRibbonBarButtonGroup radRibbonBarButtonGroup29 = new RadRibbonBarButtonGroup();
            radRibbonBarButtonGroup29.Items.AddRange(new Telerik.WinControls.RadItem[] { addSessionButton, deleteSessionButton });
            radRibbonBarButtonGroup29.Name = "buildSessionListButtonsGroup";
            radRibbonBarButtonGroup29.Visibility = Telerik.WinControls.ElementVisibility.Visible;

            RadRibbonBarButtonGroup radRibbonBarButtonGroup30 = new RadRibbonBarButtonGroup();
            radRibbonBarButtonGroup30.Items.AddRange(new Telerik.WinControls.RadItem[] { m_buildSessionsList, radRibbonBarButtonGroup28, radRibbonBarButtonGroup29 });
            radRibbonBarButtonGroup30.Name = "buildSessionListGroup";
            radRibbonBarButtonGroup30.Orientation = Orientation.Vertical;
            radRibbonBarButtonGroup30.Visibility = Telerik.WinControls.ElementVisibility.Visible;

            RadButtonElement radButtonElement31 = new RadButtonElement();
            radButtonElement31.AccessibleDescription = "Build";
            radButtonElement31.AccessibleName = "Build";
            radButtonElement31.Name = "buildButton";
            radButtonElement31.Text = "Build";
            // Image.FromFile throws when the file is absent, so a missing build.png or examine.png
            // stops the ribbon from being built.
            radButtonElement31.Image = Image.FromFile(Path.Combine(m_contentPath, "build.png"));
            radButtonElement31.ImageAlignment = ContentAlignment.MiddleCenter;
            radButtonElement31.TextAlignment = ContentAlignment.BottomCenter;
            radButtonElement31.TextImageRelation = TextImageRelation.ImageAboveText;
            radButtonElement31.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            radButtonElement31.Click += buildButton_Click;

            var rebuildButton = new RadButtonElement();
            rebuildButton.AccessibleDescription = "AutoRebuild";
            rebuildButton.AccessibleName = "AutoRebuild";
            rebuildButton.Name = "rebuildButton";
            rebuildButton.Text = "Check outdated";
            rebuildButton.Image = Image.FromFile(Path.Combine(m_contentPath, "build.png"));
            rebuildButton.ImageAlignment = ContentAlignment.MiddleCenter;
            rebuildButton.TextAlignment = ContentAlignment.BottomCenter;
            rebuildButton.TextImageRelation = TextImageRelation.ImageAboveText;
            rebuildButton.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            rebuildButton.Click += autoRebuildButton_Click;

            RadRibbonBarGroup builderGroup = new RadRibbonBarGroup();
            builderGroup.Items.AddRange(new Telerik.WinControls.RadItem[] { radRibbonBarButtonGroup30, radButtonElement31, rebuildButton });
            builderGroup.Margin = new System.Windows.Forms.Padding(0);
            builderGroup.MaxSize = new System.Drawing.Size(0, 0);
            builderGroup.MinSize = new System.Drawing.Size(0, 0);
            builderGroup.Name = "buildSessionGroup";
            builderGroup.Text = "Build session";
            builderGroup.Visibility = Telerik.WinControls.ElementVisibility.Visible;


            RadButtonElement examineButton = new RadButtonElement();
            examineButton.Name = "examineModelButton";
            examineButton.Text = "Examine";
            examineButton.Image = Image.FromFile(Path.Combine(m_contentPath, "examine.png"));
            examineButton.ImageAlignment = ContentAlignment.MiddleCenter;
            examineButton.TextAlignment = ContentAlignment.BottomCenter;
            examineButton.TextImageRelation = TextImageRelation.ImageAboveText;
            examineButton.Click += examineButton_Click;

            RadRibbonBarGroup modelGroup = new RadRibbonBarGroup();
            modelGroup.Items.AddRange(new Telerik.WinControls.RadItem[] { examineButton });
            modelGroup.Margin = new System.Windows.Forms.Padding(0);
            modelGroup.MaxSize = new System.Drawing.Size(0, 0);
            modelGroup.MinSize = new System.Drawing.Size(0, 0);
            modelGroup.Name = "modelGroup";
            modelGroup.Text = "Model";
            modelGroup.Visibility = Telerik.WinControls.ElementVisibility.Visible;

            RadButtonElement openContentInDiagnostics = new RadButtonElement();
            openContentInDiagnostics.Name = "checkContentButton";
            openContentInDiagnostics.Text = "Check Content";
            openContentInDiagnostics.ToolTipText = "Allows to compare two locations for bleblebe TODO";
            openContentInDiagnostics.Image = Image.FromFile(Path.Combine(m_contentPath, "examine.png"));
            openContentInDiagnostics.ImageAlignment = ContentAlignment.MiddleCenter;
            openContentInDiagnostics.TextAlignment = ContentAlignment.BottomCenter;
            openContentInDiagnostics.TextImageRelation = TextImageRelation.ImageAboveText;
            openContentInDiagnostics.Click += OnCheckContentBtn;

            RadRibbonBarGroup diagnosticsGroup = new RadRibbonBarGroup();
            diagnosticsGroup.Items.AddRange(new Telerik.WinControls.RadItem[] { openContentInDiagnostics });
            diagnosticsGroup.Margin = new System.Windows.Forms.Padding(0);
            diagnosticsGroup.MaxSize = new System.Drawing.Size(0, 0);
            diagnosticsGroup.MinSize = new System.Drawing.Size(0, 0);
            diagnosticsGroup.Name = "diagGroup";
            diagnosticsGroup.Text = "Diagnostics";
            diagnosticsGroup.Visibility = Telerik.WinControls.ElementVisibility.Visible;

            builderTab.Items.AddRange(new Telerik.WinControls.RadItem[] { builderGroup, modelGroup, diagnosticsGroup });
            // The tab is returned whether it was found or newly created.
            outRibbonTabs = new List<RibbonTab> { builderTab };
        }

        /// <summary>
        /// Opens the content analyzer as a dialog; its settings reach the save file in Dispose.
        /// </summary>
        private void OnCheckContentBtn(object sender, EventArgs e)
        {
            m_contentAnalyzer.ShowDialog();
        }

        /// <summary>
        /// Lists a scene file when its .mwm output does not exist, or when IsModelActual judges the
        /// output out of date.
        /// </summary>
        private void autoRebuildButton_Click(object sender, EventArgs e)
        {
            var window = new OutdatedModelsWindow(m_builderWindow);
            foreach(var fbxPath in m_builderWindow.getAllFbxNodes())
            {
                // Cuts the session content root off the file's directory by character count, so
                // every scene file returned must sit under ContentPath; a shorter directory makes
                // Remove throw. For content "C:\Art" and "C:\Art\Ships\hull.fbx" this leaves
                // "\Ships", whose leading separator is trimmed in the output path below.
                var relPath = Path.GetDirectoryName(fbxPath).Remove(0, m_currentBuilderSession.ContentPath.Length);
                // The output mirrors the source tree under OutputPath with the .mwm extension,
                // e.g. "D:\Out\Ships\hull.mwm".
                var mwmPath = Path.Combine(m_currentBuilderSession.OutputPath ?? "", relPath.TrimStart(Path.DirectorySeparatorChar), Path.GetFileNameWithoutExtension(fbxPath) + ".mwm");
                if (File.Exists(mwmPath))
                {
                    // The .hkt and .xml files sit next to the scene file with the same base name,
                    // e.g. "hull.hkt" and "hull.xml" for "hull.fbx".
                    if(!VRageRender.Import.ModelAutoRebuild.IsModelActual(mwmPath, fbxPath,
                        Path.ChangeExtension(fbxPath, ".hkt"),
                        Path.ChangeExtension(fbxPath, ".xml"))){
                        window.addModel(fbxPath);
                    }
                }else
                {
                    window.addModel(fbxPath);
                }
            }
            // Show is modeless, so the editor stays usable while the list is open.
            window.Show();
        }

        /// <summary>
        /// SelectedItem is null while the list is being cleared, so that case is ignored. Because
        /// the list follows array order, SelectedIndex can be saved directly as the session index.
        /// </summary>
        void m_buildSessionsList_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            if (m_buildSessionsList.SelectedItem != null)
            {
                var session = (BuilderSessionSettings)m_buildSessionsList.SelectedItem.Tag;
                m_currentBuilderSession = session;
                m_modelBuilderSettings.SelectedSession = m_buildSessionsList.SelectedIndex;
                UpdateSessionData();
                SerializeData();
            }
        }

        /// <summary>
        /// The name uses the item count before the new session is added, e.g. two existing sessions
        /// give "Session 2".
        /// </summary>
        void addSessionButton_Click(object sender, EventArgs e)
        {
            var session = new BuilderSessionSettings();
            session.Name = "Session " + m_buildSessionsList.Items.Count;
            // Arrays have a fixed size, so the array is copied to a list, grown and copied back.
            var newSessions = m_modelBuilderSettings.Sessions.ToList();
            newSessions.Add(session);
            m_modelBuilderSettings.Sessions = newSessions.ToArray();
            // Set before the list is rebuilt, so UpdateBuildSessionList selects the new session.
            m_currentBuilderSession = session;
            UpdateBuildSessionList();
            UpdateSessionData();
            SerializeData();
        }

        /// <summary>
        /// The count check comes first, so the question is only asked when more than one session
        /// exists, and at least one session always remains.
        /// </summary>
        void deleteSessionButton_Click(object sender, EventArgs e)
        {
            if (m_modelBuilderSettings.Sessions.Length > 1
                && MessageBox.Show("Are you sure to delete session " + m_currentBuilderSession.Name + "?", "Delete session", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                var newSessions = m_modelBuilderSettings.Sessions.ToList();
                newSessions.Remove(m_currentBuilderSession);
                m_modelBuilderSettings.Sessions = newSessions.ToArray();
                // After a delete, the first remaining session becomes the current one.
                m_currentBuilderSession = m_modelBuilderSettings.Sessions[0];
                UpdateBuildSessionList();
                UpdateSessionData();
                SerializeData();
            }
        }

        public void AcquireControl()
        {

        }

        public void ReleaseControl()
        {

        }

        public void ShowWindow(DockWindow window)
        {

        }

        public void HideWindow(DockWindow window)
        {

        }

        /// <summary>
        /// The editor gets only the tool part of the settings, which is the object
        /// examineButton_Click reads the viewer path from.
        /// </summary>
        public object Settings
        {
            get
            {
                return m_modelBuilderSettings.ToolSettings;
            }
        }

        public string EditorCaptionPostfix
        {
            get { return ""; }
        }

        /// <summary>
        /// The size argument is not used; each call loads icon32.png from disk into a new Image.
        /// </summary>
        public Image GetIcon(int size)
        {
            return Image.FromFile(Path.Combine(DataContentPath, "icon32.png"));
        }

        public void Update()
        {

        }

        
        /// <summary>
        /// The log is cleared on the UI thread, then the build runs on its own thread so the editor
        /// stays responsive; StartBuild reads m_currentBuilderSession from that thread.
        /// </summary>
        private void buildButton_Click(object sender, EventArgs e)
        {
            m_modelBuilderLogWindow.Clear();
            Thread buildProcess = new Thread(StartBuild);
            buildProcess.Start();
        }

        /// <summary>
        /// Each option is first written as a quoted token with a trailing space, like a command
        /// line. Only options the session enables are added, and /t is added only for more than one
        /// thread. The tokens are then unwrapped and passed as separate arguments to
        /// ProgramContext.Work, which runs the build on this thread.
        /// </summary>
        void StartBuild()
        {
            List<string> arguments = new List<string>();
            arguments.Add("\"/o:" + m_currentBuilderSession.OutputPath + "\" ");
            arguments.Add("\"/c:" + m_currentBuilderSession.ContentPath + "\" ");
            arguments.Add("\"/l:models.log\" ");
            arguments.Add("\"/a\" ");
            
            if (m_currentBuilderSession.ExportXml)
            {
                arguments.Add("\"/e\" ");
            }

            if (m_currentBuilderSession.ThreadsCount > 1)
            {
                // The space after "/t:" is inside the quotes, so it survives the trimming below:
                // "\"/t: 4\" " ends up as "/t: 4".
                arguments.Add("\"/t: " + m_currentBuilderSession.ThreadsCount + "\" ");
            }

            if (m_currentBuilderSession.PauseAfterBuild)
            {
                arguments.Add("\"/p\" ");
            }

            if (m_currentBuilderSession.ForceRebuild)
            {
                arguments.Add("\"/f\" ");
            }
            
            if (m_currentBuilderSession.CheckOpenBoundaries)
            {
                arguments.Add("\"/checkOpenBoundaries\" ");
            }

            string selected = "";
            // Joins the selected files with ';', e.g. "a.fbx" and "b.fbx" give "a.fbx;b.fbx;", and
            // the trailing separator is then removed. With no files, no /s option is added.
            foreach (var sel in m_currentBuilderSession.Files)
            {
                selected += sel + ";";
            }
            if (selected.EndsWith(";"))
                selected = selected.Remove(selected.Length-1);

            if (!String.IsNullOrEmpty(selected))
            {
                arguments.Add("\"/s:" + selected + "\" ");
            }

            // Six distances, each followed by a space, e.g. "10 20 30 40 50 60 ".
            string lodInfo = "";
            lodInfo += (m_currentBuilderSession.LOD1Distance + " ");
            lodInfo += (m_currentBuilderSession.LOD2Distance + " ");
            lodInfo += (m_currentBuilderSession.LOD3Distance + " ");
            lodInfo += (m_currentBuilderSession.LOD4Distance + " ");
            lodInfo += (m_currentBuilderSession.LOD5Distance + " ");
            lodInfo += (m_currentBuilderSession.LOD6Distance + " ");

            // /do is used when the session overrides LODs, otherwise /d, with the same distance
            // string.
            if (m_currentBuilderSession.OverrideLODs)
            {
                arguments.Add("\"/do:" + lodInfo + "\" ");
            }
            else
            {
                arguments.Add("\"/d:" + lodInfo + "\" ");
            }


            string argString = string.Join("", arguments.ToArray());

            ProgramContext context = new ProgramContext();
            var argumentsArray = arguments.ToArray();
            arguments.Clear();
            // Trims spaces first and then quotes, e.g. "\"/o:D:\\Out\" " becomes "/o:D:\Out". A
            // space inside the quotes stays, so the LOD value keeps its trailing space: "/d:10 20
            // 30 40 50 60 ".
            foreach (var v in argumentsArray)
            {
                arguments.Add(v.Trim(' ').Trim('"'));
            }

            context.Work(arguments.ToArray(), m_windowLogger);
        }

        /// <summary>
        /// The viewer path comes from the tool settings; if that file is missing, the user is told
        /// and nothing starts.
        /// </summary>
        private void examineButton_Click(object sender, EventArgs e)
        {   
            if (!File.Exists(m_modelBuilderSettings.ToolSettings.FBXSceneTreeView))
            {
                MessageBox.Show("FBXSceneTreeView.exe not found or not exists!", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Uses the path selected in the builder window, or else the drop-down's text, and
            // starts nothing when both are empty.
            string examineObjectPath = m_builderWindow.SelectedPath;
            if (string.IsNullOrEmpty(examineObjectPath))
                examineObjectPath = m_buildSessionsList.SelectedText;
            if (!string.IsNullOrEmpty(examineObjectPath))
            {
                // The path is wrapped in quotes so a path with spaces reaches the viewer as one
                // argument.
                Process.Start(m_modelBuilderSettings.ToolSettings.FBXSceneTreeView, "\"" + examineObjectPath + "\"");
            }
        }

        /// <summary>
        /// Runs for a content-path change on any session; the builder window is set up again and
        /// the settings are saved.
        /// </summary>
        private void OnSettingsContentPathChanged()
        {
            m_builderWindow.Init(this);
            SerializeData();
        }

        /// <summary>
        /// Renames the selected drop-down item, which is taken to be the current session's item,
        /// and then saves.
        /// </summary>
        private void OnBuildSessionNameChanged()
        {
            m_buildSessionsList.SelectedItem.Text = m_currentBuilderSession.Name;
            SerializeData();
        }

        /// <summary>
        /// Returning null means this plugin resolves no assemblies.
        /// </summary>
        public Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return null;
        }
    }
}
