/*
 * A modal prompt for a name and a file kind. The kind list is filled from ScenarioFileType's names
 * in declaration order, and FileType maps the selected index straight to the enum value, so this
 * holds only while that enum's values run 0, 1, 2 in order. Cancel closes the dialog through its
 * own DialogResult. OK has none, so the dialog closes only when the OK handler accepts the name; a
 * rejected name is logged and the dialog stays open.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin
{
    /// <summary>
    /// Asks for the name of a new file and, unless the caller sets it, its kind. OK closes the
    /// dialog only for a name that can be a script (class) name.
    /// </summary>
    public class WindowScriptCreator : RadForm
    {
        private readonly RadDropDownList m_typeList = new RadDropDownList { Dock = DockStyle.Top, DropDownStyle = RadDropDownStyle.DropDownList };
        private readonly RadTextBox m_nameBox = new RadTextBox { Dock = DockStyle.Top };
        private readonly RadButton m_okButton = new RadButton { Text = "OK", Dock = DockStyle.Right };
        private readonly MyStringValidator m_validator = new MyStringValidator { IsVariableName = true };

        public string ScriptName => m_nameBox.Text;

        public ScenarioFileType FileType
        {
            get { return (ScenarioFileType)m_typeList.SelectedIndex; }
            // Setting the kind also disables the list, so the user cannot change a kind the caller
            // chose.
            set { m_typeList.SelectedIndex = (int)value; m_typeList.Enabled = false; }
        }

        public WindowScriptCreator()
        {
            Text = "New";
            ClientSize = new System.Drawing.Size(300, 90);
            StartPosition = FormStartPosition.CenterParent;
            foreach (var name in Enum.GetNames(typeof(ScenarioFileType)))
                m_typeList.Items.Add(new RadListDataItem(name));
            m_typeList.SelectedIndex = 0;
            // Setting DialogResult on the button makes Cancel close the dialog without any
            // handler.
            var cancelButton = new RadButton { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.AddRange(new Control[] { m_okButton, cancelButton });
            Controls.AddRange(new Control[] { buttons, m_nameBox, m_typeList });
            AcceptButton = m_okButton;
            CancelButton = cancelButton;
            m_okButton.Click += (sender, e) =>
            {
                // An empty name is rejected before the validator runs.
                if (ScriptName.Length > 0 && m_validator.Validate(ScriptName))
                    DialogResult = DialogResult.OK;
                else
                    VisualScriptingTools.Log.AddLog("Not a valid name: " + ScriptName, VRageEditor.Managers.Logger.LogSeverity.Error);
            };
        }
    }
}
