/*
 * Dialog where the user ticks the bones that should not inherit rotation. On construction it
 * gathers every distinct bone name from the models in Utils.MyUsedMwms into a checked list. The
 * caller passes the current choice to SetSelectedBones, shows the form, and reads the ticked names
 * back with GetSelectedBones. OK and Cancel report their outcome through the DialogResult values
 * set on the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VRage.Game.Models;

namespace AnimationControllerPlugin
{
    public class WindowBoneIndependentRotation : Form
    {
        private IContainer components;
        private CheckedListBox lstBones;
        private Button btnOk;
        private Button btnCancel;
        private Button btnSelectAll;
        private Button btnUnselectAll;
        private Label label1;

        public WindowBoneIndependentRotation()
        {
            InitializeComponent();
            CollectBoneList();
        }

        /// <summary>
        /// SortedSet drops names shared between models and yields them in sorted order; models
        /// without bones are skipped.
        /// </summary>
        private void CollectBoneList()
        {
            SortedSet<string> boneList = new SortedSet<string>();
            foreach (MyModel model in Utils.MyUsedMwms.Models.Values)
            {
                if(model.Bones == null)
                    continue;
                foreach (var bone in model.Bones)
                {
                    boneList.Add(bone.Name);
                }
            }
            lstBones.Items.Clear();
            foreach (var boneName in boneList)
            {
                lstBones.Items.Add(boneName);
            }
        }

        public string[] GetSelectedBones()
        {
            return lstBones.CheckedItems.Cast<string>().ToArray();
        }

        /// <summary>
        /// Ticks each given name. Names not among the collected bones are appended already ticked,
        /// so GetSelectedBones still returns them. Null leaves the list as it is, but the list and
        /// both select buttons are enabled in every case.
        /// </summary>
        public void SetSelectedBones(string[] selectedBones)
        {
            if (selectedBones != null)
            {
                foreach (var boneName in selectedBones)
                {
                    int boneIndex = lstBones.FindStringExact(boneName);
                    if (boneIndex == -1)
                    {
                        // Add missing bone
                        lstBones.Items.Add(boneName, true);
                    }
                    else // Check if index was not already found
                    {
                        if(!lstBones.SelectedIndices.Contains(boneIndex))
                            lstBones.SetItemChecked(boneIndex, true);
                    }
                }
            }
            lstBones.Enabled = btnSelectAll.Enabled = btnUnselectAll.Enabled = true;
        }

        /// <summary>
        /// The button's DialogResult is set in InitializeComponent, so Close only dismisses the
        /// form and the caller reads OK or Cancel from the result.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This handler and the unselect handler do nothing while the list is disabled.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            if (!lstBones.Enabled)
                return;
            for (int i = 0; i < lstBones.Items.Count; i++)
                lstBones.SetItemChecked(i, true);
        }

        private void btnUnselectAll_Click(object sender, EventArgs e)
        {
            if (!lstBones.Enabled)
                return;
            for(int i = 0; i < lstBones.Items.Count; i++)
                lstBones.SetItemChecked(i, false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lstBones = new CheckedListBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.btnSelectAll = new Button();
            this.btnUnselectAll = new Button();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // lstBones
            // 
            this.lstBones.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstBones.CheckOnClick = true;
            this.lstBones.FormattingEnabled = true;
            this.lstBones.Location = new Point(12, 72);
            this.lstBones.Name = "lstBones";
            this.lstBones.Size = new Size(332, 574);
            this.lstBones.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(90, 661);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 29);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(193, 661);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 29);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnSelectAll.Location = new Point(12, 43);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new Size(92, 23);
            this.btnSelectAll.TabIndex = 4;
            this.btnSelectAll.Text = "Select &All";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new EventHandler(this.btnSelectAll_Click);
            // 
            // btnUnselectAll
            // 
            this.btnUnselectAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnUnselectAll.Location = new Point(110, 43);
            this.btnUnselectAll.Name = "btnUnselectAll";
            this.btnUnselectAll.Size = new Size(92, 23);
            this.btnUnselectAll.TabIndex = 5;
            this.btnUnselectAll.Text = "&Unselect All";
            this.btnUnselectAll.UseVisualStyleBackColor = true;
            this.btnUnselectAll.Click += new EventHandler(this.btnUnselectAll_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(204, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Selected bones do not inherit the rotation.";
            // 
            // WindowBoneIndependentRotation
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(356, 702);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnUnselectAll);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lstBones);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WindowBoneIndependentRotation";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Bones with independent rotation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
