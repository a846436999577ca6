using System;
using System.Drawing;
using System.Windows.Forms;

namespace AnimationControllerPlugin
{
    /// <summary>
    /// Picks the states a transition leads from and to when an end is a submachine node; an end with
    /// one state only shows its name.
    /// </summary>
    public class WindowSelectFromTo : Form
    {
        private Label lblFrom;
        private Label lblTo;
        private ComboBox cmbFrom;
        private ComboBox cmbTo;
        private Label lblSingleFrom;
        private Label lblSingleTo;
        private Button btnOk;
        private Button btnCancel;

        public WindowSelectFromTo()
        {
            InitializeComponent();
        }

        public void AddNodesToLists(string[] nodesFrom, string[] nodesTo)
        {
            FillList(cmbFrom, lblSingleFrom, nodesFrom);
            FillList(cmbTo, lblSingleTo, nodesTo);
        }

        private static void FillList(ComboBox list, Label singleNode, string[] nodes)
        {
            list.Items.Clear();
            list.Items.AddRange(nodes);
            list.SelectedIndex = nodes.Length > 0 ? 0 : -1;
            list.Visible = nodes.Length > 1;
            singleNode.Text = nodes.Length == 1 ? nodes[0] : "";
            singleNode.Visible = !list.Visible;
        }

        /// <summary>
        /// Selects the given ends where the lists hold them.
        /// </summary>
        public void TrySelect(string nodeFrom, string nodeTo)
        {
            if (nodeFrom != null && cmbFrom.Items.Contains(nodeFrom))
                cmbFrom.SelectedItem = nodeFrom;
            if (nodeTo != null && cmbTo.Items.Contains(nodeTo))
                cmbTo.SelectedItem = nodeTo;
        }

        public string GetSelectedNodeFrom()
        {
            return cmbFrom.SelectedItem as string;
        }

        public string GetSelectedNodeTo()
        {
            return cmbTo.SelectedItem as string;
        }

        private void InitializeComponent()
        {
            this.lblFrom = new Label { Location = new Point(12, 15), AutoSize = true, Text = "From:" };
            this.lblTo = new Label { Location = new Point(12, 45), AutoSize = true, Text = "To:" };
            this.cmbFrom = new ComboBox { Name = "cmbFrom", Location = new Point(60, 12), Size = new Size(260, 21), DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 0 };
            this.cmbTo = new ComboBox { Name = "cmbTo", Location = new Point(60, 42), Size = new Size(260, 21), DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 1 };
            this.lblSingleFrom = new Label { Location = new Point(60, 15), AutoSize = true };
            this.lblSingleTo = new Label { Location = new Point(60, 45), AutoSize = true };
            this.btnOk = new Button { Name = "btnOk", Location = new Point(164, 76), Size = new Size(75, 23), Text = "&OK", DialogResult = DialogResult.OK, TabIndex = 2 };
            this.btnCancel = new Button { Name = "btnCancel", Location = new Point(245, 76), Size = new Size(75, 23), Text = "&Cancel", DialogResult = DialogResult.Cancel, TabIndex = 3 };
            this.SuspendLayout();
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(332, 111);
            this.Controls.AddRange(new Control[] { this.lblFrom, this.lblTo, this.cmbFrom, this.cmbTo, this.lblSingleFrom, this.lblSingleTo, this.btnOk, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WindowSelectFromTo";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select transition states";
            this.ResumeLayout(false);
        }
    }
}
