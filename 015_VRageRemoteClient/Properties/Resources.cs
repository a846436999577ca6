using System.Drawing;

namespace VRage.RemoteClient.Properties
{
    /// <summary>
    /// Blank placeholder images, embedded as the PNG files beside this class.
    /// </summary>
    internal static class Resources
    {
        static Bitmap Load(string name) { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(name + ".png")); }

        internal static Bitmap ConnectFilled_16x { get { return Load("ConnectFilled_16x"); } }
        internal static Bitmap Close_red_16x { get { return Load("Close_red_16x"); } }
    }
}
