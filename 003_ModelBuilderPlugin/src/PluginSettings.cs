/*
 * Holds the paths of two external executables as settings shown in a Telerik property grid, with
 * grid names, help text, categories and a browse button for each; new instances start with fixed
 * default locations.
 */
using System.ComponentModel;
using Telerik.WinControls.UI;

namespace ModelBuilderPlugin
{
    public class PluginSettings
    {
        /// <summary>
        /// Both paths get absolute defaults here, so every new instance has a value before any grid
        /// editing.
        /// </summary>
        public PluginSettings()
        {
            FBXSceneTreeView = @"c:\MelnoZo\Sandbox\Utils\FBXSceneTreeView\SceneTreeView.exe";
            MwmBuilderPath = @"c:\MelnoZo\Sandbox\MediaBuild\Tools\MwmBuilder.exe";
        }

        /// <summary>
        /// The browse editor lets the grid user pick the executable with a file dialog instead of
        /// typing its path.
        /// </summary>
        [DisplayName("MwmBuilder path")]
        [Description("Path to MwmBuilder for building FBX files")]
        [Category("Builder")]
        [Editor(typeof(PropertyGridBrowseEditor), typeof(BaseInputEditor))]
        public string MwmBuilderPath { get; set; }

        [DisplayName("FBXSceneTreeView path")]
        [Description("Path to FBXSceneTreeView, custom FBX browser")]
        [Category("FBX")]
        [Editor(typeof(PropertyGridBrowseEditor), typeof(BaseInputEditor))]
        public string FBXSceneTreeView { get; set; }
    }
}
