/*
 * Runs the animation controller plug-in inside a test process the way the editor would. The
 * constructor builds a temp content tree, shows a form with a dock and ribbon, creates the plug-in
 * and lets it build its two windows; Dispose tears all of that down along with the static model
 * and content-path state the plug-in keeps. The host answers the editor and log interfaces itself,
 * so every path the plug-in asks for lands under Root and every log line lands in Logs. Static
 * helpers reach members by name to press buttons, raise events and call handlers, and WithDialogs
 * answers the modal dialogs those calls open so a test never blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using AnimationControllerPlugin.Utils;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VRage.Game.Common;
using VRageEditor;
using VRageEditor.Managers.Logger;
using Xunit;

namespace VRage.Tests.AnimationController
{
    using Plugin = global::AnimationControllerPlugin.AnimationControllerPlugin;

    /// <summary>
    /// Hosts the plug-in as the editor does (created by type, Init, CreateWindows into a real dock and
    /// ribbon on a shown form), with a content folder of its own under a temp root.
    /// </summary>
    sealed class AcHost : IVRageEditor, ILogManager, IDisposable
    {
        /// <summary>
        /// Unique per host, since the GUID in "N" format is 32 hex digits, so two hosts never share
        /// a folder; Dispose deletes the whole tree recursively.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ac-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The plug-in's log entries, errors prefixed with "Error: ".
        /// </summary>
        public readonly List<string> Logs = new List<string>();
        public readonly Form MainForm = new Form { Width = 1200, Height = 900 };
        public readonly Plugin Plugin;
        /// <summary>
        /// Handed out as GameDebugClient; nothing in the host connects it.
        /// </summary>
        readonly MyExtDebugClient m_debugClient = new MyExtDebugClient();

        public AcHost()
        {
            // Mirrors the plug-in folder layout under PluginsPath, so the plug-in finds its
            // Content files where the editor interface points; they are copied from the Content
            // folder beside the plug-in assembly.
            string content = Path.Combine(Root, "Plugins", "AnimationController", "Content");
            Directory.CreateDirectory(content);
            foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "Content")))
                File.Copy(file, Path.Combine(content, Path.GetFileName(file)));
            // A separate content folder, Root\Content, that models and controller files are
            // written to and opened from; it is not the plug-in's own Content folder.
            Directory.CreateDirectory(ContentPath);

            var dock = new RadDock { Dock = DockStyle.Fill };
            var ribbon = new RadRibbonBar();
            MainForm.Controls.Add(dock);
            MainForm.Controls.Add(ribbon);
            // Shown before the plug-in is created, so the dock and ribbon are live controls when
            // CreateWindows adds windows and tabs to them.
            MainForm.Show();
            // Created by type as the editor does, so the plug-in needs a public parameterless
            // constructor.
            Plugin = (Plugin)Activator.CreateInstance(typeof(Plugin));
            var plugin = (IVRageEditorPlugin)Plugin;
            // Init receives this host as IVRageEditor and must report success before any windows
            // are created.
            Assert.True(plugin.Init(this));
            List<DockWindow> windows;
            List<RibbonTab> tabs;
            plugin.CreateWindows(dock, ribbon, out windows, out tabs);
            // Exactly two dock windows; SmWindow and TreeWindow cast the content of the plug-in's
            // state machine and tree windows.
            Assert.Equal(2, windows.Count);
            // Lets queued messages run before a test starts clicking.
            Application.DoEvents();
        }

        public string ContentPath { get { return Path.Combine(Root, "Content"); } }
        public global::AnimationControllerPlugin.WindowAnimationStateMachine SmWindow { get { return (global::AnimationControllerPlugin.WindowAnimationStateMachine)Plugin.wndAnimationStateMachine.Content; } }
        public global::AnimationControllerPlugin.WindowAnimationTree TreeWindow { get { return (global::AnimationControllerPlugin.WindowAnimationTree)Plugin.wndAnimationTree.Content; } }

        /// <summary>
        /// Order matters: the plug-in is disposed while its form still exists, then the form; the
        /// static MyUsedMwms registry and CurrentContentPath are reset so the next host starts with
        /// no models and no content path, and only then is the temp tree deleted.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)Plugin).Dispose();
            MainForm.Dispose();
            MyUsedMwms.ClearAll();
            MyPathUtils.CurrentContentPath = null;
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Writes a model in the .mwm format of the model builder stand-in, with these bones and clips.
        /// </summary>
        public string WriteModel(string relativePath, string[] bones, params string[] clips)
        {
            // relativePath is taken under ContentPath, so Models\hero.mwm becomes
            // Root\Content\Models\hero.mwm; missing folders are created.
            string path = Path.Combine(ContentPath, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // Header of a length-prefixed string and the int 1, then one tagged section per
                // block, each written through WriteTag.
                writer.Write("MwmStandIn");
                writer.Write(1);
                // Debug section: the int 1 and one string.
                WriteTag(writer, "Debug", w => { w.Write(1); w.Write("hero.fbx"); });
                WriteTag(writer, "Bones", w =>
                {
                    w.Write(bones.Length);
                    for (int i = 0; i < bones.Length; i++)
                    {
                        w.Write(bones[i]);
                        // Parent index: bone i hangs from bone i-1, so the bones form one chain
                        // and the first gets -1.
                        w.Write(i - 1);
                        // Sixteen floats per bone, 1 where j is 0, 5, 10 or 15 and 0 elsewhere:
                        // the diagonal of a 4x4 matrix stored row by row, which is the identity.
                        for (int j = 0; j < 16; j++)
                            w.Write(j % 5 == 0 ? 1f : 0f);
                    }
                });
                WriteTag(writer, "Animations", w =>
                {
                    // Clip count, then each clip name followed by the double 1.5.
                    w.Write(clips.Length);
                    foreach (var clip in clips)
                    {
                        w.Write(clip);
                        w.Write(1.5);
                    }
                });
            }
            // The absolute path, ready to pass to the plug-in.
            return path;
        }

        /// <summary>
        /// Writes name, payload byte length, then the payload. The payload goes to a MemoryStream
        /// first because its length must be known before it is written; ToArray still works after
        /// the inner writer has closed that stream.
        /// </summary>
        static void WriteTag(BinaryWriter writer, string name, Action<BinaryWriter> payload)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
                payload(w);
            var bytes = stream.ToArray();
            writer.Write(name);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        /// <summary>
        /// Invokes an instance method by name, public or not, on the runtime type of target. The
        /// lookup is by name alone, so an overloaded name raises AmbiguousMatchException, a name
        /// not found ends in a NullReferenceException, and private methods of base types are not
        /// found, unlike fields in Get.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the method's own exception with its original stack, so tests see the
                // real failure rather than TargetInvocationException; the throw after it only
                // satisfies the compiler, since Throw never returns.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Walks from the runtime type up through its bases because GetField on a derived type does
        /// not return private fields declared in a base class; the most derived match wins, and a
        /// name found nowhere throws MissingFieldException naming the runtime type.
        /// </summary>
        public static T Get<T>(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                    return (T)info.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// Raises a control's Click as a mouse click would.
        /// </summary>
        public static void Click(object window, string control)
        {
            // Calls the protected OnClick, which raises Click and runs the window's handler as a
            // real click would, without mouse input or focus.
            Call(Get<Control>(window, control), "OnClick", EventArgs.Empty);
        }

        /// <summary>
        /// Raises an event of a graph item as the item itself does.
        /// </summary>
        public static void Raise(object source, string eventName, EventArgs args)
        {
            // Reads the event's backing field of the same name; it is null when nothing is
            // subscribed, and then nothing is raised. Handlers get (source, args), so a handler
            // that sets a flag on args, such as Cancel, is visible to the caller afterwards.
            var handler = Get<Delegate>(source, eventName);
            if (handler != null)
                handler.DynamicInvoke(source, args);
        }

        /// <summary>
        /// Nesting depth of WithDialogs calls; only the timer of the innermost call answers
        /// dialogs.
        /// </summary>
        static int s_dialogDepth;

        /// <summary>
        /// Runs action; each modal dialog it shows goes to the next handler, which fills it in and
        /// closes it. A dialog with no handler left, or one left open, is cancelled and fails the test,
        /// so no dialog blocks. Calls nest: a handler's own WithDialogs takes the dialogs its action shows.
        /// </summary>
        public static void WithDialogs(Action action, params Action<Form>[] handlers)
        {
            // This call's own level; ticks of an outer call see a different depth and do nothing
            // until the inner call returns.
            int depth = ++s_dialogDepth;
            // Handlers are used in the order dialogs appear, one per dialog.
            var queue = new Queue<Action<Form>>(handlers);
            // Every dialog already handed out, with the time it was first seen, so each dialog
            // gets one handler only and one still open after 10 seconds can be cancelled.
            var shown = new Dictionary<Form, DateTime>();
            var errors = new List<Exception>();
            // A WinForms timer ticks on the UI thread and keeps ticking while action sits inside a
            // dialog's ShowDialog loop, which is how dialogs get noticed at all; it polls every 20
            // ms.
            using (var timer = new Timer { Interval = 20 })
            {
                timer.Tick += (sender, e) =>
                {
                    if (depth != s_dialogDepth)
                        return;
                    // A dialog still visible 10 seconds after it was handed out is recorded as an
                    // error and cancelled, so its ShowDialog returns.
                    foreach (var open in shown.Where(x => x.Key.Visible && DateTime.Now - x.Value > TimeSpan.FromSeconds(10)).Select(x => x.Key).ToArray())
                    {
                        errors.Add(new Exception("Dialog left open: " + open.Text));
                        open.DialogResult = DialogResult.Cancel;
                    }
                    // The last open, visible, modal form not yet seen is taken as the newest
                    // dialog; each tick hands out at most one.
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !shown.ContainsKey(x));
                    if (form == null)
                        return;
                    shown[form] = DateTime.Now;
                    // With the queue empty, handler stays null and the dialog fails as unexpected.
                    // With handlers A and B and three dialogs shown, the first gets A, the second
                    // B, and the third is cancelled and its error thrown after action returns.
                    var handler = queue.Count > 0 ? queue.Dequeue() : null;
                    // Posted rather than run in the tick, so the handler runs from the dialog's
                    // own message loop after the tick returns; a handler that shows another dialog
                    // through a nested WithDialogs is then served by the nested timer.
                    form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            if (handler == null)
                                throw new Exception("Unexpected dialog: " + form.GetType().Name + " " + form.Text);
                            handler(form);
                        }
                        catch (Exception exception)
                        {
                            // The handler's exception is kept and the dialog cancelled so action
                            // can return; the error is thrown later, on the test's own call.
                            errors.Add(exception);
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }));
                };
                timer.Start();
                try
                {
                    action();
                }
                finally
                {
                    // Restored in finally so a throwing action does not leave outer calls muted;
                    // the timer is disposed by using right after.
                    s_dialogDepth--;
                }
            }
            // Only the first recorded error is rethrown, with its stack; these errors are not
            // checked when action itself threw.
            if (errors.Count > 0)
                ExceptionDispatchInfo.Capture(errors[0]).Throw();
            // Every handler must have been used; one left over means a dialog the test expected
            // never appeared.
            Assert.Empty(queue);
        }

        /// <summary>
        /// Edits value with the property's editor as the property grid does; the editor's dialogs are
        /// shown modally.
        /// </summary>
        public static object EditProperty(object component, string property, params Action<Form>[] handlers)
        {
            // Finds the UITypeEditor declared for the property and runs EditValue on its current
            // value with no context and EditorService as provider; the editor's result is
            // returned, and the caller must assign it back itself.
            var descriptor = TypeDescriptor.GetProperties(component)[property];
            var editor = (UITypeEditor)descriptor.GetEditor(typeof(UITypeEditor));
            object result = null;
            WithDialogs(() => result = editor.EditValue(null, new EditorService(), descriptor.GetValue(component)), handlers);
            return result;
        }

        /// <summary>
        /// Gives the editor the one service it asks for: GetService returns this for
        /// IWindowsFormsEditorService and null for anything else. ShowDialog shows the dialog
        /// modally so WithDialogs can answer it; the drop-down members do nothing, so a drop-down
        /// editor shows nothing.
        /// </summary>
        class EditorService : IServiceProvider, IWindowsFormsEditorService
        {
            public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
            public DialogResult ShowDialog(Form dialog) { return dialog.ShowDialog(); }
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { }
        }

        /// <summary>
        /// User, profile and bin paths all point at Root, so anything the plug-in writes there is
        /// deleted with it.
        /// </summary>
        string IVRageEditor.UserPath { get { return Root; } }
        string IVRageEditor.ProfilePath { get { return Root; } }
        string IVRageEditor.BinPath { get { return Root; } }
        /// <summary>
        /// Root\Plugins holds the copy of the plug-in's Content made in the constructor.
        /// </summary>
        string IVRageEditor.PluginsPath { get { return Path.Combine(Root, "Plugins"); } }
        string[] IVRageEditor.Args { get { return new string[0]; } }
        ILogManager IVRageEditor.LogManager { get { return this; } }
        PluginInfoDescriptor[] IVRageEditor.Plugins { get { return new PluginInfoDescriptor[0]; } }
        Form IVRageEditor.GetMainForm() { return MainForm; }
        /// <summary>
        /// These events accept and drop subscribers, so Tick and the key events never fire for the
        /// plug-in.
        /// </summary>
        event Action IVRageEditor.Tick { add { } remove { } }
        bool IVRageEditor.PreventRepeatedKeyStrokes { get; set; }
        event KeyEventHandler IVRageEditor.KeyDown { add { } remove { } }
        event KeyPressEventHandler IVRageEditor.KeyPress { add { } remove { } }
        event KeyEventHandler IVRageEditor.KeyUp { add { } remove { } }
        MyExtDebugClient IVRageEditor.GameDebugClient { get { return m_debugClient; } }

        /// <summary>
        /// Entries go to Logs in order; only Error gets the prefix, so tests can compare the last
        /// line with the full text.
        /// </summary>
        void ILogManager.AddLog(string message, LogSeverity logSeverity) { Logs.Add((logSeverity == LogSeverity.Error ? "Error: " : "") + message); }
        /// <summary>
        /// Each message is logged separately with the same severity.
        /// </summary>
        void ILogManager.AddLog(string[] messages, LogSeverity logSeverity) { foreach (var message in messages) ((ILogManager)this).AddLog(message, logSeverity); }
    }
}
