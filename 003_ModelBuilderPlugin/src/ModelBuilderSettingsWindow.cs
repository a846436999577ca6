/*
 * A form holding only a property grid. ShowObject makes the grid edit the public properties of
 * whatever object it is given.
 */
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace ModelBuilderPlugin
{
    public partial class ModelBuilderSettingsWindow : Form
    {
        public ModelBuilderSettingsWindow()
        {
            InitializeComponent();
        }

        public void ShowObject(object data)
        {
            this.radPropertyGrid1.SelectedObject = data;
        }
    }
}
