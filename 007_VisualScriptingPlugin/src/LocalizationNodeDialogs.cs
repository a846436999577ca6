/*
 * Two list dialogs used when editing localization nodes, sharing the OK/Cancel setup in
 * AddOkCancel. The first lists every resource of every context known to the localization manager;
 * the second lists one file's entries sorted by key, with the current message preselected. Each
 * list item carries its value, and the OK handler copies it into the dialog's public properties
 * before setting DialogResult.OK, so callers should read those properties only after OK.
 */
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VRage.Game.ObjectBuilders;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin
{
    /// <summary>
    /// Picks the localization resource (with its context) a new localization node reads from.
    /// </summary>
    public class LocalizationNodeCreationDialog : RadForm
    {
        private readonly RadListControl m_resources = new RadListControl { Dock = DockStyle.Fill };

        public MyLocalizationFileManager.ResourceIdentification Id { get; private set; }
        public string SelectedContext { get; private set; }

        public LocalizationNodeCreationDialog()
        {
            Text = "Localization resource";
            var manager = VisualScriptingTools.LocalizationManager;
            foreach (var context in manager.Contexts)
                foreach (var resource in manager.GetResourceIdsPerContext(context))
                    m_resources.Items.Add(new RadListDataItem(context + ": " + resource.ResourceName, new object[] { resource, context.ToString() }));
            Controls.Add(m_resources);
            AddOkCancel(this, () => m_resources.SelectedItem != null, () =>
            {
                var selected = (object[])m_resources.SelectedItem.Value;
                Id = (MyLocalizationFileManager.ResourceIdentification)selected[0];
                SelectedContext = (string)selected[1];
            });
        }

        /// <summary>
        /// OK does nothing while canAccept is false, so the dialog stays open without a selection;
        /// accept runs before DialogResult is set, because setting it closes a modal form, and
        /// Escape triggers Cancel through CancelButton.
        /// </summary>
        internal static void AddOkCancel(Form form, System.Func<bool> canAccept, System.Action accept)
        {
            var ok = new RadButton { Text = "OK", Dock = DockStyle.Right };
            var cancel = new RadButton { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            form.Controls.Add(buttons);
            form.CancelButton = cancel;
            ok.Click += (sender, e) =>
            {
                if (!canAccept())
                    return;
                accept();
                form.DialogResult = DialogResult.OK;
            };
        }
    }

    /// <summary>
    /// Picks the message (entry key) of a localization file.
    /// </summary>
    public class LocalizationNodeCustomDialog : RadForm
    {
        private readonly RadListControl m_keys = new RadListControl { Dock = DockStyle.Fill };

        public string SelectedMessageId { get; private set; }

        public LocalizationNodeCustomDialog(MyObjectBuilder_Localization file, string messageId)
        {
            Text = "Message";
            // Starting from the given id means Cancel leaves the caller's message unchanged.
            SelectedMessageId = messageId;
            foreach (var entry in file.Entries.OrderBy(entry => entry.Key))
                m_keys.Items.Add(new RadListDataItem(entry.Key + " = " + entry.Value, entry.Key));
            // If no entry has messageId, FirstOrDefault gives null and nothing is selected, so OK
            // waits until the user picks an entry.
            m_keys.SelectedItem = m_keys.Items.FirstOrDefault(item => (string)item.Value == messageId);
            Controls.Add(m_keys);
            LocalizationNodeCreationDialog.AddOkCancel(this, () => m_keys.SelectedItem != null, () => SelectedMessageId = (string)m_keys.SelectedItem.Value);
        }
    }
}
