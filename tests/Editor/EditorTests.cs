using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;

namespace VRage.Tests.Editor
{
    [Collection("Editor")]
    public class EditorTests
    {
        [Fact]
        public void Probe()
        {
            using (var host = new EditorHost())
            {
                host.AddPlugin("Alpha", "AlphaPlugin.dll", "Alpha");
                host.ShipProfile("AlphaPlugin.dll");
                host.Start();
                var settings = new VRageEditor.Settings(host.Editor, host.Plugins);
                settings.Show();
                EditorHost.Pump();
                var grid = EditorHost.All<RadPropertyGrid>(settings).Single();
                Console.WriteLine("obj " + grid.SelectedObject + " item " + grid.SelectedGridItem);
                var item = grid.SelectedGridItem;
                foreach (var m in item.GetType().GetMethods(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance).Where(x => x.Name.Contains("Value"))) Console.WriteLine(m);
                settings.Close();
            }
        }
    }
}
