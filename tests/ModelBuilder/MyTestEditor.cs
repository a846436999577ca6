/*
 * Hosts the model-builder plug-in in a plain form for tests and gives them handles into its
 * ribbon, windows and controls. The constructor prepares the plug-in's content folder, shows the
 * form, resets the static session events, then creates the plug-in and its windows. Later lookups
 * go through the tabs and windows that CreateWindows returns. Until and OnNextForm keep messages
 * flowing so that builds and modal dialogs can proceed while a test waits, and Dispose lets the
 * plug-in save before the form goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VRage.Game.Common;
using VRageEditor;
using VRageEditor.Managers.Logger;
using Xunit;

namespace VRage.Tests.ModelBuilder
{
    using ModelBuilderPlugin;

    /// <summary>
    /// Creates the model-builder plug-in as the editor does (Activator.CreateInstance, Init, CreateWindows) in a
    /// form with a real RadDock and RadRibbonBar. Profile and plug-in folders are under Folder; waits pump messages.
    /// </summary>
    sealed class MyTestEditor : IVRageEditor, IDisposable
    {
        readonly Form m_form = new Form();
        readonly RadDock m_dock = new RadDock { Dock = DockStyle.Fill };
        readonly RadRibbonBar m_ribbon = new RadRibbonBar();
        /// <summary>
        /// Filled by CreateWindows; Item searches these tabs.
        /// </summary>
        readonly List<RibbonTab> m_tabs;
        /// <summary>
        /// Filled by CreateWindows; Window searches these windows.
        /// </summary>
        readonly List<DockWindow> m_windows;
        public readonly string Folder;
        public readonly ModelBuilderPlugin Plugin;

        public MyTestEditor(string folder)
        {
            Folder = folder;
            var content = Path.Combine(PluginsPath, "ModelBuilder", "Content");
            Directory.CreateDirectory(content);
            // Copies every file in the Content folder beside the test assembly into the plug-in's
            // Content folder, overwriting copies left by earlier runs.
            foreach (var image in Directory.GetFiles(Path.Combine(BinPath, "Content")))
                File.Copy(image, Path.Combine(content, Path.GetFileName(image)), true);
            m_form.Controls.Add(m_dock);
            m_form.Controls.Add(m_ribbon);
            m_form.Show();
            // The sessions' change events are static; an editor process starts without handlers.
            BuilderSessionSettings.NameChanged = null;
            BuilderSessionSettings.ContentPathChanged = null;
            Plugin = (ModelBuilderPlugin)Activator.CreateInstance(typeof(ModelBuilderPlugin));
            // If Init does not succeed, the test fails here.
            Assert.True(Plugin.Init(this));
            Plugin.CreateWindows(m_dock, m_ribbon, out m_windows, out m_tabs);
        }

        public string UserPath { get { return Folder; } }
        public string ProfilePath { get { return Path.Combine(Folder, "Profile"); } }
        public string BinPath { get { return Path.GetDirectoryName(typeof(MyTestEditor).Assembly.Location); } }
        public string PluginsPath { get { return Path.Combine(Folder, "Plugins"); } }
        public string[] Args { get { return new string[0]; } }
        /// <summary>
        /// The plug-in gets no log manager, no plug-ins and no args, and the events below are never
        /// raised here.
        /// </summary>
        public ILogManager LogManager { get { return null; } }
        public PluginInfoDescriptor[] Plugins { get { return new PluginInfoDescriptor[0]; } }
        public Form GetMainForm() { return m_form; }
        public event Action Tick;
        public bool PreventRepeatedKeyStrokes { get; set; }
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;
        public event KeyEventHandler KeyUp;
        public MyExtDebugClient GameDebugClient { get { return null; } }

        public BuilderSessionSettings Session { get { return Plugin.CurrentBuilderSession; } }
        /// <summary>
        /// The session drop-down in the ribbon.
        /// </summary>
        public RadDropDownListElement SessionList { get { return (RadDropDownListElement)Item("radDropDownListElement1"); } }
        public string[] SessionNames { get { return SessionList.Items.Select(x => x.Text).ToArray(); } }
        public ModelBuilderWindow BuilderWindow { get { return Window<ModelBuilderWindow>(); } }
        /// <summary>
        /// Reads the log window's text as it is at the time of the call.
        /// </summary>
        public string Log { get { return Control<RichTextBox>(Window<LogWindow>(), "logTextBox").Text; } }

        public void Click(string name)
        {
            // Clicks the item as a user would; if the click opens a modal dialog, this call does
            // not return until that dialog closes, hence OnNextForm.
            Item(name).PerformClick();
        }

        /// <summary>The builder tree's node of a scene file.</summary>
        public RadTreeNode Node(string path)
        {
            // Searches the whole tree depth-first for the one node whose Tag equals the path;
            // Single throws if there is none or more than one.
            return Nodes(Control<RadTreeView>(BuilderWindow, "m_tree").Nodes).Single(x => path.Equals(x.Tag));
        }

        public T Window<T>() where T : Form
        {
            // Each docked window wraps a form as its Content, and exactly one must be of type T.
            return m_windows.Select(x => ((HostWindow)x).Content).OfType<T>().Single();
        }

        public static T Control<T>(Control parent, string name) where T : Control
        {
            // The search includes nested controls, and exactly one must match.
            return (T)parent.Controls.Find(name, true).Single();
        }

        RadItem Item(string name)
        {
            // Returns the first match in depth-first order over all tabs and their nested items.
            return Items(m_tabs).First(x => x.Name == name);
        }

        static IEnumerable<RadItem> Items(IEnumerable<RadItem> items)
        {
            // Each item comes before its children.
            return items.SelectMany(x => new[] { x }.Concat(Items(x.Items)));
        }

        static IEnumerable<RadTreeNode> Nodes(IEnumerable<RadTreeNode> nodes)
        {
            return nodes.SelectMany(x => new[] { x }.Concat(Nodes(x.Nodes)));
        }

        /// <summary>Pumps messages until the condition holds; fails after 30 s.</summary>
        public static void Until(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                // The check runs before each pump, so a condition that never holds fails after
                // about 30 seconds.
                Assert.True(DateTime.Now < end, "timed out");
                // Processing messages here lets the UI, and anything posted to it, run while the
                // test waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs the action on the next form that shows, such as a modal dialog a click opens.</summary>
        public static void OnNextForm(Action<Form> action)
        {
            // Forms already visible when this is called are ignored.
            var shown = Application.OpenForms.Cast<Form>().Where(x => x.Visible).ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            // A Windows Forms timer ticks on the UI thread, including inside a modal dialog's
            // message loop.
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && !shown.Contains(x));
                if (form == null)
                    return;
                // The timer is disposed before the action so the action runs only once, even if it
                // opens another form.
                timer.Dispose();
                action(form);
            };
            timer.Start();
        }

        /// <summary>Closes as the editor does: the plug-in saves its settings.</summary>
        public void Dispose()
        {
            // The plug-in is disposed first so it saves its settings before the form is disposed.
            Plugin.Dispose();
            m_form.Dispose();
        }
    }
}
