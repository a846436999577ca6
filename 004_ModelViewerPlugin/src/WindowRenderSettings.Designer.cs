namespace ModelViewerPlugin
{
    partial class WindowRenderSettings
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
            this.RenderSettingsPropertyGrid = new Telerik.WinControls.UI.RadPropertyGrid();
            ((System.ComponentModel.ISupportInitialize)(this.RenderSettingsPropertyGrid)).BeginInit();
            this.SuspendLayout();
            // RenderSettingsPropertyGrid
            this.RenderSettingsPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RenderSettingsPropertyGrid.Location = new System.Drawing.Point(0, 0);
            this.RenderSettingsPropertyGrid.Name = "RenderSettingsPropertyGrid";
            this.RenderSettingsPropertyGrid.PropertySort = System.Windows.Forms.PropertySort.CategorizedAlphabetical;
            this.RenderSettingsPropertyGrid.Size = new System.Drawing.Size(284, 262);
            this.RenderSettingsPropertyGrid.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.RenderSettingsPropertyGrid.TabIndex = 0;
            this.RenderSettingsPropertyGrid.Text = "radPropertyGrid1";
            this.RenderSettingsPropertyGrid.ToolbarVisible = true;
            this.RenderSettingsPropertyGrid.PropertyValueChanged += new Telerik.WinControls.UI.PropertyGridItemValueChangedEventHandler(OnPropertyChanged);
            // RenderSettingsWindow
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.RenderSettingsPropertyGrid);
            this.Name = "RenderSettingsWindow";
            this.Text = "RenderSettingsWindow";
            ((System.ComponentModel.ISupportInitialize)(this.RenderSettingsPropertyGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private Telerik.WinControls.UI.RadPropertyGrid RenderSettingsPropertyGrid;

    }
}
