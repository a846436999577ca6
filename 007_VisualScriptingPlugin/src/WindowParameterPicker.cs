/*
 * Lets the user name a variable and pick its type from MyVisualScriptingProxy.SupportedTypes. Each
 * type becomes a drop-down item whose value is a ComboBoxCustomItem holding its readable name and
 * Type, and the Type property reads that back from the current selection. The name box strips
 * every character that is not a letter or underscore as it changes. Pressing Return in either
 * input hides the form rather than closing it, so the instance and its values stay in place for
 * the caller.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin
{
    public class WindowParameterPicker : RadForm
    {

        private IContainer components;
        private RadLabel label1;
        private RadLabel label2;
        private RadTextBox txtVariableName;
        private RadDropDownList comboBox1;

        /// <summary>
        /// SelectedItem is null when nothing is selected; the constructor selects the first item so
        /// a selection exists whenever at least one type is supported.
        /// </summary>
        public Type Type { get { return (comboBox1.SelectedItem.Value as ComboBoxCustomItem).Type; } }

        public string VariableName { get { return txtVariableName.Text; } set { txtVariableName.Text = value; } }

        public WindowParameterPicker()
        {
            InitializeComponent();
            foreach (Type type in MyVisualScriptingProxy.SupportedTypes)
            {
                RadListDataItem item = new RadListDataItem(
                    MyVisualScriptingProxy.ReadableName(type),
                    new ComboBoxCustomItem()
                    {
                        Name = MyVisualScriptingProxy.ReadableName(type),
                        Type = type
                    });
                comboBox1.Items.Add(item);                
            }
            comboBox1.SelectedIndex = 0;
        }

        private void txtVariableName_TextChanged(object sender, EventArgs e)
        {
            // Assigning Text here raises TextChanged again, but the second pass builds the same
            // string, so it stops there; for example "my var1" becomes "myvar".
            txtVariableName.Text = new string(txtVariableName.Text.Where(c => char.IsLetter(c) || c == '_').ToArray());
        }

        private void input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                Hide();
            }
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
            label1 = new RadLabel();
            label2 = new RadLabel();
            txtVariableName = new RadTextBox();
            comboBox1 = new RadDropDownList();
            ((ISupportInitialize)label1).BeginInit();
            ((ISupportInitialize)label2).BeginInit();
            ((ISupportInitialize)txtVariableName).BeginInit();
            ((ISupportInitialize)comboBox1).BeginInit();
            ((ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // label1
            label1.Location = new Point(5, 9);
            label1.Name = "label1";
            label1.Size = new Size(42, 18);
            label1.TabIndex = 0;
            label1.Text = "Name: ";
            // label2
            label2.Location = new Point(5, 35);
            label2.Name = "label2";
            label2.Size = new Size(36, 18);
            label2.TabIndex = 1;
            label2.Text = "Type: ";
            // txtVariableName
            txtVariableName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtVariableName.Location = new Point(53, 6);
            txtVariableName.Name = "txtVariableName";
            txtVariableName.Size = new Size(134, 20);
            txtVariableName.TabIndex = 0;
            txtVariableName.TextChanged += new EventHandler(txtVariableName_TextChanged);
            txtVariableName.KeyDown += new KeyEventHandler(input_KeyDown);
            // comboBox1
            comboBox1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            comboBox1.DropDownStyle = RadDropDownStyle.DropDownList;
            comboBox1.Location = new Point(53, 32);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(134, 20);
            comboBox1.TabIndex = 1;
            comboBox1.KeyDown += new KeyEventHandler(input_KeyDown);
            // WindowParameterPicker
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(199, 66);
            Controls.Add(comboBox1);
            Controls.Add(txtVariableName);
            Controls.Add(label2);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WindowParameterPicker";
            RootElement.ApplyShapeToControl = true;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Parameter";
            ((ISupportInitialize)label1).EndInit();
            ((ISupportInitialize)label2).EndInit();
            ((ISupportInitialize)txtVariableName).EndInit();
            ((ISupportInitialize)comboBox1).EndInit();
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Pairs a Type with its readable name; ToString returns the name, so the object appears as
        /// that name wherever it is turned into text.
        /// </summary>
        private class ComboBoxCustomItem
        {
            public Type Type;
            public string Name;

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
