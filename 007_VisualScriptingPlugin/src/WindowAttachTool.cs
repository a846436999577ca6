/*
 * Lets a user edit one world XML file in place. LoadWorldData reads the file through UnwrapGZip
 * and keeps references to the elements the dialog edits. InitTable then adds rows for level
 * scripts and state machines below the three fixed rows built in the designer. Every control event
 * changes those elements in the in-memory document at once. Nothing reaches disk until Confirm
 * saves the whole document back to the same path, and Cancel just closes, dropping every edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using VisualScriptingPlugin.Utils;
using VRage.FileSystem;

namespace VisualScriptingPlugin
{
    public partial class WindowAttachTool : Form
    {
        private string m_filepath;
        /// <summary>
        /// These elements all live inside m_document, so changing them changes what Confirm saves.
        /// All except the session name and the two loading-screen elements come from the visual
        /// script manager session component.
        /// </summary>
        private XElement m_levelScripts;
        private XElement m_stateMachines;
        private XElement m_firstRun;
        private XElement m_sessionName;
        private XElement m_activeStateMachines;
        private XDocument m_document;
        private XElement m_customLoadingScreenImage;
        private XElement m_customLoadingText;

        public WindowAttachTool(string filePath)
        {
            InitializeComponent();
            m_filepath = filePath;
            // Lets rows be added past RowCount as the script lists grow.
            m_table.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            // If loading fails, the element fields stay null and the controls are left unfilled.
            if (LoadWorldData())
            {
                InitTable();
                m_nameTextBox.Text = m_sessionName.Value;
                // The handler is attached after the text is set, so filling the box does not write
                // back into the document.
                m_nameTextBox.TextChanged += NameTextBoxOnTextChanged;
                m_customLoadingImageTextBox.ReadOnly = true;
                m_customLoadingImageTextBox.Text = m_customLoadingScreenImage.Value;
                m_customLoadingTextTextBox.Text = m_customLoadingText.Value;
                // bool.Parse ignores case, but the checkbox handler writes back only lowercase
                // "true" or "false".
                m_firstRunCheckbox.Checked = bool.Parse(m_firstRun.Value);
            }
        }

        private void NameTextBoxOnTextChanged(object sender, EventArgs eventArgs)
        {
            // An empty name is ignored, so the element keeps the last non-empty name typed.
            if (string.IsNullOrEmpty(m_nameTextBox.Text))
            {
                return;
            }
            m_sessionName.Value = m_nameTextBox.Text;
        }

        private bool LoadWorldData()
        {
            try
            {
                using (var file = MyFileSystem.OpenRead(m_filepath).UnwrapGZip())
                {
                    m_document = XDocument.Load(file);
                }
                var root = m_document.Root;
                // The component is chosen by comparing its first attribute's value with the type
                // name. If SessionComponents, this component or ScriptStateMachineManager is
                // missing, a null dereference throws and the catch handles it.
                var sessionComponents = root.Element("SessionComponents").Elements().FirstOrDefault(element =>
                    element.FirstAttribute.Value == "MyObjectBuilder_VisualScriptManagerSessionComponent"); 
                m_levelScripts = sessionComponents.Element("LevelScriptFiles");
                m_stateMachines = sessionComponents.Element("StateMachines");
                m_firstRun = sessionComponents.Element("FirstRun");
                m_sessionName = root.Element("SessionName");
                m_activeStateMachines =
                    sessionComponents.Element("ScriptStateMachineManager").Element("ActiveStateMachines");

                m_customLoadingScreenImage = root.Element("CustomLoadingScreenImage");
                m_customLoadingText = root.Element("CustomLoadingScreenText");

                // Missing loading-screen elements are created and appended to the root, so later
                // edits have a target. They are saved even if left empty.
                if (m_customLoadingScreenImage == null)
                {
                    m_customLoadingScreenImage = new XElement("CustomLoadingScreenImage");
                    root.Add(m_customLoadingScreenImage);
                }

                if (m_customLoadingText == null)
                {
                    m_customLoadingText = new XElement("CustomLoadingScreenText");
                    root.Add(m_customLoadingText);
                }
            }
            catch (Exception )
            {
                VisualScriptingTools.Log.AddLog("Unable to initialize Attach tool. Wrong file format?", VRageEditor.Managers.Logger.LogSeverity.Error);
                Close();
                return false;
            }

            return true;
        }

        private void InitTable()
        {
            // Rows 0 to 2 belong to the designer controls. The header takes row 3 and entries
            // start at row 4. With two level scripts, for example, they take rows 4 and 5, the add
            // button row 6, the State Machines header row 7, and state machines start at row 8.
            var boldFont = new Font("Microsoft Sans Serif", 12, FontStyle.Bold);
            var levelScriptsLabel = new Label { Text = "Level Scripts", Font = boldFont, Dock = DockStyle.Fill };
            m_table.Controls.Add(levelScriptsLabel, 0, 3);
            var row = 4;
            foreach (var levelScriptElement in m_levelScripts.Elements())
            {
                var removeButton = new Button { Text = "Remove", Dock = DockStyle.Fill };
                removeButton.Click += LevelScriptButtonClicked;
                var textLabel = CreateLabel(levelScriptElement.Value);
                m_table.Controls.Add(textLabel, 0, row);
                m_table.Controls.Add(removeButton, 1, row++);
            }

            var addLevelScriptButton = new Button { Text = "Add Level Script", Dock = DockStyle.Fill };
            addLevelScriptButton.Click += AddLevelScriptButtonOnClick;
            m_table.Controls.Add(addLevelScriptButton, 1, row++);


            var stateMachinesLabel = new Label { Text = "State Machines", Font = boldFont, Dock = DockStyle.Fill };
            m_table.Controls.Add(stateMachinesLabel, 0, row++);
            foreach (var stateMachineElement in m_stateMachines.Elements())
            {
                var removeButton = new Button { Text = "Remove", Dock = DockStyle.Fill };
                removeButton.Click += MissionFileButtonClicked;
                var textLabel = CreateLabel(stateMachineElement.Value);
                m_table.Controls.Add(textLabel, 0, row);
                m_table.Controls.Add(removeButton, 1, row++);
            }
            var addStateMachineButton = new Button { Text = "Add State machine", Dock = DockStyle.Fill };
            addStateMachineButton.Click += AddStateMachineButtonOnClick;
            m_table.Controls.Add(addStateMachineButton, 1, row++);

            // An empty label fills the row after the last add button.
            m_table.Controls.Add(new Label(), 0, row);
        }

        private void AddStateMachineButtonOnClick(object sender, EventArgs eventArgs)
        {
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // Only files whose full path contains the content or mods path are accepted. Other
            // choices are dropped without a message.
            if (!openFileDialog.FileName.Contains(MyFileSystem.ContentPath) &&
                !openFileDialog.FileName.Contains(MyFileSystem.ModsPath))
            {
                return;
            }

            var relativePath = VisualScriptingTools.ConvertPathToRelative(openFileDialog.FileName);
            if (string.IsNullOrEmpty(relativePath))
            {
                return;
            }

            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            // The new entry goes into the add button's own row. ExpandTable first moves that
            // button and everything below it down one row. An add button at row 6 moves to 7, and
            // the new entry takes row 6.
            var row = m_table.GetRow(button);
            ExpandTable(row);
            var removeButton = new Button { Text = "Remove", Dock = DockStyle.Fill };
            removeButton.Click += MissionFileButtonClicked;
            var textLabel = CreateLabel(relativePath);
            m_table.Controls.Add(textLabel, 0, row);
            m_table.Controls.Add(removeButton, 1, row);
            // Clears any attributes on the list element before the new FilePath child is appended.
            m_stateMachines.RemoveAttributes();
            m_stateMachines.Add(new XElement("FilePath", relativePath));
        }

        private void AddLevelScriptButtonOnClick(object sender, EventArgs eventArgs)
        {
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            if (!openFileDialog.FileName.Contains(MyFileSystem.ContentPath) &&
                !openFileDialog.FileName.Contains(MyFileSystem.ModsPath))
            {
                return;
            }

            // Works like AddStateMachineButtonOnClick, but updates the level script list and its
            // rows.
            var relativePath = VisualScriptingTools.ConvertPathToRelative(openFileDialog.FileName);

            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            var row = m_table.GetRow(button);
            ExpandTable(row);
            var removeButton = new Button { Text = "Remove", Dock = DockStyle.Fill };
            removeButton.Click += LevelScriptButtonClicked;
            var textLabel = CreateLabel(relativePath);
            m_table.Controls.Add(textLabel, 0, row);
            m_table.Controls.Add(removeButton, 1, row);
            m_levelScripts.RemoveAttributes();
            m_levelScripts.Add(new XElement("FilePath", relativePath));
        }

        private Label CreateLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill
            };
        }

        /// <summary>
        /// The file path is read from the label in column 0 of the clicked button's row. The label
        /// text is the only link between a row and its XML element.
        /// </summary>
        private void MissionFileButtonClicked(object sender, EventArgs eventArgs)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            var row = m_table.GetRow(button);
            var textLabel = m_table.GetControlFromPosition(0, row);
            var relativePath = textLabel.Text;
            m_table.Controls.Remove(button);
            m_table.Controls.Remove(textLabel);
            // The emptied row is closed by moving every later control up one.
            ShrinkTheTable(row);
            // Only the first child whose value matches is removed, so with duplicate paths one
            // copy stays.
            m_stateMachines.Elements().FirstOrDefault(x => x.Value == relativePath).Remove();
        }

        /// <summary>
        /// Mirrors MissionFileButtonClicked for the level script list.
        /// </summary>
        private void LevelScriptButtonClicked(object sender, EventArgs eventArgs)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }
            var row = m_table.GetRow(button);
            var textLabel = m_table.GetControlFromPosition(0, row);
            var relativePath = textLabel.Text;
            m_table.Controls.Remove(button);
            m_table.Controls.Remove(textLabel);
            ShrinkTheTable(row);
            m_levelScripts.Elements().FirstOrDefault(x => x.Value == relativePath).Remove();
        }

        /// <summary>
        /// Uses &gt;= so that the control already in the target row moves too, which frees that row
        /// for the new entry.
        /// </summary>
        private void ExpandTable(int row)
        {
            foreach (var control in m_table.Controls)
            {
                if (control is Control)
                {
                    var tempRow = m_table.GetRow((Control)control);
                    if (tempRow >= row)
                    {
                        m_table.SetRow((Control)control, tempRow + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Uses &gt; because the controls in the given row have already been removed. With a
        /// removal at row 5, a control at row 6 moves to row 5.
        /// </summary>
        private void ShrinkTheTable(int row)
        {
            foreach (var control in m_table.Controls)
            {
                if (control is Control)
                {
                    var tempRow = m_table.GetRow((Control)control);
                    if (tempRow > row)
                    {
                        m_table.SetRow((Control)control, tempRow - 1);
                    }
                }
            }
        }

        private void m_firstRunCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (m_firstRunCheckbox.Checked)
            {
                m_firstRun.Value = "true";
            }
            else
            {
                m_firstRun.Value = "false";
            }
        }

        private void m_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the in-memory document, with every edit made in the dialog, to the path it was
        /// loaded from.
        /// </summary>
        private void m_confirm_Click(object sender, EventArgs e)
        {
            m_document.Save(m_filepath);
            Close();
        }

        private void m_resetSMButton_Click(object sender, EventArgs e)
        {
            // Removes all children of ActiveStateMachines, leaving the element itself in place but
            // empty.
            m_activeStateMachines.RemoveNodes();
        }

        /// <summary>
        /// Also runs when the constructor sets the text, writing back the value it just read.
        /// </summary>
        private void m_customTextTextBox_TextChanged(object sender, EventArgs e)
        {
            m_customLoadingText.Value = m_customLoadingTextTextBox.Text;
        }

        /// <summary>
        /// The box is read-only, so the path can only be set through this dialog. Choices are
        /// filtered the same way as in the add handlers.
        /// </summary>
        private void m_customLoadingImageTextBox_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            if (!openFileDialog.FileName.Contains(MyFileSystem.ContentPath) &&
                !openFileDialog.FileName.Contains(MyFileSystem.ModsPath))
            {
                return;
            }

            var relativePath = VisualScriptingTools.ConvertPathToRelative(openFileDialog.FileName);
            m_customLoadingImageTextBox.Text = relativePath;
            m_customLoadingScreenImage.Value = relativePath;
        }

        private void m_removeImagePathButton_Click(object sender, EventArgs e)
        {
            // The element is kept but saved with an empty value.
            m_customLoadingImageTextBox.Text = string.Empty;
            m_customLoadingScreenImage.Value = string.Empty;
        }
    }
}
