/*
 * Top-level saved state: all sessions, which one is selected, the tool settings and a sources
 * path.
 */
using System;

namespace ModelBuilderPlugin
{
    public class ModelBuilderSettings
    {
        public BuilderSessionSettings[] Sessions = new BuilderSessionSettings[0];
        /// <summary>
        /// -1 lies outside any index of Sessions, which starts empty.
        /// </summary>
        public int SelectedSession = -1;
        public PluginSettings ToolSettings = new PluginSettings();
        public String SourcesPath = String.Empty;
    }
}
