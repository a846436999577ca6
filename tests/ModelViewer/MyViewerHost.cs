using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VRage.FileSystem;
using VRage.Game.Common;
using VRage.Utils;
using VRageEditor;
using VRageEditor.Managers.Logger;
using Xunit;

namespace VRage.Tests.ModelViewer
{
    using Plugin = global::ModelViewerPlugin.ModelViewerPlugin;

    /// <summary>
    /// Creates the model-viewer plug-in as the editor does (Activator.CreateInstance, Init, CreateWindows) in a shown
    /// form with a real RadDock and RadRibbonBar, and keeps what it logs. The profile and plug-in folders are under
    /// Folder; waits pump messages. Dispose closes as the editor does and puts back the engine log and file system
    /// that the viewer replaces and resets.
    /// </summary>
    sealed class MyViewerHost : IVRageEditor, ILogManager, IDisposable
    {
        readonly Form m_form = new Form { Width = 1200, Height = 900 };
        readonly RadDock m_dock = new RadDock { Dock = DockStyle.Fill };
        readonly RadRibbonBar m_ribbon = new RadRibbonBar();
        readonly List<RibbonTab> m_tabs;
        readonly List<DockWindow> m_windows;
        readonly MyLog m_log = MyLog.Default;
        readonly string m_contentPath = MyFileSystem.ContentPath, m_userDataPath = MyFileSystem.UserDataPath;
        public readonly string Folder;
        public readonly Plugin Plugin;
        public readonly List<KeyValuePair<LogSeverity, string>> Log = new List<KeyValuePair<LogSeverity, string>>();

        public MyViewerHost(string folder)
        {
            Folder = folder;
            var content = Path.Combine(PluginsPath, "ModelViewer", "Content");
            Directory.CreateDirectory(content);
            foreach (var image in Directory.GetFiles(Path.Combine(BinPath, "Content")))
                File.Copy(image, Path.Combine(content, Path.GetFileName(image)), true);
            m_form.Controls.Add(m_dock);
            m_form.Controls.Add(m_ribbon);
            m_form.Show();
            Plugin = (Plugin)Activator.CreateInstance(typeof(Plugin));
            Assert.True(Plugin.Init(this));
            Plugin.CreateWindows(m_dock, m_ribbon, out m_windows, out m_tabs);
        }

        public string UserPath { get { return Folder; } }
        public string ProfilePath { get { return Path.Combine(Folder, "Profile"); } }
        public string BinPath { get { return Path.GetDirectoryName(typeof(MyViewerHost).Assembly.Location); } }
        public string PluginsPath { get { return Path.Combine(Folder, "Plugins"); } }
        public string[] Args { get { return new string[0]; } }
        public ILogManager LogManager { get { return this; } }
        public PluginInfoDescriptor[] Plugins { get { return new PluginInfoDescriptor[0]; } }
        public Form GetMainForm() { return m_form; }
        public event Action Tick;
        public bool PreventRepeatedKeyStrokes { get; set; }
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;
        public event KeyEventHandler KeyUp;
        public MyExtDebugClient GameDebugClient { get { return null; } }

        public void AddLog(string message, LogSeverity logSeverity = LogSeverity.Info)
        {
            Log.Add(new KeyValuePair<LogSeverity, string>(logSeverity, message));
        }

        public void AddLog(string[] messages, LogSeverity logSeverity)
        {
            foreach (var message in messages)
                AddLog(message, logSeverity);
        }

        public string[] Logged(LogSeverity severity)
        {
            return Log.Where(x => x.Key == severity).Select(x => x.Value).ToArray();
        }

        /// <summary>The window of the plug-in hosting a form of type T.</summary>
        public T Window<T>() where T : Form
        {
            return m_windows.OfType<HostWindow>().Select(x => x.Content).OfType<T>().Single();
        }

        public void Click(string name)
        {
            Items(m_tabs).First(x => x.Name == name).PerformClick();
        }

        /// <summary>Pumps messages and draws a frame, as the editor's loop does.</summary>
        public void Frame()
        {
            Application.DoEvents();
            Plugin.Update();
        }

        /// <summary>Runs frames until the condition holds; fails after 30 s.</summary>
        public void Until(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Frame();
                Thread.Sleep(20);
            }
        }

        /// <summary>Raises a protected event method (OnDragDrop, OnKeyDown, ...) of a control, as user input does.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        public static T Control<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Runs the action on the next top-level form that shows, such as a modal dialog that a click opens.</summary>
        public static void OnNextForm(Action<Form> action)
        {
            var shown = Application.OpenForms.Cast<Form>().Where(x => x.Visible).ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.TopLevel && !shown.Contains(x));
                if (form == null)
                    return;
                timer.Dispose();
                action(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Answers the file or folder dialog that shows next as a user who picks the path and presses OK. Mono's dialog
        /// form holds its dialog object; a file dialog, as its Open button does, keeps its closing from cancelling
        /// (the button itself can hang when pressed from a test).
        /// </summary>
        public static void Choose(string path)
        {
            OnNextForm(form =>
            {
                var dialog = form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                if (dialog is FileDialog)
                {
                    ((FileDialog)dialog).FileName = path;
                    typeof(FileDialog).GetField("disable_form_closed_event", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, true);
                }
                else
                    ((FolderBrowserDialog)dialog).SelectedPath = path;
                form.DialogResult = DialogResult.OK;
            });
        }

        static IEnumerable<RadItem> Items(IEnumerable<RadItem> items)
        {
            return items.SelectMany(x => new[] { x }.Concat(Items(x.Items)));
        }

        public void Dispose()
        {
            Plugin.Dispose();
            m_form.Dispose();
            MyLog.Default = m_log;
            if (m_contentPath != null)
                MyFileSystem.Init(m_contentPath, m_userDataPath);
        }
    }
}
