/*
 * Exercises the editor's user-visible jobs through EditorHost. Each test builds a host, optionally
 * adds compiled plug-ins and a shipped profile, starts the editor in-process and checks controls,
 * plug-in state, logged events and saved profile files. Two tests restart the editor on the same
 * host to check what persists, and one runs the built editor as a separate mono process. The
 * "Editor" collection keeps these tests from running in parallel with each other, which matters
 * because they share process-wide state such as XDG_CONFIG_HOME, the AppDomain event slot and the
 * theme.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Xunit;

namespace VRage.Tests.Editor
{
    using global::VRageEditor.Managers.Logger;

    /// <summary>The editor's jobs, each from a start as Program.Main makes it.</summary>
    [Collection("Editor")]
    public class EditorTests
    {
        /// <summary>
        /// Takes the first of folder.dll, folder.exe, folderPlugin.dll and folderPlugin.exe that
        /// exists; a folder holding only ModelViewerPlugin.dll gives that name, and a folder with
        /// none gives an empty array and is skipped.
        /// </summary>
        static string[] PluginFiles(string folder)
        {
            var name = Path.GetFileName(folder);
            return new[] { name + ".dll", name + ".exe", name + "Plugin.dll", name + "Plugin.exe" }.Where(x => File.Exists(Path.Combine(folder, x))).Take(1).ToArray();
        }

        [Fact]
        public void StartFindsInitialisesAndShowsTheBuiltPlugins()
        {
            // Uses the built plug-ins and their pre-written settings instead of compiled test
            // plug-ins.
            using (var host = new EditorHost(builtPlugins: true))
            {
                host.Start();
                Assert.Contains("VRage tools", host.TabTexts);
                // The editor's own tab and log window must be there besides the plug-ins'.
                Assert.Contains(host.Dock.DockWindows, x => x.Name == "logWindow" && x.Visible);
                // Realised TabPage texts prove each plug-in tab was actually added to the ribbon.
                var pages = EditorHost.All<TabPage>(host.Ribbon).Select(x => x.Text).ToArray();
                foreach (var file in Directory.GetDirectories(Path.Combine(EditorHost.BuiltLayout, "Plugins")).SelectMany(PluginFiles))
                {
                    var plugin = host.Plugins.Single(x => x.FileName == file);
                    // The plug-in's error message becomes the failure text when it is disabled or
                    // its Init failed.
                    Assert.True(plugin.Enabled && plugin.SuccessInit, file + ": " + plugin.ErrorMessage);
                    Assert.NotEmpty(plugin.RibbonTabs);
                    Assert.All(plugin.RibbonTabs, x => Assert.Contains(x.Text, pages));
                    Assert.All(plugin.Windows, x => Assert.Contains(x, host.Dock.DockWindows));
                }
            }
        }

        [Fact]
        public void WindowsGroupCheckBoxesHideAndShowPluginWindows()
        {
            using (var host = new EditorHost())
            {
                host.AddPlugin("Alpha", "AlphaPlugin.dll", "Alpha");
                host.ShipProfile("AlphaPlugin.dll");
                host.Start();
                var window = host.Dock.DockWindows.Single(x => x.Text == "Alpha window");
                // The Windows group check box carries the same text as the window.
                var box = host.RibbonControl<CheckBox>("Alpha window");
                Assert.True(box.Checked && window.Visible);

                // The change is handled synchronously: the window and the HideWindow log are
                // checked with no Pump in between.
                box.Checked = false;
                Assert.False(window.Visible);
                Assert.Contains("hide Alpha window", host.Events);
                box.Checked = true;
                Assert.True(window.Visible);
                Assert.Contains("show Alpha window", host.Events);

                // Closed from its own tab, the window is hidden and its box follows.
                window.Close();
                // Both the window and its box must now be off.
                Assert.False(window.Visible || box.Checked);
            }
        }

        [Fact]
        public void PluginsDialogShowsDescriptorsAndEnablesAndDisablesPlugins()
        {
            using (var host = new EditorHost())
            {
                host.AddPlugin("Alpha", "AlphaPlugin.dll", "Alpha");
                host.ShipProfile("AlphaPlugin.dll");
                host.Start();
                // The dialog works directly on the editor's live plug-in list.
                using (var dialog = new global::VRageEditor.Plugins(host.Editor, host.Plugins))
                {
                    dialog.Show();
                    Assert.Equal(new[] { "Alpha" }, EditorHost.All<RadListControl>(dialog).Single().Items.Select(x => x.Text));
                    // The template's descriptor gives author "Tests", version 7 and "Alpha
                    // description".
                    var info = EditorHost.All<RadTextBox>(dialog).Single().Text;
                    Assert.Contains("Author: Tests", info);
                    Assert.Contains("Version: 7", info);
                    Assert.Contains("Alpha description", info);

                    var enabled = EditorHost.All<RadCheckBox>(dialog).Single();
                    // Disabling takes effect at once: the tab goes, the plug-in's Dispose logs,
                    // and the user's editor.xml is rewritten.
                    enabled.Checked = false;
                    Assert.DoesNotContain("Alpha tab", host.TabTexts);
                    Assert.Contains("dispose Alpha", host.Events);
                    Assert.Contains("<Enabled>false</Enabled>", File.ReadAllText(Path.Combine(host.ProfileFolder, "editor.xml")));

                    enabled.Checked = true;
                    Assert.Contains("Alpha tab", host.TabTexts);
                    // Re-enabling initialises a new instance, so "init Alpha" now appears twice.
                    Assert.Equal(2, host.Events.Count(x => x == "init Alpha"));
                    Assert.Contains("<Enabled>true</Enabled>", File.ReadAllText(Path.Combine(host.ProfileFolder, "editor.xml")));
                }
            }
        }

        [Fact]
        public void SettingsDialogPassesChangesToThePluginSettings()
        {
            using (var host = new EditorHost())
            {
                host.AddPlugin("Alpha", "AlphaPlugin.dll", "Alpha");
                host.ShipProfile("AlphaPlugin.dll");
                host.Start();
                using (var dialog = new global::VRageEditor.Settings(host.Editor, host.Plugins))
                {
                    dialog.Show();
                    // An extra pump lets the property grid bind its selected object.
                    EditorHost.Pump();
                    var grid = EditorHost.All<RadPropertyGrid>(dialog).Single();
                    // The same instance, so grid edits change the plug-in's own settings object.
                    Assert.Same(host.Plugins.Single().Instance.Settings, grid.SelectedObject);

                    // What the grid calls when a value is typed into its "Size" row.
                    var item = grid.SelectedGridItem;
                    // The text "5" is converted to the int Size, after which the template's
                    // PropertyValueChanged logs the row name and the new value.
                    item.GetType().GetMethod("SetValue").Invoke(item, new object[] { "5", null });
                    Assert.Contains("setting Alpha Size 5", host.Events);
                }
            }
        }

        [Fact]
        public void LogWindowTakesEveryLevelAndCtrlCCopiesTheSelectedLine()
        {
            using (var host = new EditorHost())
            {
                host.Start();
                var log = host.Editor.LogManager;
                // One plain entry plus six levelled ones gives seven items; item 2 is the Warn
                // entry, whose copied line must end in "level 1".
                log.AddLog("plain");
                foreach (var severity in new[] { LogSeverity.Info, LogSeverity.Warn, LogSeverity.Debug, LogSeverity.Critical, LogSeverity.INFO, LogSeverity.ERROR })
                    log.AddLog("level " + (int)severity, severity);
                var list = EditorHost.All<RadListView>(host.Editor).Single();
                Assert.Equal(7, list.Items.Count);
                // The last entry, ERROR, must be drawn red.
                Assert.Equal(Color.Red, list.Items[6].ForeColor);

                list.Items[2].Selected = true;
                // Without X focus the sent keys would not reach the list.
                host.Activate();
                list.Focus();
                // "^c" is Ctrl+C in SendKeys notation.
                SendKeys.SendWait("^c");
                EditorHost.Pump();
                Assert.EndsWith(": level 1", Clipboard.GetText());
            }
        }

        [Fact]
        public void ThemeChoiceIsRememberedForTheNextStart()
        {
            using (var host = new EditorHost())
            {
                host.Start();
                // Each lookup fails the test if that theme button is missing; none of them is
                // clicked.
                foreach (var theme in new[] { "Office2010Black", "Office2010Silver", "ControlDefault", "TelerikMetro" })
                    host.RibbonControl<Button>(theme);
                host.RibbonControl<Button>("Office2010Blue").PerformClick();
                Assert.Equal("Office2010Blue", ThemeResolutionService.ApplicationThemeName);
                host.Close();

                // Clearing the static name shows that the next start restores it from saved
                // settings rather than from the process.
                ThemeResolutionService.ApplicationThemeName = null;
                host.Start();
                Assert.Equal("Office2010Blue", ThemeResolutionService.ApplicationThemeName);
            }
        }

        [Fact]
        public void DockLayoutAndEditorSettingsAreRestoredOnTheNextStart()
        {
            using (var host = new EditorHost())
            {
                host.AddPlugin("Alpha", "AlphaPlugin.dll", "Alpha");
                host.AddPlugin("Beta", "BetaPlugin.dll", "Beta");
                host.ShipProfile("AlphaPlugin.dll");
                host.Start();
                // Hides Alpha's window and moves the form so both differ from their defaults.
                host.RibbonControl<CheckBox>("Alpha window").Checked = false;
                host.Editor.Bounds = new Rectangle(20, 30, 900, 700);
                host.Close();
                // Close must have written all three files into the user's profile folder.
                foreach (var file in new[] { "layout.xml", "editor.xml", "editor-layout.xml" })
                    Assert.True(File.Exists(Path.Combine(host.ProfileFolder, file)), file);

                // The user's copy now wins over the shipped profile.
                host.ShipProfile();
                // With the shipped profile now empty, everything below can only come from the
                // saved profile.
                host.Start();
                Assert.False(host.Dock.DockWindows.Single(x => x.Text == "Alpha window").Visible);
                Assert.False(host.RibbonControl<CheckBox>("Alpha window").Checked);
                Assert.Equal(new Rectangle(20, 30, 900, 700), host.Editor.Bounds);
                // Beta was found in Plugins but never enabled, so it is listed after Alpha as
                // disabled.
                Assert.Equal(new[] { "AlphaPlugin.dll True", "BetaPlugin.dll False" }, host.Plugins.Select(x => x.FileName + " " + x.Enabled));
                Assert.Contains("Alpha tab", host.TabTexts);
            }
        }

        [Fact]
        public void AutomaticRunWritesTheTestFileAndCloses()
        {
            // One folder serves as both the working directory and the config home.
            var folder = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Runs the built editor under mono with IsAutomaticRun, apart from this process's
                // state.
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(EditorHost.BuiltLayout, "bin", "VRageEditor.exe") + "\" IsAutomaticRun") { UseShellExecute = false, WorkingDirectory = folder };
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = folder;
                EditorHost.ConfigureBuiltPlugins(folder);
                using (var process = Process.Start(start))
                {
                    // Waits up to 60 s; a hung editor is killed before the assertion fails so it
                    // does not outlive the test.
                    bool exited = process.WaitForExit(60000);
                    if (!exited)
                        process.Kill();
                    Assert.True(exited);
                }
                // The result file is expected in the working directory.
                var result = File.ReadAllText(Path.Combine(folder, "AutomaticTestRun.test"));
                // Collection overload: the whole text must be exactly "true" or "false".
                Assert.Contains(result, new[] { "true", "false" });
                // With all four plug-ins in, the last one to start decides.
                if (new[] { "AnimationController", "ModelBuilder", "ModelViewer", "VisualScripting" }.All(x => File.Exists(Path.Combine(EditorHost.BuiltLayout, "Plugins", x, x + "Plugin.dll"))))
                    Assert.Equal("true", result);
                // Saved under folder/VRageEditor/Default because XDG_CONFIG_HOME points at folder.
                Assert.True(File.Exists(Path.Combine(folder, "VRageEditor", "Default", "layout.xml")));
            }
            finally
            {
                // Runs even when the test fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void KeyEventsReachThePlugins()
        {
            using (var host = new EditorHost())
            {
                host.AddPlugin("Alpha", "AlphaPlugin.dll", "Alpha");
                host.ShipProfile("AlphaPlugin.dll");
                host.Start();
                // Key events need the editor to be the active form.
                host.Activate();
                // Typing "a" gives KeyDown and KeyUp with KeyCode A and KeyPress with the char
                // 'a', which the template logs.
                SendKeys.SendWait("a");
                EditorHost.Pump();
                Assert.Contains("down Alpha A", host.Events);
                Assert.Contains("press Alpha a", host.Events);
                Assert.Contains("up Alpha A", host.Events);
            }
        }
    }
}
