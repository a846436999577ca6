using System.Drawing;
using System.Resources;

namespace AnimationControllerPlugin.Properties
{
    /// <summary>
    /// The plug-in's images, from Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager m_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return m_resourceManager ?? (m_resourceManager = new ResourceManager("AnimationControllerPlugin.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static Bitmap add { get { return (Bitmap)ResourceManager.GetObject("add"); } }
        internal static Bitmap remove { get { return (Bitmap)ResourceManager.GetObject("remove"); } }
        internal static Bitmap up { get { return (Bitmap)ResourceManager.GetObject("up"); } }
        internal static Bitmap down { get { return (Bitmap)ResourceManager.GetObject("down"); } }
        internal static Bitmap sm { get { return (Bitmap)ResourceManager.GetObject("sm"); } }
    }
}
