using System.Drawing;

namespace VRage.RemoteClient.Core.Properties
{
    /// <summary>
    /// Blank placeholder images, embedded as the PNG files beside this class.
    /// </summary>
    internal static class Resources
    {
        static Bitmap Load(string name) { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(name + ".png")); }

        internal static Bitmap Connect_16x { get { return Load("Connect_16x"); } }
        internal static Bitmap Disconnect_16x { get { return Load("Disconnect_16x"); } }
        internal static Bitmap Stop_16x { get { return Load("Stop_16x"); } }
    }
}
