using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Graph;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VRage.Game.Common;
using VRageEditor;
using VRageEditor.Managers.Logger;

namespace VRage.Tests.VisualScripting
{
    /// <summary>
    /// The editor side of the plug-in contract: a real dock and ribbon, user and plug-in folders of
    /// the test's own under a temp root, a log that keeps its lines. The plug-in's Content and
    /// Templates, copied beside the test assembly with it, go to Plugins/VisualScripting.
    /// </summary>
    public class TestEditor : IVRageEditor, ILogManager
    {
        public readonly string Root;
        public readonly List<string> Lines = new List<string>();
        public readonly RadDock Dock = new RadDock { Dock = DockStyle.Fill };
        public readonly RadRibbonBar Ribbon = new RadRibbonBar { Dock = DockStyle.Top };
        public readonly Form Form = new Form { Size = new Size(1200, 800) };

        /// <summary>
        /// A new editor, in the folders of an earlier one when given.
        /// </summary>
        public TestEditor(TestEditor previous = null)
        {
            Root = previous?.Root ?? Path.Combine(Path.GetTempPath(), "vs-tests-" + Guid.NewGuid().ToString("N"));
            // Each test starts with a new script handler, as a new editor process would.
            typeof(global::VisualScriptingPlugin.Nodes.MyInteractionHandler).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Directory.CreateDirectory(UserPath);
            Directory.CreateDirectory(ContentPath);
            foreach (var file in Directory.GetFiles(Path.Combine(BinPath, "Content")).Concat(Directory.GetFiles(Path.Combine(BinPath, "Templates"), "*", SearchOption.AllDirectories)))
            {
                string target = Path.Combine(PluginsPath, "VisualScripting", file.Substring(BinPath.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            Form.Controls.Add(Dock);
            Form.Controls.Add(Ribbon);
            Form.Show();
        }

        public string ContentPath => Path.Combine(Root, "GameContent");
        public string ModsPath => VRage.FileSystem.MyFileSystem.ModsPath;
        public string UserPath => Path.Combine(Root, "VRageEditor");
        public string ProfilePath => UserPath;
        public string BinPath => Path.GetDirectoryName(typeof(TestEditor).Assembly.Location);
        public string PluginsPath => Path.Combine(Root, "Plugins");
        public string[] Args => new string[0];
        public ILogManager LogManager => this;
        public PluginInfoDescriptor[] Plugins => new PluginInfoDescriptor[0];
        public Form GetMainForm() => Form;
        public event Action Tick;
        public bool PreventRepeatedKeyStrokes { get; set; }
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;
        public event KeyEventHandler KeyUp;
        public MyExtDebugClient GameDebugClient => null;

        public void AddLog(string message, LogSeverity logSeverity = LogSeverity.Info) => Lines.Add(logSeverity + ": " + message);
        public void AddLog(string[] messages, LogSeverity logSeverity) => Array.ForEach(messages, m => AddLog(m, logSeverity));

        public void PressKey(Keys keys) => KeyDown?.Invoke(Form, new KeyEventArgs(keys));

        /// <summary>
        /// Starts the plug-in as the editor does; a content path is set up first unless told not to.
        /// </summary>
        public global::VisualScriptingPlugin.VisualScriptingPlugin StartPlugin(bool withSettings = true)
        {
            if (withSettings)
                File.WriteAllText(Path.Combine(UserPath, "vs_settings.xml"), "<VisualScriptingPluginSettings><GameContentPath>" + ContentPath + "</GameContentPath></VisualScriptingPluginSettings>");
            var plugin = (global::VisualScriptingPlugin.VisualScriptingPlugin)Activator.CreateInstance(typeof(global::VisualScriptingPlugin.VisualScriptingPlugin));
            plugin.Init(this);
            plugin.CreateWindows(Dock, Ribbon, out Windows, out Tabs);
            return plugin;
        }

        public List<DockWindow> Windows;
        public List<RibbonTab> Tabs;

        public RadButtonElement Button(string text) => Tabs[0].Items.OfType<RadRibbonBarGroup>().SelectMany(g => g.Items).OfType<RadButtonElement>().First(b => b.Text == text);

        public T Content<T>() where T : Control => Dock.DockWindows.OfType<HostWindow>().Select(w => w.Content).OfType<T>().FirstOrDefault();

        public void Close(bool keepFiles = false)
        {
            Form.Dispose();
            if (!keepFiles)
                Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Runs the tests' WinForms work on one thread, and answers the modal dialogs they open: each
    /// expected dialog gets its answer, any other is cancelled and fails the test.
    /// </summary>
    public static class Ui
    {
        private static readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private static readonly Queue<Func<Form, bool>> m_answers = new Queue<Func<Form, bool>>();
        private static readonly List<string> m_unexpected = new List<string>();
        private static System.Windows.Forms.Timer m_timer;

        static Ui()
        {
            var thread = new Thread(() => { foreach (var action in m_queue.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action test)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                m_queue.Add(() =>
                {
                    m_answers.Clear();
                    m_unexpected.Clear();
                    m_closing = null;
                    if (m_timer == null)
                    {
                        m_timer = new System.Windows.Forms.Timer { Interval = 50 };
                        m_timer.Tick += Answer;
                    }
                    m_timer.Start();
                    try { test(); }
                    catch (Exception e) { error = e; }
                    m_timer.Stop();
                    if (error == null && (m_unexpected.Count > 0 || m_answers.Count > 0))
                        error = new Exception("Dialogs not as expected: " + string.Join("; ", m_unexpected) + " unanswered: " + m_answers.Count);
                    done.Set();
                });
                if (!done.Wait(TimeSpan.FromMinutes(2)))
                    throw new TimeoutException("The UI work did not finish.");
            }
            if (error != null)
                throw new Exception("UI test failed", error);
        }

        /// <summary>
        /// The next modal dialog of this type is answered: the action fills it, then it closes
        /// with the result.
        /// </summary>
        public static void Expect<T>(DialogResult result, Action<T> fill = null) where T : Form
        {
            Expect(form => form is T, form => fill?.Invoke((T)form), result);
        }

        /// <summary>
        /// The next message box is answered with the result.
        /// </summary>
        public static void ExpectMessage(DialogResult result) => Expect(form => form.GetType().Name == "MessageBoxForm", null, result);

        /// <summary>
        /// The file dialog, its FileName set, is answered with Open.
        /// </summary>
        public static void ExpectFileDialog(FileDialog dialog) => m_answers.Enqueue(form =>
        {
            typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
            return true;
        });

        /// <summary>
        /// The next file dialog, made by the code under test, gets the full path typed in and is
        /// answered with Open (or Save) once this tick is over, so that a message it shows is answered
        /// (as unexpected) too. The dialog is moved to the root folder first, since it refuses to
        /// close in a folder that does not exist (its first folder can be one), and showing a folder
        /// of images starts thumbnails that can hang its closing.
        /// </summary>
        public static void ExpectFile(string path) => m_answers.Enqueue(form =>
        {
            if (!(form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) is FileDialog dialog))
                return false;
            var view = typeof(FileDialog).GetField("mwfFileView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
            view.GetType().GetMethod("ChangeDirectory", new[] { typeof(object), typeof(string) }).Invoke(view, new object[] { null, Path.GetPathRoot(path) });
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = path;
            form.BeginInvoke((Action)(() => typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty })));
            return true;
        });

        /// <summary>
        /// The next folder dialog is answered with OK and the folder.
        /// </summary>
        public static void ExpectFolder(string path) => Expect(form => form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) is FolderBrowserDialog,
            form => typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form), path), DialogResult.OK);

        private static void Expect(Func<Form, bool> isIt, Action<Form> fill, DialogResult result)
        {
            m_answers.Enqueue(form =>
            {
                if (!isIt(form))
                    return false;
                fill?.Invoke(form);
                form.GetType().GetField("dialog_result", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(form, result);
                form.DialogResult = result;
                return true;
            });
        }

        private static Form m_closing;

        private static void Answer(object sender, EventArgs e)
        {
            var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null || form == m_closing)
                return;
            m_closing = form;
            EventHandler closed = null;
            closed = (o, a) => { if (!form.Visible) { m_closing = null; form.VisibleChanged -= closed; } };
            form.VisibleChanged += closed;
            if (m_answers.Count > 0 && m_answers.Peek()(form))
            {
                m_answers.Dequeue();
                return;
            }
            m_unexpected.Add(form.GetType().Name + " \"" + form.Text + "\"");
            form.DialogResult = DialogResult.Cancel;
        }
    }

    public static class Reflect
    {
        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static void Set(object owner, string name, object value) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);

        public static object Call(object owner, string name, params object[] args) => owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
    }

    /// <summary>
    /// Mouse work on a graph control, at the places its layout gives to nodes, items and connectors.
    /// </summary>
    public static class Mouse
    {
        private static void Raise(GraphControl graph, string method, MouseButtons button, PointF point, int clicks = 1)
        {
            var screen = new Point((int)(point.X + graph.Translation.X), (int)(point.Y + graph.Translation.Y));
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(graph, new object[] { new MouseEventArgs(button, clicks, screen.X, screen.Y, 0) });
        }

        public static PointF Center(NodeItem item)
        {
            var bounds = (RectangleF)typeof(NodeItem).GetField("m_bounds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item);
            return new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        }

        /// <summary>
        /// Drags a new connection from the output to the input, as the user does.
        /// </summary>
        public static void Connect(GraphControl graph, NodeConnector from, NodeConnector to)
        {
            graph.GetContentBounds();
            Raise(graph, "OnMouseDown", MouseButtons.Left, Center(from));
            Raise(graph, "OnMouseMove", MouseButtons.Left, Center(to));
            Raise(graph, "OnMouseUp", MouseButtons.Left, Center(to));
        }

        public static void Drag(GraphControl graph, PointF from, PointF to)
        {
            graph.GetContentBounds();
            Raise(graph, "OnMouseDown", MouseButtons.Left, from);
            Raise(graph, "OnMouseMove", MouseButtons.Left, to);
            Raise(graph, "OnMouseUp", MouseButtons.Left, to);
        }

        public static PointF Center(NodeConnector connector) => (PointF)typeof(NodeConnector).GetField("m_center", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connector);

        public static void Click(GraphControl graph, NodeItem item)
        {
            graph.GetContentBounds();
            Raise(graph, "OnMouseDown", MouseButtons.Left, Center(item));
            Raise(graph, "OnMouseUp", MouseButtons.Left, Center(item));
        }

        /// <summary>
        /// Drops a Toolbox entry on the graph.
        /// </summary>
        public static void Drop(GraphControl graph, object treeNode)
        {
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(graph, new object[] { new DragEventArgs(new DataObject(treeNode), 0, 100, 100, DragDropEffects.Copy, DragDropEffects.Copy) });
        }

        public static void Key(Control control, Keys keys, bool up = false)
        {
            typeof(Control).GetMethod(up ? "OnKeyUp" : "OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(keys) });
        }

        public static void DoubleClick(GraphControl graph, NodeItem item)
        {
            graph.GetContentBounds();
            Raise(graph, "OnMouseDoubleClick", MouseButtons.Left, Center(item), 2);
        }
    }
}
