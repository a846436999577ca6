using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin
{
    /// <summary>
    /// The Localization Tool. It owns the scenario's localization files (the manager it creates) and
    /// lists them.
    /// </summary>
    public class WindowLocalization : RadForm
    {
        private readonly RadListControl m_files = new RadListControl { Dock = DockStyle.Fill };

        public WindowLocalization()
        {
            Text = "Localization Tool";
            Controls.Add(m_files);
            VisualScriptingTools.LocalizationManager = new MyLocalizationFileManager();
            VisibleChanged += (sender, e) => RefreshFiles();
        }

        public void RefreshFiles()
        {
            m_files.Items.Clear();
            foreach (var file in VisualScriptingTools.LocalizationManager.LoadedFiles.OrderBy(pair => pair.Key))
                m_files.Items.Add(new RadListDataItem(file.Value.ResourceName + " (" + file.Value.Language + ")", file.Value));
        }
    }
}
