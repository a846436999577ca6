/*
 * Edits a scenario's localization files through a shared manager that the constructor creates and
 * stores in VisualScriptingTools. The left list mirrors the manager's loaded files, sorted by
 * their key, and the grid shows the selected file's key/value entries. Edits flow one way: any
 * cell change rewrites the selected file's whole entry list from the grid and flags the file
 * modified, while m_filling mutes that path during a refill. Each button action calls into the
 * manager and ends by rebuilding the list, and showing or hiding the form rebuilds it too.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Graph;
using Telerik.WinControls.UI;
using VisualScriptingPlugin.Nodes;
using VisualScriptingPlugin.Utils;
using VRage.Game.ObjectBuilders;
using VRageEditor.Managers.Logger;

namespace VisualScriptingPlugin
{
    /// <summary>
    /// The Localization Tool. It owns the scenario's localization files (the manager it creates):
    /// it lists them, edits the entries of the selected one, adds and deletes resources (a default
    /// .sbl with its .resx in the scenario's Localization folder), saves the modified files and
    /// exports or imports the default texts as CSV.
    /// </summary>
    public class WindowLocalization : RadForm
    {
        private readonly RadListControl m_files = new RadListControl { Dock = DockStyle.Left, Width = 240 };
        private readonly DataGridView m_entries = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly SaveFileDialog m_exportDialog = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", DefaultExt = "csv" };
        private readonly OpenFileDialog m_importDialog = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv" };
        /// <summary>
        /// True only while FillEntries rebuilds the grid, so any CellValueChanged raised during the
        /// refill cannot overwrite the file with a half-filled grid.
        /// </summary>
        private bool m_filling;

        /// <summary>
        /// List items carry the file object as their value. This is null when nothing is selected,
        /// including when the list is empty.
        /// </summary>
        private MyObjectBuilder_Localization SelectedFile => m_files.SelectedValue as MyObjectBuilder_Localization;

        public WindowLocalization()
        {
            Text = "Localization Tool";
            m_entries.Columns.Add("Key", "Key");
            m_entries.Columns.Add("Value", "Value");
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
            // Each pair is a caption, also used as the button's Name, and the action its click
            // runs.
            foreach (var button in new[] { Tuple.Create("New Resource", (Action)NewResource), Tuple.Create("Delete Resource", (Action)DeleteResource),
                Tuple.Create("Add Entry", (Action)AddEntry), Tuple.Create("Delete Entry", (Action)DeleteEntry), Tuple.Create("Save", (Action)Save),
                Tuple.Create("Export CSV", (Action)ExportCsv), Tuple.Create("Import CSV", (Action)ImportCsv) })
            {
                var radButton = new RadButton { Name = button.Item1, Text = button.Item1, AutoSize = true };
                // The foreach variable is fresh for each iteration, so every lambda calls its own
                // button's action.
                radButton.Click += (sender, e) => button.Item2();
                buttons.Controls.Add(radButton);
            }
            // WinForms docks the highest-indexed control first, so the top bar and the left list
            // take their space before the grid fills what remains.
            Controls.AddRange(new Control[] { m_entries, m_files, buttons });
            // Each new window replaces the shared manager that every other call here reads through
            // VisualScriptingTools.
            VisualScriptingTools.LocalizationManager = new MyLocalizationFileManager();
            // Runs on both showing and hiding.
            VisibleChanged += (sender, e) => RefreshFiles();
            m_files.SelectedIndexChanged += (sender, e) => FillEntries();
            m_entries.CellValueChanged += (sender, e) => CommitEntries();
        }

        /// <summary>
        /// Rebuilds the list and keeps the previously selected file if it is still loaded, matched
        /// by reference; otherwise it selects the first file, or none. FillEntries runs afterwards
        /// even when the selection did not change, so the grid always matches the selected file.
        /// </summary>
        public void RefreshFiles()
        {
            var selected = SelectedFile;
            m_files.Items.Clear();
            foreach (var file in VisualScriptingTools.LocalizationManager.LoadedFiles.OrderBy(pair => pair.Key))
                m_files.Items.Add(new RadListDataItem(file.Value.ResourceName + " (" + file.Value.Language + ")", file.Value));
            m_files.SelectedItem = m_files.Items.FirstOrDefault(item => item.Value == selected) ?? m_files.Items.FirstOrDefault();
            FillEntries();
        }

        private void FillEntries()
        {
            m_filling = true;
            m_entries.Rows.Clear();
            // With no selected file the grid stays empty.
            SelectedFile?.Entries.ForEach(entry => m_entries.Rows.Add(entry.Key, entry.Value));
            m_filling = false;
        }

        /// <summary>
        /// The grid's rows become the selected file's entries.
        /// </summary>
        private void CommitEntries()
        {
            var file = SelectedFile;
            if (m_filling || file == null)
                return;
            // Grid row order becomes entry order, and an empty cell becomes an empty string.
            // Because the grid does not allow user-added rows, there is no blank new-row
            // placeholder to be committed as an entry.
            file.Entries = m_entries.Rows.Cast<DataGridViewRow>().Select(row => new MyObjectBuilder_Localization.KeyEntry { Key = (string)row.Cells[0].Value ?? "", Value = (string)row.Cells[1].Value ?? "" }).ToList();
            file.Modified = true;
        }

        private void NewResource()
        {
            var scenario = MyInteractionHandler.Instance.CurrentScenario;
            if (scenario == null)
            {
                VisualScriptingTools.Log.AddLog("Open a scenario to add localization resources to it.", LogSeverity.Warning);
                return;
            }
            var nameForm = new TextEditForm { Text = "New resource", InputText = "Resource" };
            if (nameForm.ShowDialog() != DialogResult.OK || string.IsNullOrWhiteSpace(nameForm.InputText))
                return;

            // Example: scenario file C:\Work\Demo.scf and the input " Intro " give
            // C:\Work\Localization\Intro.sbl with ResXName Intro.resx.
            string name = nameForm.InputText.Trim();
            string folder = Path.Combine(Path.GetDirectoryName(MyInteractionHandler.Instance.CurrentScenarioFile), "Localization");
            string filePath = Path.Combine(folder, name + ".sbl");
            // A name is refused if the file exists on disk, or if a loaded file already has that
            // exact path as its key even though it is not yet saved.
            if (File.Exists(filePath) || VisualScriptingTools.LocalizationManager.LoadedFiles.Any(pair => pair.Key == filePath))
            {
                VisualScriptingTools.Log.AddLog("Localization file already exists: " + filePath, LogSeverity.Error);
                return;
            }
            var file = new MyObjectBuilder_Localization { Context = scenario.Name, ResourceName = name, Default = true, ResXName = name + ".resx", Modified = true };
            // The id is allocated before the file is added. DeleteResource later deletes by that
            // id.
            VisualScriptingTools.LocalizationManager.AllocateIdFor(file);
            // Creates the Localization folder when it is missing and does nothing when it exists.
            Directory.CreateDirectory(folder);
            VisualScriptingTools.LocalizationManager.AddNewFile(filePath, file);
            RefreshFiles();
            // Selecting the new file fills the grid with its entries through SelectedIndexChanged.
            m_files.SelectedItem = m_files.Items.First(item => item.Value == file);
        }

        private void DeleteResource()
        {
            var file = SelectedFile;
            // Nothing happens without a selection or without a Yes answer.
            if (file == null || RadMessageBox.Show("Delete every language of " + file.ResourceName + "?", "Delete " + file.ResourceName, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            // Deletes by the selected file's Id. The rebuilt list then falls back to the first
            // remaining file if the selected one is gone.
            VisualScriptingTools.LocalizationManager.DeleteResources(file.Id);
            RefreshFiles();
        }

        private void AddEntry()
        {
            if (SelectedFile == null)
                return;
            // Numbering starts at the row count and skips keys already in use: with three rows and
            // Key_3 taken, the new key is Key_4. The check reads the file's entries, which
            // CommitEntries keeps equal to the grid rows.
            int number = m_entries.Rows.Count;
            while (SelectedFile.Entries.Any(entry => entry.Key == "Key_" + number))
                number++;
            m_entries.Rows.Add("Key_" + number, "");
            // Commits explicitly, so the new row reaches the file and the file is flagged
            // modified.
            CommitEntries();
        }

        private void DeleteEntry()
        {
            // Several selected cells can share a row, so rows are deduplicated. The list is built
            // before any row is removed, so SelectedCells is not enumerated while rows are being
            // removed.
            foreach (var row in m_entries.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct().ToList())
                m_entries.Rows.Remove(row);
            // Commits even when nothing was removed, which still flags the selected file modified.
            CommitEntries();
        }

        private void Save()
        {
            // Saving is left to the manager. The call passes no file, so the selection plays no
            // part in it.
            VisualScriptingTools.LocalizationManager.SaveModifiedFiles();
        }

        private void ExportCsv()
        {
            if (m_exportDialog.ShowDialog() != DialogResult.OK)
                return;
            // WriteAllText replaces any existing file at the chosen path.
            File.WriteAllText(m_exportDialog.FileName, VisualScriptingTools.LocalizationManager.ExportDefaultsCSV());
            VisualScriptingTools.Log.AddLog("Localization exported: " + m_exportDialog.FileName);
        }

        /// <summary>
        /// Every file counts as modified after an import, since the entries of any of them may have
        /// been replaced.
        /// </summary>
        private void ImportCsv()
        {
            if (m_importDialog.ShowDialog() != DialogResult.OK)
                return;
            // A failed import is only logged. The files are still marked modified and the list is
            // still rebuilt.
            if (!VisualScriptingTools.LocalizationManager.ImportFromCSV(File.ReadAllText(m_importDialog.FileName)))
                VisualScriptingTools.Log.AddLog("Localization import failed: " + m_importDialog.FileName, LogSeverity.Error);
            foreach (var file in VisualScriptingTools.LocalizationManager.LoadedFiles)
                file.Value.Modified = true;
            RefreshFiles();
        }
    }
}
