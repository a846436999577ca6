using System.Drawing;
using VRageEditor;

namespace AnimationControllerPlugin
{
    class AnimationControllerPluginDescriptor : IVRageEditorPluginDescriptor
    {
        public string Name
        {
            get
            {
                return "Animation controller tool";
            }
        }

        public string Description
        {
            get
            {
                return "Plugin for creating animation controllers used for new characters.";
            }
        }

        public string Author
        {
            get
            {
                return "John Doe";
            }
        }

        public string Copyright
        {
            get
            {
                return "© Example Studio 2015";
            }
        }

        public int Version
        {
            get
            {
                return 1000001;
            }
        }

        /// <summary>
        /// Returns null for every path and size, so no icon is provided.
        /// </summary>
        public Image GetIcon(string pluginPath, int size)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no required plugins.
        /// </summary>
        public string[] RequiredPlugins
        {
            get
            {
                return null;
            }
        }
    }
}
