/*
 * A dialog listing the plugins that have descriptors. Selecting a plugin fills the Enabled box,
 * the icon and an info panel from its descriptor. Toggling the box initializes or closes the
 * plugin, saves the editor settings and redraws the panel. The m_updating flag separates the
 * handler's own writes to the box from user clicks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Data;

namespace VRageEditor
{
    /// <summary>
    /// Lists the plugins found on disk with their descriptors and errors, and enables or disables them.
    /// </summary>
    public class Plugins : RadForm
    {
        private readonly VRageEditor m_editor;
        private readonly RadListControl m_pluginList = new RadListControl();
        private readonly RadCheckBox m_enabledCheckBox = new RadCheckBox();
        private readonly RadTextBox m_infoTextBox = new RadTextBox();
        private readonly PictureBox m_icon = new PictureBox();
        /// <summary>
        /// True while the selection handler sets the check box, so EnabledCheckBox_CheckedChanged
        /// ignores that change instead of initializing or closing the plugin.
        /// </summary>
        private bool m_updating;

        public Plugins(VRageEditor editor, List<VRageEditor.PluginInfo> plugins)
        {
            m_editor = editor;
            Text = "Plugins";
            Size = new Size(640, 420);
            StartPosition = FormStartPosition.CenterParent;

            m_pluginList.Dock = DockStyle.Left;
            m_pluginList.Width = 220;
            m_icon.SetBounds(230, 10, 32, 32);
            m_icon.SizeMode = PictureBoxSizeMode.Zoom;
            m_enabledCheckBox.Text = "Enabled";
            m_enabledCheckBox.SetBounds(272, 16, 200, 24);
            m_infoTextBox.Multiline = true;
            m_infoTextBox.ReadOnly = true;
            m_infoTextBox.ScrollBars = ScrollBars.Both;
            m_infoTextBox.SetBounds(230, 50, 390, 320);
            m_infoTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { m_icon, m_enabledCheckBox, m_infoTextBox, m_pluginList });

            // Plugins without a descriptor are left out, since the item text and the info panel
            // read it. Each item's value is the PluginInfo itself.
            foreach (var plugin in plugins.Where(x => x.Descriptor != null))
                m_pluginList.Items.Add(new RadListDataItem(plugin.Descriptor.Name, plugin));

            // Handlers are attached before the first item is selected, so that selection fills the
            // panel through the handler.
            m_pluginList.SelectedIndexChanged += PluginList_SelectedIndexChanged;
            m_enabledCheckBox.CheckedChanged += EnabledCheckBox_CheckedChanged;
            if (m_pluginList.Items.Count > 0)
                m_pluginList.SelectedItem = m_pluginList.Items[0];
        }

        private VRageEditor.PluginInfo SelectedPlugin
        {
            // Null when nothing is selected, and both handlers then return early.
            get { return m_pluginList.SelectedValue as VRageEditor.PluginInfo; }
        }

        private void PluginList_SelectedIndexChanged(object sender, PositionChangedEventArgs e)
        {
            var plugin = SelectedPlugin;
            if (plugin == null)
                return;
            var descriptor = plugin.Descriptor;
            m_updating = true;
            m_enabledCheckBox.Checked = plugin.Enabled;
            m_updating = false;
            // The icon is looked up in the folder of the plugin's file, at 32 pixels.
            m_icon.Image = descriptor.GetIcon(Path.GetDirectoryName(plugin.FilePath), 32);
            // The last line shows the error only for a plugin that is enabled but failed to
            // initialize; otherwise it stays blank.
            m_infoTextBox.Lines = new[]
            {
                "Name: " + descriptor.Name,
                "Author: " + descriptor.Author,
                "Version: " + descriptor.Version,
                "Copyright: " + descriptor.Copyright,
                "File: " + plugin.FilePath,
                "Description: " + descriptor.Description,
                "",
                plugin.Enabled && !plugin.SuccessInit ? "Error: " + plugin.ErrorMessage : "",
            };
        }

        private void EnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var plugin = SelectedPlugin;
            if (m_updating || plugin == null)
                return;
            plugin.Enabled = m_enabledCheckBox.Checked;
            // Enabling initializes the plugin at once and disabling closes it; either way the new
            // state is saved.
            if (plugin.Enabled)
                m_editor.InitPlugin(plugin);
            else
                m_editor.ClosePlugin(plugin);
            m_editor.SaveEditorSettings();
            // Redraws the panel with null arguments, which the handler does not read, so a failed
            // initialization shows its error immediately.
            PluginList_SelectedIndexChanged(this, null);
        }
    }
}
