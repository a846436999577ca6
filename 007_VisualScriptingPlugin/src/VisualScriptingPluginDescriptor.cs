using System.Drawing;

namespace VisualScriptingPlugin
{
    internal class VisualScriptingPluginDescriptor: VRageEditor.IVRageEditorPluginDescriptor
    {
        public string Name { get { return "Visual Scripting Tool"; } }
        public string Description { get { return "Plugin for creation of mission and general scripts using visual tools."; } }
        public string Author { get { return "NORTHWIND"; } }
        public string Copyright { get { return "© Northwind Studio 2018"; } }
        public int Version { get { return 1000002; } }
        
        /// <summary>
        /// Returns null for every path and size, so the host gets no icon image.
        /// </summary>
        public Image GetIcon(string pluginPath, int size)
        {
            return null;
        }

        public string[] RequiredPlugins { get { return null; } }
    }
}
