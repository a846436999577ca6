/*
 * One property grid fills the form and shows whatever object ShowObject was last given, with its
 * properties grouped by category and sorted by name within each group; the window keeps no other
 * state.
 */
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace ModelViewerPlugin
{
    /// <summary>
    /// Edits the debug-draw options in place; the debug draw reads them every frame.
    /// </summary>
    public class WindowModelDebugDraw : Form
    {
        private readonly RadPropertyGrid m_debugDrawGrid = new RadPropertyGrid();

        public WindowModelDebugDraw()
        {
            m_debugDrawGrid.Name = "m_debugDrawGrid";
            m_debugDrawGrid.Dock = DockStyle.Fill;
            m_debugDrawGrid.PropertySort = PropertySort.CategorizedAlphabetical;
            Controls.Add(m_debugDrawGrid);
            Name = "WindowModelDebugDraw";
            Text = "Model debug draw";
        }

        public void ShowObject(object data)
        {
            m_debugDrawGrid.SelectedObject = data;
        }
    }
}
