/*
 * Holds the options for one model-build session and shows them in a property grid, whose labels,
 * help text, grouping and editors come from the attributes on each property. The constructor seeds
 * the defaults. Name and ContentPath raise static callbacks when their value actually changes, and
 * the other properties are plain stored values. Because those callbacks are static, one subscriber
 * hears changes made on any instance.
 */
using System;
using System.ComponentModel;
using Telerik.WinControls.UI;

namespace ModelBuilderPlugin
{
    public class BuilderSessionSettings
    {
        /// <summary>
        /// Only the properties set here get non-default values. ForceRebuild, CheckOpenBoundaries
        /// and OverrideLODs stay false, and ContentPath and OutputPath stay null.
        /// </summary>
        public BuilderSessionSettings()
        {
            Name = "Default";
            ThreadsCount = 1;
            ExportXml = false;
            PauseAfterBuild = false;
            LOD1Distance = 10;
            LOD2Distance = 20;
            LOD3Distance = 40;
            LOD4Distance = 80;
            LOD5Distance = 100;
            LOD6Distance = 200;
        }

        [DisplayName("Name")]
        [Description("Name of current builder session")]
        [Category("Session")]
        public String Name
        {
            get { return m_name; }
            // Assigning the value already held raises nothing. The field is updated before
            // NameChanged runs, so a handler that reads Name sees the new value. A null callback
            // means nobody is listening, and the change is simply stored.
            set { if (m_name != value) { m_name = value; if (NameChanged != null) { NameChanged(); } } }
        }

        /// <summary>
        /// The Editor attribute replaces the grid's text cell with a folder-browse editor.
        /// </summary>
        [DisplayName("Content path")]
        [Editor(typeof(VRageEditor.VRagePropertyGridBrowseFolderEditor), typeof(BaseInputEditor))]
        [Description("Path to content folder of the game")]
        [Category("Session")]
        public String ContentPath
        {
            get { return m_contentPath; }
            // Same rule as Name: ContentPathChanged runs only on a real change, and only after the
            // new path is stored.
            set { if (m_contentPath != value) { m_contentPath = value; if (ContentPathChanged != null) { ContentPathChanged(); } } }
        }

        [DisplayName("Output path")]
        [Editor(typeof(VRageEditor.VRagePropertyGridBrowseFolderEditor), typeof(BaseInputEditor))]
        [Description("Output path for built files")]
        [Category("Session")]
        public String OutputPath { get; set; }

        [DisplayName("Threads count")]
        [Description("Threads where files are built on")]
        [Category("Session")]
        public int ThreadsCount { get; set; }

        [DisplayName("Export xml")]
        [Description("If true, xml per file is exported or updated")]
        [Category("Build")]
        public bool ExportXml { get; set; }

        [DisplayName("Pause after build")]
        [Description("Build session is paused when finished")]
        [Category("Session")]
        public bool PauseAfterBuild { get; set; }

        [DisplayName("Force rebuild")]
        [Description("Every file is rebuilt")]
        [Category("Build")]
        public bool ForceRebuild { get; set; }

        [DisplayName("Check open boundaries")]
        [Description("Checks if all boundaries are closed, warns if not. Slower performance.")]
        [Category("Checks")]
        public bool CheckOpenBoundaries { get; set; }




        [DisplayName("LOD 1 distance")]
        [Description("Default LOD 1 distance for built model. Uses _LODn postfix")]
        [Category("LOD Setup")]
        public float LOD1Distance { get; set; }

        [DisplayName("LOD 2 distance")]
        [Description("Default LOD 2 distance for built model. Uses _LODn postfix")]
        [Category("LOD Setup")]
        public float LOD2Distance { get; set; }

        [DisplayName("LOD 3 distance")]
        [Description("Default LOD 3 distance for built model. Uses _LODn postfix")]
        [Category("LOD Setup")]
        public float LOD3Distance { get; set; }

        [DisplayName("LOD 4 distance")]
        [Description("Default LOD 4 distance for built model. Uses _LODn postfix")]
        [Category("LOD Setup")]
        public float LOD4Distance { get; set; }

        [DisplayName("LOD 5 distance")]
        [Description("Default LOD 5 distance for built model. Uses _LODn postfix")]
        [Category("LOD Setup")]
        public float LOD5Distance { get; set; }

        [DisplayName("LOD 6 distance")]
        [Description("Default LOD 6 distance for built model. Uses _LODn postfix")]
        [Category("LOD Setup")]
        public float LOD6Distance { get; set; }

        [DisplayName("Override lods")]
        [Description("If enabled, lods are overriden every time. By default, lod distance values are used only if not specified in xml.")]
        [Category("LOD Setup")]
        public bool OverrideLODs { get; set; }




        private String m_contentPath;
        private String m_name;

        [Browsable(false)]
        public String[] Files = new string[0];

        /// <summary>
        /// These are public static fields, not events, so any code can replace or invoke them, and
        /// one handler covers every instance.
        /// </summary>
        public static Action ContentPathChanged;
        public static Action NameChanged;
    }
}
