/*
 * A dialog that lists the running plugins with settings and shows the selected plugin's settings
 * object in a property grid. The grid edits that object directly, and each change is also reported
 * to the object when it implements IVRageEditorPluginSettings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Data;

namespace VRageEditor
{
    /// <summary>
    /// Shows the settings of each running plugin in a property grid; changes go to the plugin's settings object.
    /// </summary>
    public class Settings : RadForm
    {
        private readonly RadListControl m_pluginList = new RadListControl();
        private readonly RadPropertyGrid m_propertyGrid = new RadPropertyGrid();

        public Settings(VRageEditor editor, List<VRageEditor.PluginInfo> plugins)
        {
            Text = "Settings";
            Size = new Size(640, 480);
            StartPosition = FormStartPosition.CenterParent;
            m_pluginList.Dock = DockStyle.Left;
            m_pluginList.Width = 200;
            m_propertyGrid.Dock = DockStyle.Fill;
            Controls.AddRange(new Control[] { m_propertyGrid, m_pluginList });

            // Only plugins that are enabled and initialized and that expose a settings object are
            // listed. The item's value is that settings object, not the PluginInfo.
            foreach (var plugin in plugins.Where(x => x.Enabled && x.SuccessInit && x.Instance != null && x.Instance.Settings != null))
                m_pluginList.Items.Add(new RadListDataItem(plugin.Descriptor.Name, plugin.Instance.Settings));

            // The grid edits whatever object is selected, or shows nothing when the selection is
            // empty.
            m_pluginList.SelectedIndexChanged += (sender, e) => m_propertyGrid.SelectedObject = m_pluginList.SelectedValue;
            m_propertyGrid.PropertyValueChanged += PropertyGrid_PropertyValueChanged;
            if (m_pluginList.Items.Count > 0)
                m_pluginList.SelectedItem = m_pluginList.Items[0];
        }

        private void PropertyGrid_PropertyValueChanged(object sender, PropertyGridItemValueChangedEventArgs e)
        {
            // Settings objects that don't implement the interface still receive the edit through
            // the grid but get no notification.
            var settings = m_propertyGrid.SelectedObject as IVRageEditorPluginSettings;
            if (settings != null)
                settings.PropertyValueChanged(sender, e);
        }
    }
}
