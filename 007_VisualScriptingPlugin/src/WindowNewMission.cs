/*
 * Collects the settings for a new mission: a name, a world file, a loading image and a loading
 * text. The public properties read the controls directly, so they return whatever the form holds
 * at the moment they are read. The constructor sets the file filters on the two browse dialogs,
 * which can only happen after InitializeComponent has created the editors. Create checks the
 * inputs in a fixed order and sets DialogResult to OK only when every check passes, while Cancel
 * gets DialogResult.Cancel from the button's own setting. The loading text is never checked and
 * may be empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VRage.FileSystem;

namespace VisualScriptingPlugin
{
    public class WindowNewMission : RadForm
    {
        private IContainer components;
        private RadBrowseEditor beWorld;
        private RadLabel radLabel1;
        private RadTextBox txtMissionName;
        private RadLabel radLabel2;
        private RadLabel radLabel3;
        private RadBrowseEditor beLoadingImage;
        private RadTextBox txtLoadingText;
        private RadLabel radLabel4;
        private RadButton btnCreate;
        private RadButton btnCancel;

        public string MissionName { get { return txtMissionName.Text; } }
        public string WorldFile { get { return beWorld.Value; } }
        public string LoadingImage { get { return beLoadingImage.Value; } }
        public string LoadingText { get { return txtLoadingText.Text; } }

        public WindowNewMission()
        {
            InitializeComponent();
            // Dialog is cast with as, so if the editor's dialog is not an OpenFileDialog, its
            // filter and start folder are left unset.
            OpenFileDialog dialog = beWorld.Dialog as OpenFileDialog;
            if (dialog != null)
            {
                dialog.Filter = "World file (Sandbox.sbc)|Sandbox.sbc";
                // Browsing starts at MyFileSystem.SavesPath, and the filter matches only files
                // named exactly Sandbox.sbc.
                dialog.InitialDirectory = MyFileSystem.SavesPath;
            }
            dialog = beLoadingImage.Dialog as OpenFileDialog;
            if (dialog != null)
            {
                dialog.Filter = "PNG (*.png)|*.png|JPG (*.jpg)|*.jpg";
            }
            txtMissionName.Focus();
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            string name = txtMissionName.Text;
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show("Name can not be empty.");
                return;
            }
            // Refuses a name containing any character that is invalid in file names and reports
            // the first one found, in the order Path.GetInvalidFileNameChars returns them; for
            // example "a/b" is refused naming '/'.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                if (name.Contains(c))
                {
                    MessageBox.Show("There is invalid character in the name - " + c);
                    return;
                }
            }
            if (string.IsNullOrEmpty(WorldFile))
            {
                MessageBox.Show("You have to select the world.");
                return;
            }
            if (string.IsNullOrEmpty(LoadingImage))
            {
                MessageBox.Show("You have to select the loading image.");
                return;
            }
            // Existence is checked only after both paths are known to be non-empty, so an
            // unselected field gets the selection message rather than the does-not-exist one.
            if (!File.Exists(WorldFile))
            {
                MessageBox.Show("The world file does not exist.");
                return;
            }
            if (!File.Exists(LoadingImage))
            {
                MessageBox.Show("The loading image does not exist.");
                return;
            }
            // Setting DialogResult closes a modal form; every failed check above returns first,
            // leaving the form open for correction.
            DialogResult = DialogResult.OK;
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
            beWorld = new RadBrowseEditor();
            radLabel1 = new RadLabel();
            txtMissionName = new RadTextBox();
            radLabel2 = new RadLabel();
            radLabel3 = new RadLabel();
            beLoadingImage = new RadBrowseEditor();
            txtLoadingText = new RadTextBox();
            radLabel4 = new RadLabel();
            btnCreate = new RadButton();
            btnCancel = new RadButton();
            ((ISupportInitialize)beWorld).BeginInit();
            ((ISupportInitialize)radLabel1).BeginInit();
            ((ISupportInitialize)txtMissionName).BeginInit();
            ((ISupportInitialize)radLabel2).BeginInit();
            ((ISupportInitialize)radLabel3).BeginInit();
            ((ISupportInitialize)beLoadingImage).BeginInit();
            ((ISupportInitialize)txtLoadingText).BeginInit();
            ((ISupportInitialize)radLabel4).BeginInit();
            ((ISupportInitialize)btnCreate).BeginInit();
            ((ISupportInitialize)btnCancel).BeginInit();
            ((ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // beWorld
            beWorld.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            beWorld.Location = new Point(101, 38);
            beWorld.Name = "beWorld";
            beWorld.Size = new Size(328, 20);
            beWorld.TabIndex = 1;
            beWorld.Text = "radBrowseEditor1";
            // radLabel1
            radLabel1.Location = new Point(12, 13);
            radLabel1.Name = "radLabel1";
            radLabel1.Size = new Size(39, 18);
            radLabel1.TabIndex = 1;
            radLabel1.Text = "Name:";
            // txtMissionName
            txtMissionName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtMissionName.Location = new Point(101, 12);
            txtMissionName.Name = "txtMissionName";
            txtMissionName.Size = new Size(328, 20);
            txtMissionName.TabIndex = 0;
            // radLabel2
            radLabel2.Location = new Point(12, 40);
            radLabel2.Name = "radLabel2";
            radLabel2.Size = new Size(39, 18);
            radLabel2.TabIndex = 3;
            radLabel2.Text = "World:";
            // radLabel3
            radLabel3.Location = new Point(12, 66);
            radLabel3.Name = "radLabel3";
            radLabel3.Size = new Size(83, 18);
            radLabel3.TabIndex = 4;
            radLabel3.Text = "Loading Image:";
            // beLoadingImage
            beLoadingImage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            beLoadingImage.Location = new Point(101, 64);
            beLoadingImage.Name = "beLoadingImage";
            beLoadingImage.Size = new Size(328, 20);
            beLoadingImage.TabIndex = 2;
            beLoadingImage.Text = "radBrowseEditor1";
            // txtLoadingText
            txtLoadingText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtLoadingText.Location = new Point(101, 90);
            txtLoadingText.Name = "txtLoadingText";
            txtLoadingText.Size = new Size(328, 20);
            txtLoadingText.TabIndex = 3;
            // radLabel4
            radLabel4.Location = new Point(12, 91);
            radLabel4.Name = "radLabel4";
            radLabel4.Size = new Size(73, 18);
            radLabel4.TabIndex = 7;
            radLabel4.Text = "Loading Text:";
            // btnCreate
            btnCreate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCreate.Location = new Point(203, 117);
            btnCreate.Name = "btnCreate";
            btnCreate.Size = new Size(110, 24);
            btnCreate.TabIndex = 4;
            btnCreate.Text = "Create";
            btnCreate.Click += new EventHandler(btnCreate_Click);
            // btnCancel
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(319, 117);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(110, 24);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Cancel";
            // WindowNewMission
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(441, 148);
            Controls.Add(btnCancel);
            Controls.Add(btnCreate);
            Controls.Add(radLabel4);
            Controls.Add(txtLoadingText);
            Controls.Add(beLoadingImage);
            Controls.Add(radLabel3);
            Controls.Add(radLabel2);
            Controls.Add(txtMissionName);
            Controls.Add(radLabel1);
            Controls.Add(beWorld);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "WindowNewMission";
            RootElement.ApplyShapeToControl = true;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "New Mission";
            ((ISupportInitialize)beWorld).EndInit();
            ((ISupportInitialize)radLabel1).EndInit();
            ((ISupportInitialize)txtMissionName).EndInit();
            ((ISupportInitialize)radLabel2).EndInit();
            ((ISupportInitialize)radLabel3).EndInit();
            ((ISupportInitialize)beLoadingImage).EndInit();
            ((ISupportInitialize)txtLoadingText).EndInit();
            ((ISupportInitialize)radLabel4).EndInit();
            ((ISupportInitialize)btnCreate).EndInit();
            ((ISupportInitialize)btnCancel).EndInit();
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
