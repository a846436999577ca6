using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AnimationControllerPlugin.DataInteraction;
using AnimationControllerPlugin.Utils;
using VRage.Game.ObjectBuilders;

namespace AnimationControllerPlugin
{
    /// <summary>
    /// Edits a copy of a transition's conditions: a list of conjunctions, any of which lets the
    /// transition through, each a list of conditions that must all hold. GetConditions returns the
    /// edited copy, so Cancel leaves the transition as it was.
    /// </summary>
    public class WindowEditTransitionConditions : Form
    {
        private readonly List<MyObjectBuilder_AnimationSMConditionsConjunction> m_conjunctions = new List<MyObjectBuilder_AnimationSMConditionsConjunction>();

        private Label lblFromTo;
        private Label lblConjunctions;
        private Label lblConditions;
        private ListBox lstConjunctions;
        private ListBox lstConditions;
        private Button btnAddConjunction;
        private Button btnRemoveConjunction;
        private Button btnAddCondition;
        private Button btnRemoveCondition;
        private PropertyGrid propertiesCondition;
        private Button btnOk;
        private Button btnCancel;

        public WindowEditTransitionConditions()
        {
            InitializeComponent();
        }

        public void SetConditions(MyObjectBuilder_AnimationSMConditionsConjunction[] conditions)
        {
            m_conjunctions.Clear();
            if (conditions != null)
                m_conjunctions.AddRange(conditions.Select(x => (MyObjectBuilder_AnimationSMConditionsConjunction)x.Clone()));
            RefreshLists();
        }

        public void SetFromTo(string nodeFrom, string nodeTo)
        {
            lblFromTo.Text = "Transition " + nodeFrom + " -> " + nodeTo;
        }

        public MyObjectBuilder_AnimationSMConditionsConjunction[] GetConditions()
        {
            return m_conjunctions.ToArray();
        }

        private MyObjectBuilder_AnimationSMConditionsConjunction SelectedConjunction
        {
            get { return lstConjunctions.SelectedItem as MyObjectBuilder_AnimationSMConditionsConjunction; }
        }

        /// <summary>
        /// Refills both lists, keeping the selected indices where they still exist.
        /// </summary>
        private void RefreshLists()
        {
            int conjunctionIndex = lstConjunctions.SelectedIndex, conditionIndex = lstConditions.SelectedIndex;
            lstConjunctions.Items.Clear();
            lstConjunctions.Items.AddRange(m_conjunctions.ToArray());
            lstConjunctions.SelectedIndex = Math.Min(Math.Max(conjunctionIndex, 0), lstConjunctions.Items.Count - 1);
            RefreshConditions(conditionIndex);
        }

        private void RefreshConditions(int conditionIndex)
        {
            lstConditions.Items.Clear();
            var conjunction = SelectedConjunction;
            if (conjunction != null && conjunction.Conditions != null)
                lstConditions.Items.AddRange(conjunction.Conditions);
            lstConditions.SelectedIndex = Math.Min(Math.Max(conditionIndex, 0), lstConditions.Items.Count - 1);
            var condition = lstConditions.SelectedItem as MyObjectBuilder_AnimationSMCondition;
            propertiesCondition.SelectedObject = condition != null ? new MyConditionInteraction(condition) : null;
        }

        private void lstConjunctions_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshConditions(0);
        }

        private void lstConditions_SelectedIndexChanged(object sender, EventArgs e)
        {
            var condition = lstConditions.SelectedItem as MyObjectBuilder_AnimationSMCondition;
            propertiesCondition.SelectedObject = condition != null ? new MyConditionInteraction(condition) : null;
        }

        private void btnAddConjunction_Click(object sender, EventArgs e)
        {
            m_conjunctions.Add(new MyObjectBuilder_AnimationSMConditionsConjunction());
            lstConjunctions.SelectedIndex = -1;
            RefreshLists();
            lstConjunctions.SelectedIndex = lstConjunctions.Items.Count - 1;
        }

        private void btnRemoveConjunction_Click(object sender, EventArgs e)
        {
            if (SelectedConjunction == null)
                return;
            m_conjunctions.Remove(SelectedConjunction);
            RefreshLists();
        }

        private void btnAddCondition_Click(object sender, EventArgs e)
        {
            if (SelectedConjunction == null)
                btnAddConjunction_Click(sender, e);
            SelectedConjunction.Conditions = MyArrayUtils.AddElement(SelectedConjunction.Conditions, new MyConditionInteraction().ObjBuilderCondition);
            RefreshConditions(SelectedConjunction.Conditions.Length - 1);
        }

        private void btnRemoveCondition_Click(object sender, EventArgs e)
        {
            var condition = lstConditions.SelectedItem as MyObjectBuilder_AnimationSMCondition;
            if (condition == null)
                return;
            SelectedConjunction.Conditions = MyArrayUtils.RemoveElement(SelectedConjunction.Conditions, condition);
            RefreshLists();
        }

        private void propertiesCondition_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            RefreshLists();
        }

        private void InitializeComponent()
        {
            this.lblFromTo = new Label { Location = new Point(12, 9), AutoSize = true, Text = "Transition" };
            this.lblConjunctions = new Label { Location = new Point(12, 32), AutoSize = true, Text = "Any of:" };
            this.lblConditions = new Label { Location = new Point(12, 182), AutoSize = true, Text = "All of:" };
            this.lstConjunctions = new ListBox { Name = "lstConjunctions", Location = new Point(12, 50), Size = new Size(360, 95), IntegralHeight = false, TabIndex = 0 };
            this.btnAddConjunction = new Button { Name = "btnAddConjunction", Location = new Point(12, 150), Size = new Size(75, 23), Text = "Add", TabIndex = 1 };
            this.btnRemoveConjunction = new Button { Name = "btnRemoveConjunction", Location = new Point(93, 150), Size = new Size(75, 23), Text = "Remove", TabIndex = 2 };
            this.lstConditions = new ListBox { Name = "lstConditions", Location = new Point(12, 200), Size = new Size(360, 95), IntegralHeight = false, TabIndex = 3 };
            this.btnAddCondition = new Button { Name = "btnAddCondition", Location = new Point(12, 300), Size = new Size(75, 23), Text = "Add", TabIndex = 4 };
            this.btnRemoveCondition = new Button { Name = "btnRemoveCondition", Location = new Point(93, 300), Size = new Size(75, 23), Text = "Remove", TabIndex = 5 };
            this.propertiesCondition = new PropertyGrid { Name = "propertiesCondition", Location = new Point(12, 330), Size = new Size(360, 130), HelpVisible = false, ToolbarVisible = false, TabIndex = 6 };
            this.btnOk = new Button { Name = "btnOk", Location = new Point(216, 470), Size = new Size(75, 23), Text = "&OK", DialogResult = DialogResult.OK, TabIndex = 7 };
            this.btnCancel = new Button { Name = "btnCancel", Location = new Point(297, 470), Size = new Size(75, 23), Text = "&Cancel", DialogResult = DialogResult.Cancel, TabIndex = 8 };
            this.SuspendLayout();
            this.lstConjunctions.SelectedIndexChanged += new EventHandler(this.lstConjunctions_SelectedIndexChanged);
            this.lstConditions.SelectedIndexChanged += new EventHandler(this.lstConditions_SelectedIndexChanged);
            this.btnAddConjunction.Click += new EventHandler(this.btnAddConjunction_Click);
            this.btnRemoveConjunction.Click += new EventHandler(this.btnRemoveConjunction_Click);
            this.btnAddCondition.Click += new EventHandler(this.btnAddCondition_Click);
            this.btnRemoveCondition.Click += new EventHandler(this.btnRemoveCondition_Click);
            this.propertiesCondition.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propertiesCondition_PropertyValueChanged);
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(384, 505);
            this.Controls.AddRange(new Control[] { this.lblFromTo, this.lblConjunctions, this.lblConditions, this.lstConjunctions, this.btnAddConjunction, this.btnRemoveConjunction,
                this.lstConditions, this.btnAddCondition, this.btnRemoveCondition, this.propertiesCondition, this.btnOk, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WindowEditTransitionConditions";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Transition conditions";
            this.ResumeLayout(false);
        }
    }
}
