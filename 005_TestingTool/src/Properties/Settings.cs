/*
 * Typed store for the testing tool's settings, built on ApplicationSettingsBase. Each property
 * reads and writes the base indexer under its own name, and when nothing is stored the attribute's
 * default text is converted to the property's type. User-scoped values have setters and are
 * written by Save; application-scoped values only have getters. All callers share the one Default
 * instance, and the InternalsVisibleTo line lets VRage.Tests reach this internal class.
 */
using System.Configuration;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("VRage.Tests")]

namespace TestingTool.Properties
{
    /// <summary>
    /// The user settings are the ones the tool writes (folders, name, thresholds, flags, filters, mask); the
    /// application settings name the files and arguments shared with the game and its plugin.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks the instance so that access to its values is locked, and returns that
        /// same instance, which is why the cast back to Settings works; it is created once, on
        /// first use of the class.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Only user-scoped properties are touched, because application-scoped ones have no setter
        /// here and are read-only at run time; the loop must finish before base.Save writes the
        /// values.
        /// </summary>
        public override void Save()
        {
            // Mono saves an empty value for each user setting that was never set, which wipes its default on the
            // next start; setting each one to its own value makes it save the value.
            foreach (SettingsProperty property in Properties)
                if (property.Attributes[typeof(UserScopedSettingAttribute)] != null)
                    this[property.Name] = this[property.Name];
            base.Save();
        }

        /// <summary>
        /// The directory settings and GameAppName are plain strings; nothing in this class checks
        /// that the directory settings name a folder that exists.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string GameDir { get { return (string)this["GameDir"]; } set { this["GameDir"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string GameDirDedicated { get { return (string)this["GameDirDedicated"]; } set { this["GameDirDedicated"] = value; } }

        [UserScopedSetting, DefaultSettingValue("Game")]
        public string GameAppName { get { return (string)this["GameAppName"]; } set { this["GameAppName"] = value; } }

        /// <summary>
        /// Thresholds are decimal, so the default texts "0.01", "0" and "0.1" are parsed to exact
        /// decimal values rather than binary fractions.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0.01")]
        public decimal PixelComparisonThresholdUser { get { return (decimal)this["PixelComparisonThresholdUser"]; } set { this["PixelComparisonThresholdUser"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0.01")]
        public decimal ImageComparisonThresholdUser { get { return (decimal)this["ImageComparisonThresholdUser"]; } set { this["ImageComparisonThresholdUser"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0.01")]
        public decimal NumericComparisonThresholdUser { get { return (decimal)this["NumericComparisonThresholdUser"]; } set { this["NumericComparisonThresholdUser"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public decimal IntegerComparisonThresholdUser { get { return (decimal)this["IntegerComparisonThresholdUser"]; } set { this["IntegerComparisonThresholdUser"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0.1")]
        public decimal StatsComparisonThresholdUser { get { return (decimal)this["StatsComparisonThresholdUser"]; } set { this["StatsComparisonThresholdUser"] = value; } }

        /// <summary>
        /// The indexer key is the property name exactly as written, IgonreBooleanCheck; changing
        /// only the property or only the string breaks the lookup, and a rename leaves values saved
        /// under the old key behind.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IgonreBooleanCheck { get { return (bool)this["IgonreBooleanCheck"]; } set { this["IgonreBooleanCheck"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnableSavesCheck { get { return (bool)this["EnableSavesCheck"]; } set { this["EnableSavesCheck"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SynchronizedRendering { get { return (bool)this["SynchronizedRendering"]; } set { this["SynchronizedRendering"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool VideoRecord { get { return (bool)this["VideoRecord"]; } set { this["VideoRecord"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TestDedicated { get { return (bool)this["TestDedicated"]; } set { this["TestDedicated"] = value; } }

        // One element or type name per line; the same names are ignored by the save comparison.
        [UserScopedSetting, DefaultSettingValue("ElapsedTime")]
        public string IgnoreFilters { get { return (string)this["IgnoreFilters"]; } set { this["IgnoreFilters"] = value; } }

        /// <summary>
        /// Stored as text, with "none" as the value used until the user picks another.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("none")]
        public string SelectedMask { get { return (string)this["SelectedMask"]; } set { this["SelectedMask"] = value; } }

        /// <summary>
        /// Application-scoped values come from the application config or the default text, and this
        /// class never writes them.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("TestResult")]
        public string TestResultFilename { get { return (string)this["TestResultFilename"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("LastTestRunResult")]
        public string LastTestRunResultFilename { get { return (string)this["LastTestRunResultFilename"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("TestingToolArgs.txt")]
        public string TempFileArgument { get { return (string)this["TempFileArgument"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("TestingToolSave")]
        public string TempSaveDir { get { return (string)this["TempSaveDir"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("record")]
        public string RecordTestArgument { get { return (string)this["RecordTestArgument"]; } }

        [ApplicationScopedSetting, DefaultSettingValue("replay")]
        public string ReplayTestArgument { get { return (string)this["ReplayTestArgument"]; } }

        /// <summary>
        /// Holds the option and the plugin file name as one string, so it is passed on as a single
        /// argument text.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("-plugin TestingToolPlugin.dll")]
        public string PluginArgument { get { return (string)this["PluginArgument"]; } }
    }
}
