// Stand-in for the outside WinForms node-graph library (namespace Graph), written from this project's
// callers (002 controller rename, 007 script, state-machine and campaign editors): its two dialogs, a
// list (or drop-down) picker and a text editor.
using System.Windows.Forms;

namespace Graph
{
    public class SelectionForm : Form
    {
        private readonly ListBox m_list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly ComboBox m_comboBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
        private int m_selectedIndex = -1;

        public SelectionForm()
        {
            ClientSize = new System.Drawing.Size(260, 220);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            m_list.DoubleClick += (sender, e) => { if (m_list.SelectedIndex >= 0) { DialogResult = DialogResult.OK; } };
            Controls.Add(m_list);
            Controls.Add(m_comboBox);
            AddButtons(this);
        }

        public string[] Items { get; set; }

        public int SelectedIndex
        {
            get { return m_selectedIndex; }
            set { m_selectedIndex = value; }
        }

        public string SelectedItem
        {
            get { return Items != null && m_selectedIndex >= 0 && m_selectedIndex < Items.Length ? Items[m_selectedIndex] : null; }
        }

        // Shows the items in a drop-down box instead of a list.
        public void EnableDropDownMode()
        {
            m_list.Visible = false;
            m_comboBox.Visible = true;
            ClientSize = new System.Drawing.Size(260, m_comboBox.Height + 40);
        }

        private ListControl Active { get { return m_comboBox.Visible ? (ListControl)m_comboBox : m_list; } }

        protected override void OnLoad(System.EventArgs e)
        {
            var items = Items ?? new string[0];
            m_list.Items.AddRange(items);
            m_comboBox.Items.AddRange(items);
            if (m_selectedIndex >= 0 && m_selectedIndex < items.Length)
                Active.SelectedIndex = m_selectedIndex;
            base.OnLoad(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            m_selectedIndex = Active.SelectedIndex;
            base.OnFormClosing(e);
        }

        internal static void AddButtons(Form form)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            panel.Controls.Add(cancel);
            panel.Controls.Add(ok);
            form.Controls.Add(panel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
        }
    }

    public class TextEditForm : Form
    {
        // Enter confirms; Ctrl+Enter starts a new line.
        private readonly TextBox m_textBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };

        public TextEditForm()
        {
            ClientSize = new System.Drawing.Size(320, 120);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Controls.Add(m_textBox);
            SelectionForm.AddButtons(this);
        }

        public string InputText
        {
            get { return m_textBox.Text; }
            set { m_textBox.Text = value; }
        }
    }
}
