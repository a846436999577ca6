namespace TestingTool.Forms
{
    partial class MaskChoice
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageListMasks = new System.Windows.Forms.ImageList(this.components);
            this.listViewMasks = new System.Windows.Forms.ListView();
            this.MaskOkButton = new System.Windows.Forms.Button();
            this.MaskCancelButton = new System.Windows.Forms.Button();
            this.MaskBrowseButton = new System.Windows.Forms.Button();
            this.openFileDialogMask = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // imageListMasks
            // 
            this.imageListMasks.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageListMasks.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListMasks.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // listViewMasks
            // 
            this.listViewMasks.Location = new System.Drawing.Point(12, 12);
            this.listViewMasks.MultiSelect = false;
            this.listViewMasks.Name = "listViewMasks";
            this.listViewMasks.Size = new System.Drawing.Size(430, 285);
            this.listViewMasks.TabIndex = 0;
            this.listViewMasks.UseCompatibleStateImageBehavior = false;
            this.listViewMasks.SelectedIndexChanged += new System.EventHandler(this.listViewMaks_SelectedIndexChanged);
            // 
            // MaskOkButton
            // 
            this.MaskOkButton.Location = new System.Drawing.Point(170, 311);
            this.MaskOkButton.Name = "MaskOkButton";
            this.MaskOkButton.Size = new System.Drawing.Size(75, 23);
            this.MaskOkButton.TabIndex = 1;
            this.MaskOkButton.Text = "Ok";
            this.MaskOkButton.UseVisualStyleBackColor = true;
            this.MaskOkButton.Click += new System.EventHandler(this.MaskOkButton_Click);
            // 
            // MaskCancelButton
            // 
            this.MaskCancelButton.Location = new System.Drawing.Point(251, 311);
            this.MaskCancelButton.Name = "MaskCancelButton";
            this.MaskCancelButton.Size = new System.Drawing.Size(75, 23);
            this.MaskCancelButton.TabIndex = 2;
            this.MaskCancelButton.Text = "Cancel";
            this.MaskCancelButton.UseVisualStyleBackColor = true;
            this.MaskCancelButton.Click += new System.EventHandler(this.MaskCancelButton_Click);
            // 
            // MaskBrowseButton
            // 
            this.MaskBrowseButton.Location = new System.Drawing.Point(12, 311);
            this.MaskBrowseButton.Name = "MaskBrowseButton";
            this.MaskBrowseButton.Size = new System.Drawing.Size(75, 23);
            this.MaskBrowseButton.TabIndex = 3;
            this.MaskBrowseButton.Text = "Browse Mask";
            this.MaskBrowseButton.UseVisualStyleBackColor = true;
            this.MaskBrowseButton.Click += new System.EventHandler(this.MaskBrowseButton_Click);
            // 
            // openFileDialogMask
            // 
            this.openFileDialogMask.Filter = "png files (*.png)|*.png";
            // 
            // MaskChoice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(454, 346);
            this.Controls.Add(this.MaskBrowseButton);
            this.Controls.Add(this.MaskCancelButton);
            this.Controls.Add(this.MaskOkButton);
            this.Controls.Add(this.listViewMasks);
            this.Name = "MaskChoice";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList imageListMasks;
        private System.Windows.Forms.ListView listViewMasks;
        private System.Windows.Forms.Button MaskOkButton;
        private System.Windows.Forms.Button MaskCancelButton;
        private System.Windows.Forms.Button MaskBrowseButton;
        private System.Windows.Forms.OpenFileDialog openFileDialogMask;
    }
}
