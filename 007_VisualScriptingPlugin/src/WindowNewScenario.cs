/*
 * Asks for a scenario name, which the ScenarioName property reads live from the text box. Create
 * rejects an empty name, or one with characters that are invalid in file names, by showing a
 * message and leaving the form open. Otherwise it sets DialogResult to OK and closes the form.
 * Cancel closes with DialogResult.Cancel through the button's setting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace VisualScriptingPlugin
{
    public class WindowNewScenario : RadForm
    {
        private IContainer components;
        private RadLabel radLabel1;
        private RadTextBox txtScenarioName;
        private RadButton btnCreate;
        private RadButton btnCancel;

        public string ScenarioName { get { return txtScenarioName.Text; } }

        public WindowNewScenario()
        {
            InitializeComponent();
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ScenarioName))
            {
                MessageBox.Show("Name can not be empty.");
                return;
            }
            foreach(char c in Path.GetInvalidFileNameChars())
            {
                if(ScenarioName.Contains(c))
                {
                    MessageBox.Show("There is invalid character in the name - " + c);
                    return;
                }
            }
            DialogResult = DialogResult.OK;
            // The explicit Close also closes the form when it is shown modelessly, where setting
            // DialogResult alone would not.
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            radLabel1 = new RadLabel();
            txtScenarioName = new RadTextBox();
            btnCreate = new RadButton();
            btnCancel = new RadButton();
            ((ISupportInitialize)radLabel1).BeginInit();
            ((ISupportInitialize)txtScenarioName).BeginInit();
            ((ISupportInitialize)btnCreate).BeginInit();
            ((ISupportInitialize)btnCancel).BeginInit();
            ((ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // radLabel1
            radLabel1.Location = new Point(12, 13);
            radLabel1.Name = "radLabel1";
            radLabel1.Size = new Size(39, 18);
            radLabel1.TabIndex = 4;
            radLabel1.Text = "Name:";
            // txtScenarioName
            txtScenarioName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtScenarioName.Location = new Point(57, 12);
            txtScenarioName.Name = "txtScenarioName";
            txtScenarioName.Size = new Size(340, 20);
            txtScenarioName.TabIndex = 5;
            // btnCreate
            btnCreate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCreate.Location = new Point(171, 38);
            btnCreate.Name = "btnCreate";
            btnCreate.Size = new Size(110, 24);
            btnCreate.TabIndex = 6;
            btnCreate.Text = "Create";
            btnCreate.Click += new EventHandler(btnCreate_Click);
            // btnCancel
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(287, 38);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(110, 24);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Cancel";
            // WindowNewScenario
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(409, 67);
            Controls.Add(btnCancel);
            Controls.Add(btnCreate);
            Controls.Add(txtScenarioName);
            Controls.Add(radLabel1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "WindowNewScenario";
            RootElement.ApplyShapeToControl = true;
            ShowIcon = false;
            Text = "New Scenario";
            ((ISupportInitialize)radLabel1).EndInit();
            ((ISupportInitialize)txtScenarioName).EndInit();
            ((ISupportInitialize)btnCreate).EndInit();
            ((ISupportInitialize)btnCancel).EndInit();
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
