/*
 * Edits a campaign object builder through the designer-built controls. LoadData keeps a reference
 * to the builder and copies its name, image path, multiplayer flag, difficulty and localization
 * paths into the controls. After that, each control's event handler writes changes straight back
 * into that same builder. The name, image and multiplayer handlers do nothing while no builder is
 * loaded, but the difficulty, localization and menu-localization handlers use it directly, so
 * LoadData must run first.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VisualScriptingPlugin.Utils;
using VRage.FileSystem;
using VRage.Game.ObjectBuilders.Campaign;

namespace VisualScriptingPlugin
{
    public partial class WindowCampaignProperties : UserControl
    {
        /// <summary>
        /// Builder data for campaign
        /// </summary>
        private MyObjectBuilder_Campaign m_campaign;
        
        public WindowCampaignProperties()
        {
            InitializeComponent();
            m_imagePathTextBox.Enabled = false;
        }

        /// <summary>
        /// Load data for this control
        /// </summary>
        public void LoadData(MyObjectBuilder_Campaign ob)
        {
            // The builder is assigned before the controls are filled, so the change events those
            // assignments raise write the same values back instead of being skipped.
            m_campaign = ob;
            m_nameTextBox.Text    = ob.Name;
            m_imagePathTextBox.Text = ob.ImagePath;
            m_multiplayerCheckBox.Checked = ob.IsMultiplayer;
            // Difficulty is matched by prefix: "Easy…" gives 0, "Normal…" gives 1, and anything
            // else, such as "Hard", gives 2. A null or empty value leaves the current selection
            // unchanged.
            if(!string.IsNullOrEmpty(ob.Difficulty))
                m_difficultyComboBox.SelectedIndex = (ob.Difficulty.StartsWith("Easy")
                    ? 0
                    : ob.Difficulty.StartsWith("Normal")
                        ? 1
                        : 2);

            // Old rows are removed first so that loading another builder does not stack its paths
            // under the previous ones.
            ClearLocalizationEntries();
            foreach (var localizationPath in m_campaign.LocalizationPaths)
                AddLocalizationPathEntry(localizationPath);
        }

        private void m_nameTextBox_TextChanged(object sender, EventArgs e)
        {
            if(m_campaign != null)
                m_campaign.Name = m_nameTextBox.Text;
        }

        private void m_imagePathButton_Click(object sender, EventArgs e)
        {
            if (m_campaign != null)
            {
                OpenFileDialog fileDialog = new OpenFileDialog
                {
                    CheckFileExists = true,
                    DefaultExt = "PNG (*.png)|*.png",
                    FileName = MyFileSystem.ContentPath
                };
                
                fileDialog.FileOk += (o, args) =>
                {
                    // Files outside the content and mods folders are rejected; setting Cancel
                    // keeps the dialog open so the user can choose again.
                    if (!fileDialog.FileName.Contains(MyFileSystem.ContentPath) && !fileDialog.FileName.Contains(MyFileSystem.ModsPath))
                    {
                        args.Cancel = true;
                        return;
                    }

                    string value = VisualScriptingTools.ConvertPathToRelative(fileDialog.FileName);
                    m_imagePathTextBox.Text = value;
                    m_campaign.ImagePath = value;
                };
                fileDialog.ShowDialog();
            }
        }

        private void m_difficultyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the item text ("Easy", "Normal" or "Hard"), which LoadData maps back to an
            // index by prefix.
            m_campaign.Difficulty = m_difficultyComboBox.Text;
        }

        private void m_addLocalizationPathButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog browserDialog = new FolderBrowserDialog
            {
                SelectedPath = MyFileSystem.ContentPath
            };

            if(browserDialog.ShowDialog() != DialogResult.OK)
                return;

            string result = VisualScriptingTools.ConvertPathToRelative(browserDialog.SelectedPath);
            // If the conversion returns an empty or null string, nothing is added to the table or
            // the builder.
            if(string.IsNullOrEmpty(result)) return;

            AddLocalizationPathEntry(result);
            m_campaign.LocalizationPaths.Add(result);
        }

        private void ClearLocalizationEntries()
        {
            m_localizationTable.SuspendLayout();
            m_tableLayout.SuspendLayout();

            int rowsCount = m_localizationTable.RowCount;
            // Keeps two rows and removes row 1 RowCount − 2 times; for example, a RowCount of 5
            // removes three entry rows.
            for (int i = 2; i < rowsCount; i++)
                VisualScriptingTools.RemoveRow(m_localizationTable, 1);
            
            m_localizationTable.ResumeLayout(true);
            m_tableLayout.ResumeLayout(true);
        }

        private void AddLocalizationPathEntry(string directory)
        {
            // Each entry is inserted at row 1, so the newest path appears directly under the Add
            // path button, with its label in column 0 and its X button in column 1.
            VisualScriptingTools.NewFirstRow(m_localizationTable, 1, new RowStyle(SizeType.Absolute, 25));

            m_localizationTable.Controls.Add(new RadLabel
            {
                Text = directory,
                Dock = DockStyle.Fill,
                TextAlignment = System.Drawing.ContentAlignment.MiddleLeft
            }, 0, 1);

            RadButton sender;
            m_localizationTable.Controls.Add(
                sender = new RadButton
                {
                    Text = "X",
                    Dock = DockStyle.Fill
                }, 1, 1);

            sender.Click += LocalizationOnRemoveClicked;
            m_tableLayout.PerformLayout();
        }

        private void LocalizationOnRemoveClicked(object sender, EventArgs eventArgs)
        {
            RadButton button = sender as RadButton;
            // The row is looked up from the button's current position because rows shift as other
            // entries are added or removed.
            int indx = m_localizationTable.GetRow(button);
            
            Control label = m_localizationTable.GetControlFromPosition(0, indx);
            // Removes every builder path equal to this label's text, so duplicate paths all leave
            // the builder while only this one row is removed.
            m_campaign.LocalizationPaths.RemoveAll((path) => path == label.Text);
            
            VisualScriptingTools.RemoveRow(m_localizationTable, indx);
            // 25 matches the absolute height given to each entry row.
            m_tableLayout.VerticalScroll.Maximum -= 25;
        }

        private void m_menuLocalizationButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                Filter = "Localization Files (*.sbl)|*.sbl",
                CheckFileExists = true
            };

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                // The chosen file is wrapped in MyContentPath, and its Path is saved to the
                // builder and also shown as the button caption.
                MyContentPath path = new MyContentPath(fileDialog.FileName, null);
                m_campaign.DescriptionLocalizationFile = path.Path;
                m_menuLocalizationButton.Text = path.Path;
            }
        }

        private void m_multiplayerCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            if(m_campaign != null) m_campaign.IsMultiplayer = m_multiplayerCheckBox.Checked;
        }
    }
}
