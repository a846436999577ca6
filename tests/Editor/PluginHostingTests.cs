/*
 * Starts an EditorHost on plug-in folders that the tests build, then checks which plug-in files
 * are found, the order plug-ins initialise in, and how a failing plug-in is reported. Each test
 * adds folders with AddPlugin and may mark files in the profile with ShipProfile. It then calls
 * Start and reads Plugins, Events and TabTexts.
 */
using System;
using System.Linq;
using Telerik.WinControls.UI;
using Xunit;

namespace VRage.Tests.Editor
{
    /// <summary>How the editor finds, orders and starts plug-ins, with small plug-ins built by the tests.</summary>
    [Collection("Editor")]
    public class PluginHostingTests
    {
        [Fact]
        public void PluginFilesAreLookedForByFolderName()
        {
            using (var host = new EditorHost())
            {
                // The asserted names are the folder name itself or the folder name plus "Plugin",
                // as .dll or .exe; folder E's Other.dll matches neither.
                host.AddPlugin("A", "A.dll", "A");
                host.AddPlugin("B", "B.exe", "B");
                host.AddPlugin("C", "CPlugin.dll", "C");
                host.AddPlugin("D", "DPlugin.exe", "D");
                host.AddPlugin("E", "Other.dll", "E");
                host.AddPlugin("F", "F.dll", "F");
                // Folder F holds both F.dll and FPlugin.dll, and only F.dll is listed, so each
                // folder gives at most one file.
                host.AddPlugin("F", "FPlugin.dll", "F2");
                host.Start();
                Assert.Equal(new[] { "A.dll", "B.exe", "CPlugin.dll", "DPlugin.exe", "F.dll" }, host.Plugins.Select(x => x.FileName).OrderBy(x => x));
                // Newly found plug-ins start disabled.
                Assert.All(host.Plugins, x => Assert.False(x.Enabled));
                // No plug-in is enabled, so Start records no events.
                Assert.Empty(host.Events);
            }
        }

        [Fact]
        public void PluginsStartAfterThePluginsTheyRequire()
        {
            using (var host = new EditorHost())
            {
                // The fourth argument names the plug-in this one requires: A requires B, and B
                // requires C.
                host.AddPlugin("A", "APlugin.dll", "A", "\"B\"");
                host.AddPlugin("B", "BPlugin.dll", "B", "\"C\"");
                host.AddPlugin("C", "CPlugin.dll", "C");
                host.ShipProfile("APlugin.dll", "BPlugin.dll", "CPlugin.dll");
                host.Start();
                // Required plug-ins initialise first, so the expected order reverses the order
                // they were added in: C, B, A.
                Assert.Equal(new[] { "init C", "init B", "init A" }, host.Events.Where(x => x.StartsWith("init")));
            }
        }

        [Fact]
        public void PluginFailingInitIsReportedAndTheOthersStillStart()
        {
            using (var host = new EditorHost())
            {
                // The init argument is code that runs in the plug-in's init; here it throws.
                host.AddPlugin("Broken", "BrokenPlugin.dll", "Broken", init: "throw new InvalidOperationException(\"broken on purpose\")");
                host.AddPlugin("Alpha", "AlphaPlugin.dll", "Alpha");
                host.ShipProfile("BrokenPlugin.dll", "AlphaPlugin.dll");
                host.Start();
                Assert.Contains("Alpha tab", host.TabTexts);
                Assert.DoesNotContain("Broken tab", host.TabTexts);
                using (var dialog = new global::VRageEditor.Plugins(host.Editor, host.Plugins))
                {
                    dialog.Show();
                    var list = EditorHost.All<RadListControl>(dialog).Single();
                    // When the failed plug-in is selected in the dialog's list, the dialog's text
                    // box shows its exception message.
                    list.SelectedItem = list.Items.Single(x => x.Text == "Broken");
                    Assert.Contains("broken on purpose", EditorHost.All<RadTextBox>(dialog).Single().Text);
                }
            }
        }
    }
}
