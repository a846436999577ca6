/*
 * Timer expiry or Proceed closes the dialog with OK; Stop or ESC returns Cancel.
 */
using System;
using System.Windows.Forms;

namespace TestingTool.Forms
{
    public partial class StopTesting : Form
    {
        public StopTesting()
        {
            InitializeComponent();
        }

        private void stopTimer_Tick(object sender, EventArgs e)
        {
            Close();
            DialogResult = DialogResult.OK;
        }
    }
}
