// Stand-in for the engine's render device, render thread and window wrapper (VRageRender), written from this
// project's callers (the model viewer). There is no device: starting, ticking and switching settings do nothing.
using System.Windows.Forms;
using VRage.Library.Utils;
using VRageRender.ExternalApp;

namespace VRageRender
{
    public class MyDX11Render { }

    public class MyGameRenderComponent
    {
        public MyRenderThread RenderThread { get; private set; }

        /// <summary>
        /// Synchronous rendering: the caller produces each frame with RenderThread.TickSync.
        /// </summary>
        public void StartSync(MyGameTimer timer, MyRenderWindow window, MyRenderDeviceSettings settings, MyRenderQualityEnum renderQuality, float maxFrameRate)
        {
            RenderThread = new MyRenderThread();
        }

        public void Stop()
        {
            RenderThread = null;
        }
    }

    public class MyRenderThread
    {
        public void SwitchSettings(MyRenderDeviceSettings settings) { }
        public void TickSync() { }
    }

    /// <summary>
    /// Font data; the stand-in renderer draws no text, so nothing is read.
    /// </summary>
    public class MyFont
    {
        public MyFont(string fontFilePath, int spacing) { }
    }
}

namespace VRageRender.ExternalApp
{
    public class MyRenderWindow
    {
        public Control Control { get; set; }
        public Form TopLevelForm { get; set; }
    }
}
