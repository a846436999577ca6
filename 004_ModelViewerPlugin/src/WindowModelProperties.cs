using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace ModelViewerPlugin
{
    /// <summary>
    /// The loaded model's properties, its mesh parts by material name and, for the chosen part, its material.
    /// </summary>
    public class WindowModelProperties : Form
    {
        private readonly RadPropertyGrid m_modelGrid = new RadPropertyGrid();
        private readonly RadListControl m_meshPartsList = new RadListControl();
        private readonly RadPropertyGrid m_materialGrid = new RadPropertyGrid();
        private MyModelProperties m_model;

        public WindowModelProperties()
        {
            m_modelGrid.Name = "m_modelGrid";
            m_modelGrid.Dock = DockStyle.Top;
            m_modelGrid.Height = 150;
            m_meshPartsList.Name = "m_meshPartsList";
            m_meshPartsList.Dock = DockStyle.Top;
            m_meshPartsList.Height = 120;
            m_meshPartsList.SelectedIndexChanged += (sender, e) => ShowMaterial(e.Position);
            m_materialGrid.Name = "m_materialGrid";
            m_materialGrid.Dock = DockStyle.Fill;
            // Docking takes the last added first, so the model grid ends up on top.
            Controls.Add(m_materialGrid);
            Controls.Add(m_meshPartsList);
            Controls.Add(m_modelGrid);
            Name = "WindowModelProperties";
            Text = "Model properties";
        }

        /// <summary>
        /// Takes a MyModelProperties; the first mesh part is chosen.
        /// </summary>
        public void ShowObject(object data)
        {
            m_model = data as MyModelProperties;
            m_modelGrid.SelectedObject = m_model;
            m_materialGrid.SelectedObject = null;
            m_meshPartsList.Items.Clear();
            if (m_model == null)
                return;
            foreach (var name in m_model.MeshParts)
                m_meshPartsList.Items.Add(new RadListDataItem(name));
            if (m_meshPartsList.Items.Count > 0)
                m_meshPartsList.SelectedIndex = 0;
        }

        private void ShowMaterial(int part)
        {
            var materials = m_model?.GetModelMaterials();
            m_materialGrid.SelectedObject = materials != null && part >= 0 && part < materials.Count ? new MyMaterialProperties(materials[part]) : null;
        }
    }
}
