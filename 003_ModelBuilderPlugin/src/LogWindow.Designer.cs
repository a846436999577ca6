namespace ModelBuilderPlugin
{
    partial class LogWindow
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.logTextBox = new Telerik.WinControls.RichTextBox.RadRichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.logTextBox)).BeginInit();
            this.SuspendLayout();
            // 
            // logTextBox
            // 
            this.logTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logTextBox.HyperlinkToolTipFormatString = null;
            this.logTextBox.IsReadOnly = true;
            this.logTextBox.Location = new System.Drawing.Point(0, 0);
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.Size = new System.Drawing.Size(902, 429);
            this.logTextBox.TabIndex = 1;
            this.logTextBox.Text = "radRichTextBox1ghghj";
            this.logTextBox.ThemeName = "ControlDefault";
            // 
            // LogWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(902, 429);
            this.Controls.Add(this.logTextBox);
            this.Name = "LogWindow";
            this.Text = "LogWindow";
            ((System.ComponentModel.ISupportInitialize)(this.logTextBox)).EndInit();
            this.ResumeLayout(false);
        }

        private Telerik.WinControls.RichTextBox.RadRichTextBox logTextBox;
    }
}
