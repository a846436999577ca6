/*
 * Builds a throwaway editor installation under a temp folder, compiles a launcher and small
 * plug-ins into it with Roslyn, and starts, drives and tears down the editor inside the test
 * process. The constructor lays out the folders and links the built content. AddPlugin and
 * ShipProfile fill Plugins before Start. Start points XDG_CONFIG_HOME at Root/config and then
 * creates the editor through the launcher, so the editor's profile lands there. Plug-ins log to
 * Events through the AppDomain data slot "EditorTests.Events", and Dispose closes any running
 * editor, restores the variable and removes the links before deleting Root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using Xunit;

namespace VRage.Tests.Editor
{
    using global::VRageEditor;
    using PluginInfo = global::VRageEditor.VRageEditor.PluginInfo;

    /// <summary>
    /// An editor layout in a temp folder: bin/, Plugins/ and EditorContent/, and a profile folder of its own
    /// (XDG_CONFIG_HOME, which Mono's ApplicationData follows). The editor takes bin/ from the assembly that calls
    /// its constructor, so a launcher compiled into bin/ creates it. Plug-ins built here report to Events.
    /// </summary>
    sealed class EditorHost : IDisposable
    {
        /// <summary>
        /// Resolved from this source file's compile-time folder, two levels up and then
        /// out/VRageEditor, so it does not depend on the working directory.
        /// </summary>
        public static readonly string BuiltLayout = Path.GetFullPath(Path.Combine(SourceFolder(), "..", "..", "out", "VRageEditor"));

        /// <summary>
        /// A fresh GUID per host keeps hosts from sharing a folder with each other or with
        /// leftovers from earlier runs.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared with the compiled plug-ins through AppDomain data; each Log call appends one line
        /// such as "init Alpha".
        /// </summary>
        public readonly List<string> Events = new List<string>();
        public global::VRageEditor.VRageEditor Editor;
        /// <summary>
        /// Captured at construction, even when null, so Dispose can put back the value seen then.
        /// </summary>
        readonly string m_oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// Launcher.Create, which Start invokes to build each editor.
        /// </summary>
        readonly MethodInfo m_create;

        /// <summary>With builtPlugins the Plugins folder is the built layout's; else it starts empty.</summary>
        public EditorHost(bool builtPlugins = false)
        {
            Directory.CreateDirectory(Path.Combine(Root, "bin"));
            // EditorContent is linked, never copied; Dispose unlinks it before the recursive
            // delete so the built content survives. The symlink return code is not checked.
            symlink(Path.Combine(BuiltLayout, "EditorContent"), Path.Combine(Root, "EditorContent"));
            if (builtPlugins)
            {
                // Through this link, anything AddPlugin or ShipProfile writes lands in the built
                // layout's own Plugins folder.
                symlink(Path.Combine(BuiltLayout, "Plugins"), Path.Combine(Root, "Plugins"));
                // Writes the plug-in settings under the same config folder that Start later
                // exports as XDG_CONFIG_HOME.
                ConfigureBuiltPlugins(Path.Combine(Root, "config"));
            }
            else
                Directory.CreateDirectory(Path.Combine(Root, "Plugins", "Default", "Profile"));
            var launcher = Path.Combine(Root, "bin", "Launcher.dll");
            // The launcher sits in bin/ so that the editor, which takes bin/ from its caller's
            // assembly, treats this Root as its home.
            Compile("public static class Launcher { public static VRageEditor.VRageEditor Create(string[] args) { return new VRageEditor.VRageEditor(args); } }", launcher);
            // LoadFrom loads the launcher into the test domain; the type and method names match
            // the source compiled just above.
            m_create = Assembly.LoadFrom(launcher).GetType("Launcher").GetMethod("Create");
            // The template's Log casts this slot to List<string>, so it must be set before any
            // plug-in's Init runs, and Start always runs after construction.
            AppDomain.CurrentDomain.SetData("EditorTests.Events", Events);
            // Sets a static version before any editor starts; it stays set for the rest of the
            // process.
            VRage.Game.MyFinalBuildConstants.APP_VERSION = new MyVersion(1);
        }

        /// <summary>
        /// Gives the built plug-ins the settings they ask for at start: the visual-scripting plug-in a game content folder.
        /// </summary>
        public static void ConfigureBuiltPlugins(string configHome)
        {
            // Created as a real folder so its full path can go into the settings file.
            var content = Directory.CreateDirectory(Path.Combine(configHome, "GameContent")).FullName;
            Directory.CreateDirectory(Path.Combine(configHome, "VRageEditor"));
            // Goes to configHome/VRageEditor, the folder whose Default subfolder ProfileFolder
            // names once Start exports configHome.
            File.WriteAllText(Path.Combine(configHome, "VRageEditor", "vs_settings.xml"),
                "<VisualScriptingPluginSettings><GameContentPath>" + content + "</GameContentPath></VisualScriptingPluginSettings>");
        }

        /// <summary>
        /// The user's profile, separate from the shipped Plugins/Default/Profile; the tests expect
        /// editor.xml and the layout files to be saved here.
        /// </summary>
        public string ProfileFolder { get { return Path.Combine(Root, "config", "VRageEditor", "Default"); } }

        /// <summary>The shipped Plugins/Default/Profile/editor.xml, enabling these plug-in files in this order.</summary>
        public void ShipProfile(params string[] fileNames)
        {
            // Each file becomes one enabled PluginItem in the given order; ShipProfile() with no
            // names writes an empty list. Names go into the XML unescaped.
            File.WriteAllText(Path.Combine(Root, "Plugins", "Default", "Profile", "editor.xml"),
                "<EditorSettings><PluginItems>" + string.Concat(fileNames.Select(x => "<PluginItem><FileName>" + x + "</FileName><Enabled>true</Enabled></PluginItem>")) + "</PluginItems></EditorSettings>");
        }

        /// <summary>
        /// Builds Plugins/folder/file: a plug-in named name with a tab "name tab", a window "name window" and a
        /// settings object; init is extra code at the start of Init.
        /// </summary>
        public void AddPlugin(string folder, string file, string name, string required = "", string init = "")
        {
            // NAME, REQUIRED and INIT are plain-text placeholders; REQUIRED is pasted inside a
            // string[] initializer, so it must be empty or C# expressions such as "\"Alpha\"".
            var source = @"
using System; using System.Collections.Generic; using System.Drawing; using System.Reflection; using System.Windows.Forms;
using Telerik.WinControls.UI; using Telerik.WinControls.UI.Docking; using VRageEditor;
public class Descriptor : IVRageEditorPluginDescriptor
{
    public string Author { get { return ""Tests""; } } public string Name { get { return ""NAME""; } }
    public string Description { get { return ""NAME description""; } } public string Copyright { get { return """"; } }
    public int Version { get { return 7; } } public Image GetIcon(string pluginPath, int size) { return null; }
    public string[] RequiredPlugins { get { return new string[] { REQUIRED }; } }
}
public class Plugin : IVRageEditorPlugin
{
    public static void Log(string e) { ((List<string>)AppDomain.CurrentDomain.GetData(""EditorTests.Events"")).Add(e); }
    Form m_form; PluginSettings m_settings = new PluginSettings();
    public bool Init(IVRageEditor editor)
    {
        INIT;
        Log(""init NAME"");
        editor.KeyDown += (s, e) => Log(""down NAME "" + e.KeyCode); editor.KeyPress += (s, e) => Log(""press NAME "" + e.KeyChar);
        editor.KeyUp += (s, e) => Log(""up NAME "" + e.KeyCode);
        return true;
    }
    public void CreateWindows(RadDock dock, RadRibbonBar ribbon, out List<DockWindow> outWindows, out List<RibbonTab> outRibbonTabs)
    {
        outWindows = new List<DockWindow> { PluginUtils.CreateDockWindow(dock, ""NAMEWindow"", ""NAME window"", ref m_form) };
        var tab = new RibbonTab { Text = ""NAME tab"" };
        ribbon.CommandTabs.Add(tab);
        outRibbonTabs = new List<RibbonTab> { tab };
    }
    public bool Closing() { return true; } public void Update() { } public void AcquireControl() { } public void ReleaseControl() { }
    public void ShowWindow(DockWindow window) { Log(""show "" + window.Text); } public void HideWindow(DockWindow window) { Log(""hide "" + window.Text); }
    public object Settings { get { return m_settings; } }
    public Assembly OnAssemblyResolve(object sender, ResolveEventArgs args) { return null; }
    public string EditorCaptionPostfix { get { return null; } }
    public void Dispose() { Log(""dispose NAME""); }
}
public class PluginSettings : IVRageEditorPluginSettings
{
    public int Size { get; set; }
    public void PropertyValueChanged(object sender, PropertyGridItemValueChangedEventArgs e) { Plugin.Log(""setting NAME "" + e.Item.Name + "" "" + Size); }
}";
            var folderPath = Path.Combine(Root, "Plugins", folder);
            Directory.CreateDirectory(folderPath);
            // NAME is replaced first, so the word NAME inside required or init stays as typed; a
            // template that fails to compile fails the test through Compile's assert.
            Compile(source.Replace("NAME", name).Replace("REQUIRED", required).Replace("INIT", init), Path.Combine(folderPath, file));
        }

        static void Compile(string source, string path)
        {
            // One reference per assembly the templates touch: core types, System, LINQ, WinForms,
            // System.Drawing, Telerik UI, and the editor's interface and main assemblies.
            var references = new[] { typeof(object), typeof(Uri), typeof(Enumerable), typeof(Form), typeof(System.Drawing.Image), typeof(RadDock), typeof(IVRageEditor), typeof(global::VRageEditor.VRageEditor) }
                .Select(x => MetadataReference.CreateFromFile(x.Assembly.Location));
            // A random assembly name per build keeps several plug-ins loaded into one process from
            // clashing by name.
            var compilation = CSharpCompilation.Create("T" + Guid.NewGuid().ToString("N"), new[] { CSharpSyntaxTree.ParseText(source) }, references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var result = compilation.Emit(path);
            // The diagnostics, one per line, become the failure message.
            Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        }

        /// <summary>Creates and shows the editor as Program.Main does, without its loop.</summary>
        public global::VRageEditor.VRageEditor Start(params string[] args)
        {
            // Must precede creation so the editor reads and writes its profile under Root/config
            // and not the user's own folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Editor = (global::VRageEditor.VRageEditor)m_create.Invoke(null, new object[] { args });
            // Registered the way Program.Main would do it, so assemblies needed by plug-ins can be
            // resolved; Close removes it.
            AppDomain.CurrentDomain.AssemblyResolve += Editor.OnAssemblyResolve;
            Editor.Show();
            // Lets the first layout and the plug-in window events run before tests inspect
            // controls.
            Pump();
            return Editor;
        }

        public void Close()
        {
            // Closing and pumping before the handler is removed lets shutdown still resolve
            // plug-in assemblies.
            Editor.Close();
            Pump();
            AppDomain.CurrentDomain.AssemblyResolve -= Editor.OnAssemblyResolve;
            Editor.Dispose();
            // Cleared so Dispose does not close a second time and Start can run again on this
            // host.
            Editor = null;
        }

        /// <summary>Gives the editor the X input focus, as a click would; with no window manager nothing else activates it.</summary>
        public void Activate()
        {
            var display = XOpenDisplay(IntPtr.Zero);
            XSetInputFocus(display, Editor.Handle, 2, IntPtr.Zero);
            XCloseDisplay(display);
            // Up to 100 pumps, each sleeping 10 × 5 ms, so at least about five seconds of waiting;
            // it returns without failing if the editor never becomes active.
            for (int i = 0; i < 100 && Form.ActiveForm != Editor; i++)
                Pump();
        }

        public static void Pump()
        {
            // Ten DoEvents rounds with 5 ms sleeps, about 50 ms, let posted messages run; no
            // condition is awaited.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public List<PluginInfo> Plugins
        {
            // Reads the editor's private m_plugins by reflection and returns that live list, so it
            // reflects later enable and disable changes.
            get { return (List<PluginInfo>)typeof(global::VRageEditor.VRageEditor).GetField("m_plugins", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Editor); }
        }

        /// <summary>
        /// Single throws if the editor holds no ribbon or more than one.
        /// </summary>
        public RadRibbonBar Ribbon { get { return All<RadRibbonBar>(Editor).Single(); } }
        public RadDock Dock { get { return All<RadDock>(Editor).Single(); } }
        public string[] TabTexts { get { return Ribbon.CommandTabs.Select(x => x.Text).ToArray(); } }

        /// <summary>
        /// Depth-first over Controls, yielding a match before its descendants; root itself is never
        /// yielded.
        /// </summary>
        public static IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control control in root.Controls)
            {
                if (control is T)
                    yield return (T)control;
                foreach (var child in All<T>(control))
                    yield return child;
            }
        }

        /// <summary>The realised ribbon control (button, check box) with this text.</summary>
        public T RibbonControl<T>(string text) where T : Control
        {
            // Pumps first so the ribbon has realised its hosted controls; Single fails on a
            // missing or a duplicated text.
            Pump();
            return All<T>(Ribbon).Single(x => x.Text == text);
        }

        public void Dispose()
        {
            // Closes only an editor that is still running.
            if (Editor != null)
                Close();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_oldConfigHome);
            // The links go first, so that nothing behind them is deleted.
            unlink(Path.Combine(Root, "EditorContent"));
            // unlink removes only a link entry; on the real Plugins folder of the empty mode it
            // fails and leaves the folder to Directory.Delete.
            unlink(Path.Combine(Root, "Plugins"));
            // An IOException, such as from a busy file, leaves the folder behind instead of
            // failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        /// <summary>
        /// CallerFilePath fills in this source file's compile-time path.
        /// </summary>
        static string SourceFolder([CallerFilePath] string path = null)
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Native libc calls tie the host to Unix-like systems; callers ignore the return codes.
        /// </summary>
        [DllImport("libc")]
        static extern int symlink(string target, string link);

        [DllImport("libc")]
        static extern int unlink(string path);

        /// <summary>
        /// Xlib calls used only by Activate.
        /// </summary>
        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

        [DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);
    }
}
