/*
 * Holds the plugin's user settings and keeps them in an XML file in the editor's user folder. Load
 * reads that file once, and PropertyValueChanged writes it back after every edit made in the
 * property grid.
 */
using System.ComponentModel;
using System.IO;
using Telerik.WinControls.UI;
using VRageEditor;
using System.Xml.Serialization;
using System;
using VisualScriptingPlugin.Utils;
using System.Windows.Forms;

namespace VisualScriptingPlugin
{
    public class VisualScriptingPluginSettings : IVRageEditorPluginSettings
    {
        [DisplayName("Game content path")]
        [Description("Path to game content")]
        [Category("Renderer")]
        [Editor(typeof(VRagePropertyGridBrowseFolderEditor), typeof(BaseInputEditor))]
        public string GameContentPath { get; set; }

        /// <summary>
        /// One serializer is shared by Save and Load, so both use the same XML shape.
        /// </summary>
        private static readonly XmlSerializer m_serializer = new XmlSerializer(typeof(VisualScriptingPluginSettings));

        public void PropertyValueChanged(object sender, PropertyGridItemValueChangedEventArgs e)
        {
            if (e.Item.Name == "GameContentPath")
            {
                // The new path is not applied here; it only takes effect after a restart.
                MessageBox.Show("Content path changed. You need to restart editor to apply changes.");
            }

            // Every property change is written to disk at once, not only changes to the content
            // path.
            Save();
        }

        public void Save()
        {
            using (TextWriter writer = new StreamWriter(Path.Combine(VisualScriptingTools.Editor.UserPath, VisualScriptingTools.VISUAL_SCRIPTING_SETTING_FILENAME)))
                m_serializer.Serialize(writer, this);
        }

        public static VisualScriptingPluginSettings Load()
        {
            string filename = Path.Combine(VisualScriptingTools.Editor.UserPath, VisualScriptingTools.VISUAL_SCRIPTING_SETTING_FILENAME);

            if (File.Exists(filename))
            {
                // A missing file, a read error or a deserialization error all fall through to
                // fresh default settings, and the error is dropped.
                try
                {
                    using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return (VisualScriptingPluginSettings)VisualScriptingPluginSettings.m_serializer.Deserialize(file);
                    }
                }
                catch (Exception)
                {

                }
            }

            return new VisualScriptingPluginSettings();
        }
    }
}
