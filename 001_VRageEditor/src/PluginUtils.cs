/*
 * Puts a new form of type T into a docked host window, reusing a window that has the same name or
 * adding a new document.
 */
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI.Docking;

namespace VRageEditor
{
    public class PluginUtils
    {
        public static DockWindow CreateDockWindow<T>(Telerik.WinControls.UI.Docking.RadDock dock, string windowName, string windowText, ref T m_windowMember) where T : Form, new()
        {
            // A matching name reuses that window and reloads its content with the new form, so no
            // duplicate document is added.
            var window = dock.DockWindows.FirstOrDefault(x => x.Name == windowName);
            m_windowMember = new T();
            if (window == null)
            {
                window = new HostWindow(m_windowMember);
                window.Name = windowName;
                dock.AddDocument(window);
            }
            else
            {
                ((HostWindow)window).LoadContent(m_windowMember);
            }

            window.Text = windowText;

            return window;
        }
    }
}
