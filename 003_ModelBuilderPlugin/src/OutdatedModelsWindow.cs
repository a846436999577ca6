using System;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace ModelBuilderPlugin
{
    /// <summary>
    /// Lists the scene files whose models are outdated, all checked. "Select for build" makes the
    /// checked ones the session's build selection in the builder window.
    /// </summary>
    public class OutdatedModelsWindow : Form
    {
        ModelBuilderWindow m_builderWindow;
        CheckedListBox m_modelsList = new CheckedListBox { Name = "m_modelsList", Dock = DockStyle.Fill, CheckOnClick = true };
        RadButton m_selectButton = new RadButton { Name = "m_selectButton", Dock = DockStyle.Bottom, Text = "Select for build" };

        public OutdatedModelsWindow(ModelBuilderWindow builderWindow)
        {
            m_builderWindow = builderWindow;
            Text = "Outdated models";
            Width = 600;
            Height = 400;
            Controls.Add(m_modelsList);
            Controls.Add(m_selectButton);
            m_selectButton.Click += m_selectButton_Click;
        }

        public void addModel(string path)
        {
            m_modelsList.Items.Add(path, true);
        }

        void m_selectButton_Click(object sender, EventArgs e)
        {
            m_builderWindow.SelectFiles(m_modelsList.CheckedItems.Cast<string>());
            Close();
        }
    }
}
