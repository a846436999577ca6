using System.ComponentModel;
using System.Windows.Forms;

namespace VisualScriptingPlugin
{
    partial class WindowAttachTool
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private TableLayoutPanel m_table;
        private Label label1;
        private TextBox m_nameTextBox;
        private Button m_confirm;
        private Button m_cancel;
        private CheckBox m_firstRunCheckbox;
        private Button m_resetSMButton;
        private Label label2;
        private TextBox m_customLoadingImageTextBox;
        private TextBox m_customLoadingTextTextBox;
        private Label label3;
        private Panel panel1;
        private Button m_removeImagePathButton;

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
            this.m_table = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.m_nameTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_customLoadingTextTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_removeImagePathButton = new System.Windows.Forms.Button();
            this.m_customLoadingImageTextBox = new System.Windows.Forms.TextBox();
            this.m_confirm = new System.Windows.Forms.Button();
            this.m_cancel = new System.Windows.Forms.Button();
            this.m_firstRunCheckbox = new System.Windows.Forms.CheckBox();
            this.m_resetSMButton = new System.Windows.Forms.Button();
            this.m_table.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_table
            // 
            this.m_table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_table.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.m_table.ColumnCount = 2;
            this.m_table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 65F));
            this.m_table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.m_table.Controls.Add(this.label1, 0, 0);
            this.m_table.Controls.Add(this.m_nameTextBox, 1, 0);
            this.m_table.Controls.Add(this.label2, 0, 1);
            this.m_table.Controls.Add(this.m_customLoadingTextTextBox, 1, 2);
            this.m_table.Controls.Add(this.label3, 0, 2);
            this.m_table.Controls.Add(this.panel1, 1, 1);
            this.m_table.Location = new System.Drawing.Point(0, 0);
            this.m_table.Name = "m_table";
            this.m_table.RowCount = 4;
            this.m_table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_table.Size = new System.Drawing.Size(440, 221);
            this.m_table.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(4, 1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(278, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "World name";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_nameTextBox
            // 
            this.m_nameTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_nameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_nameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_nameTextBox.Location = new System.Drawing.Point(289, 4);
            this.m_nameTextBox.Name = "m_nameTextBox";
            this.m_nameTextBox.Size = new System.Drawing.Size(147, 13);
            this.m_nameTextBox.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Location = new System.Drawing.Point(4, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(278, 26);
            this.label2.TabIndex = 4;
            this.label2.Text = "Loading Image";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_customLoadingTextTextBox
            // 
            this.m_customLoadingTextTextBox.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.m_customLoadingTextTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_customLoadingTextTextBox.Location = new System.Drawing.Point(289, 51);
            this.m_customLoadingTextTextBox.Name = "m_customLoadingTextTextBox";
            this.m_customLoadingTextTextBox.Size = new System.Drawing.Size(147, 20);
            this.m_customLoadingTextTextBox.TabIndex = 6;
            this.m_customLoadingTextTextBox.TextChanged += new System.EventHandler(this.m_customTextTextBox_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(4, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(278, 26);
            this.label3.TabIndex = 7;
            this.label3.Text = "Loading Text";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_removeImagePathButton);
            this.panel1.Controls.Add(this.m_customLoadingImageTextBox);
            this.panel1.Location = new System.Drawing.Point(289, 24);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(147, 20);
            this.panel1.TabIndex = 8;
            // 
            // m_removeImagePathButton
            // 
            this.m_removeImagePathButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_removeImagePathButton.Location = new System.Drawing.Point(129, 0);
            this.m_removeImagePathButton.Name = "m_removeImagePathButton";
            this.m_removeImagePathButton.Size = new System.Drawing.Size(18, 20);
            this.m_removeImagePathButton.TabIndex = 6;
            this.m_removeImagePathButton.Text = "c";
            this.m_removeImagePathButton.UseVisualStyleBackColor = true;
            this.m_removeImagePathButton.Click += new System.EventHandler(this.m_removeImagePathButton_Click);
            // 
            // m_customLoadingImageTextBox
            // 
            this.m_customLoadingImageTextBox.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.m_customLoadingImageTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_customLoadingImageTextBox.Location = new System.Drawing.Point(0, 0);
            this.m_customLoadingImageTextBox.Name = "m_customLoadingImageTextBox";
            this.m_customLoadingImageTextBox.Size = new System.Drawing.Size(147, 20);
            this.m_customLoadingImageTextBox.TabIndex = 5;
            this.m_customLoadingImageTextBox.Click += new System.EventHandler(this.m_customLoadingImageTextBox_Click);
            // 
            // m_confirm
            // 
            this.m_confirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_confirm.Location = new System.Drawing.Point(365, 227);
            this.m_confirm.Name = "m_confirm";
            this.m_confirm.Size = new System.Drawing.Size(75, 23);
            this.m_confirm.TabIndex = 1;
            this.m_confirm.Text = "Confirm";
            this.m_confirm.UseVisualStyleBackColor = true;
            this.m_confirm.Click += new System.EventHandler(this.m_confirm_Click);
            // 
            // m_cancel
            // 
            this.m_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancel.Location = new System.Drawing.Point(284, 227);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new System.Drawing.Size(75, 23);
            this.m_cancel.TabIndex = 2;
            this.m_cancel.Text = "Cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            this.m_cancel.Click += new System.EventHandler(this.m_cancel_Click);
            // 
            // m_firstRunCheckbox
            // 
            this.m_firstRunCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_firstRunCheckbox.AutoSize = true;
            this.m_firstRunCheckbox.Location = new System.Drawing.Point(6, 231);
            this.m_firstRunCheckbox.Name = "m_firstRunCheckbox";
            this.m_firstRunCheckbox.Size = new System.Drawing.Size(68, 17);
            this.m_firstRunCheckbox.TabIndex = 3;
            this.m_firstRunCheckbox.Text = "First Run";
            this.m_firstRunCheckbox.UseVisualStyleBackColor = true;
            this.m_firstRunCheckbox.CheckedChanged += new System.EventHandler(this.m_firstRunCheckbox_CheckedChanged);
            // 
            // m_resetSMButton
            // 
            this.m_resetSMButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_resetSMButton.Location = new System.Drawing.Point(80, 227);
            this.m_resetSMButton.Name = "m_resetSMButton";
            this.m_resetSMButton.Size = new System.Drawing.Size(75, 23);
            this.m_resetSMButton.TabIndex = 4;
            this.m_resetSMButton.Text = "Reset SM";
            this.m_resetSMButton.UseVisualStyleBackColor = true;
            this.m_resetSMButton.Click += new System.EventHandler(this.m_resetSMButton_Click);
            // 
            // WindowAttachTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(439, 250);
            this.Controls.Add(this.m_resetSMButton);
            this.Controls.Add(this.m_firstRunCheckbox);
            this.Controls.Add(this.m_cancel);
            this.Controls.Add(this.m_confirm);
            this.Controls.Add(this.m_table);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "WindowAttachTool";
            this.Text = "Attach dialog";
            this.m_table.ResumeLayout(false);
            this.m_table.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
