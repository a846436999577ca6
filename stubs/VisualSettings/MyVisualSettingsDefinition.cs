// Stand-in for the game's definition manager and its visual-settings (environment) definition, written from this
// project's callers (the model viewer). No definitions load: the manager finds none, so a caller falls back to
// a new MyVisualSettingsDefinition, which holds the renderer's defaults.
using System;
using VRage.Utils;
using VRageRender;

namespace VRage.Game
{
    public class MyVisualSettingsDefinition
    {
        public MySunProperties SunProperties = MySunProperties.Default;
        public MyPostprocessSettings PostProcessSettings;
        public MyShadowsSettings ShadowSettings = new MyShadowsSettings();
    }

    public class MyDefinitionManagerSimple
    {
        /// <summary>
        /// Reads definitions of the type from elements of the given name.
        /// </summary>
        public void AddDefinitionOverride(Type definitionType, string elementName) { }

        public void LoadDefinitions(string path) { }

        public T GetDefinition<T>(MyStringHash subtypeId) where T : class
        {
            return null;
        }
    }
}
