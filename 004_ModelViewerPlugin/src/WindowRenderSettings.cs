/*
 * Shows any object in a docked property grid and lets the user edit it. When the shown object is a
 * MyRenderSettingsProperties, every edited value triggers that object's Update method. ShowObject
 * swaps in a new object while the change handler is detached.
 */
using System.Windows.Forms;
using VRage.Utils;
using VRageMath;
using VRageRender;
using Telerik.WinControls.UI;
using System.Xml.Serialization;
using VRage.FileSystem;

namespace ModelViewerPlugin
{
    public partial class WindowRenderSettings : Form
    {
        public WindowRenderSettings()
        {
            InitializeComponent();
        }

        private void OnPropertyChanged(object sender, PropertyGridItemValueChangedEventArgs e)
        {
            if (RenderSettingsPropertyGrid.SelectedObject is MyRenderSettingsProperties)
            {
                (RenderSettingsPropertyGrid.SelectedObject as MyRenderSettingsProperties).Update();
            }
        }

        public void ShowObject(object data)
        {
            // The handler is detached while the new object is assigned, so no change event raised
            // by the swap reaches OnPropertyChanged.
            RenderSettingsPropertyGrid.PropertyValueChanged -= OnPropertyChanged;
            RenderSettingsPropertyGrid.SelectedObject = data;
            RenderSettingsPropertyGrid.PropertyValueChanged += OnPropertyChanged;
        }
    }
}
