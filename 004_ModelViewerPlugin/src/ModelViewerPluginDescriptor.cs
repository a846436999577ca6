using System;
using System.Drawing;
using System.IO;
using VRageEditor;

namespace ModelViewerPlugin
{
    /// <summary>
    /// Metadata the editor reads to list this plugin.
    /// </summary>
    public class ModelViewerPluginDescriptor : IVRageEditorPluginDescriptor
    {
        public string Name
        {
            get { return "Model viewer"; }
        }

        public string Description
        {
            get { return "Plugin for viewing mwm models, their properties, materials and debug views."; }
        }

        public string Author
        {
            get { return "Alex Sample"; }
        }

        public string Copyright
        {
            get { return "© Example Studio 2015"; }
        }

        public int Version
        {
            get { return 1000001; }
        }

        /// <summary>
        /// The size argument is ignored, so every size gets the same file from the Content folder
        /// under pluginPath.
        /// </summary>
        public Image GetIcon(string pluginPath, int size)
        {
            return Image.FromFile(Path.Combine(pluginPath, "Content", "icon32.png"));
        }

        public string[] RequiredPlugins
        {
            get { return null; }
        }
    }
}
