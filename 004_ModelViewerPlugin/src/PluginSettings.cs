/*
 * Holds the editor plugin's user settings as grid properties: scene lighting, grid line look,
 * picker folders, renderer choice, content path and background texture. The constructor seeds
 * lighting from the engine's default environment light and sun data and sets fixed grid values.
 * MergeSettings later overwrites the sun and ambient values from a visual settings definition. The
 * Renderer and BackgroundTexture setters warn or reject through message boxes, and
 * PropertyValueChanged, hooked to a grid's value-changed event, warns when GameContentPath
 * changes.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Telerik.WinControls.Data;
using VRageMath;
using VRageEditor;
using Telerik.WinControls.UI;
using System.Windows.Forms;
using System.IO;
using VRage;
using VRage.Game;
using VRageRender;
using VRage.FileSystem;

namespace ModelViewerPlugin
{
    public class PluginSettings : IVRageEditorPluginSettings
    {
        /// <summary>
        /// The constructor uses this for SunDirection. MergeSettings does not touch the direction,
        /// so it keeps this value unless it is set directly.
        /// </summary>
        public static readonly Vector3 DefaultSunDirection = new Vector3(-1, -1, -0.4f);

        /// <summary>
        /// Back light colors and intensities, BackLightGlossFactor and the three AmbientGlobal
        /// values are not set here and keep their type defaults.
        /// </summary>
        public PluginSettings()
        {
            AutoRefresh = false;
            SunDirection = DefaultSunDirection;
            var env = MyEnvironmentLightData.Default;
            SunColor = (VRageMath.Color)env.SunColor;
            SunIntensity = MySunProperties.Default.SunIntensity;
            SunGlossFactor = MyEnvironmentLightData.Default.SunGlossFactor;
            SunDiffuseFactor = MyEnvironmentLightData.Default.SunDiffuseFactor;

            DarkLinesSpacing = 5.0f;
            LightLinesSpacing = 1.0f;
            DarkGridColor = Color.DarkGray;
            LightGridColor = Color.LightGray;

            // Starts as an empty collection rather than null. The PickerRootFolders setter can
            // replace it, and it accepts null.
            m_pickerFolders = new ObservableCollection<string>();

            AmbientDiffuseFactor = MyEnvironmentLightData.Default.AmbientDiffuseFactor;
            AmbientSpecularFactor = MyEnvironmentLightData.Default.AmbientSpecularFactor;
            AmbientForwardPass = MyEnvironmentLightData.Default.AmbientForwardPass;
        }

        /// <summary>
        /// Overwrites the sun color, intensity and gloss and the ambient diffuse, specular and
        /// forward pass values from the definition's sun properties. SunDirection,
        /// SunDiffuseFactor, the back lights and the grid settings keep their current values.
        /// </summary>
        public void MergeSettings(MyVisualSettingsDefinition definition)
        {
            SunColor = (VRageMath.Color)definition.SunProperties.EnvironmentLight.SunColor;
            SunIntensity = definition.SunProperties.SunIntensity;
            SunGlossFactor = definition.SunProperties.EnvironmentLight.SunGlossFactor;
            AmbientDiffuseFactor = definition.SunProperties.EnvironmentLight.AmbientDiffuseFactor;
            AmbientSpecularFactor = definition.SunProperties.EnvironmentLight.AmbientSpecularFactor;
            AmbientDiffuseFactor = definition.SunProperties.EnvironmentLight.AmbientDiffuseFactor;
            AmbientForwardPass = definition.SunProperties.EnvironmentLight.AmbientForwardPass;
        }

        [DisplayName("Auto refresh"), Description("If model change is detected, preview is reloaded"), Category("File")]
        public bool AutoRefresh { get; set; }

        [DisplayName("Sun color"), Description("Color the sun is shining"), Category("Scene"), Editor(typeof(VRageColorPropEditor), typeof(BaseInputEditor))]
        public VRageMath.Color SunColor { get; set; }
        /// <summary>
        /// RadRange only bounds the grid editor. The auto property itself stores any float assigned
        /// in code.
        /// </summary>
        [DisplayName("Sun intensity"), Description("Intensity the sun is shining"), Category("Scene")]
        [Telerik.WinControls.UI.RadRange(0, 100000)]
        public float SunIntensity { get; set; }
        /// <summary>
        /// Browsable(false) hides this from the grid, but code can still read and write it, as the
        /// constructor does.
        /// </summary>
        [DisplayName("Sun direction"), Description("Direction the sun is shining"), Category("Scene"), Browsable(false)]
        public VRageMath.Vector3 SunDirection { get; set; }
        [DisplayName("Sun gloss factor"), Description("The strength of the sun's gloss."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 5)]
        public float SunGlossFactor { get; set; }
        [DisplayName("Sun diffuse factor"), Description("The strength of the sun's diffuse."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 5)]
        public float SunDiffuseFactor { get; set; }

        [DisplayName("Back light color 1"), Description("Color of the back light"), Category("Scene"), Editor(typeof(VRageColorPropEditor), typeof(BaseInputEditor))]
        public VRageMath.Color BackLightColor1 { get; set; }
        [DisplayName("Back light intensity 1"), Description("Intensity of the back light"), Category("Scene")]
        [Telerik.WinControls.UI.RadRange(0, 100000)]
        public float BackLightIntensity1 { get; set; }
        [DisplayName("Back light color 2"), Description("Color of the back light"), Category("Scene"), Editor(typeof(VRageColorPropEditor), typeof(BaseInputEditor))]
        public VRageMath.Color BackLightColor2 { get; set; }
        [DisplayName("Back light intensity 2"), Description("Intensity of the back light"), Category("Scene")]
        [Telerik.WinControls.UI.RadRange(0, 100000)]
        public float BackLightIntensity2 { get; set; }

        [DisplayName("Back light gloss factor"), Description("The strength of the back light's gloss."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 5)]
        public float BackLightGlossFactor { get; set; }

        [DisplayName("Ambient diffuse factor"), Description("The strength of the ambient's diffuse."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 5)]
        public float AmbientDiffuseFactor { get; set; }
        [DisplayName("Ambient specular factor"), Description("The strength of the ambient's specular."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 5)]
        public float AmbientSpecularFactor { get; set; }
        [DisplayName("Ambient forward pass"), Description("The strength of the ambient in environment probe."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 5)]
        public float AmbientForwardPass { get; set; }
        [DisplayName("Ambient global minimum"), Description("Minimum global ambient applied everywhere."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 1)]
        public float AmbientGlobalMinimum { get; set; }
        [DisplayName("Ambient global density"), Description("Spatial ambient's density."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 1)]
        public float AmbientGlobalDensity { get; set; }
        [DisplayName("Ambient global multiplier"), Description("Multiplier for spatial ambient."), Category("Scene"), Browsable(false)]
        [Telerik.WinControls.UI.RadRange(0, 1)]
        public float AmbientGlobalMultiplier { get; set; }

        [DisplayName("Dark lines spacing"), Description("Spacing of grid lines"), Category("Grid"), Telerik.WinControls.UI.RadRange(0, 100000)]
        public float DarkLinesSpacing { get; set; }

        [DisplayName("Light lines spacing"), Description("Spacing of grid lines"), Category("Grid"), Telerik.WinControls.UI.RadRange(0, 100000)]
        public float LightLinesSpacing { get; set; }

        [DisplayName("Dark lines color"), Description("Color of dark of grid lines"), Category("Grid"), Editor(typeof(VRageColorPropEditor), typeof(BaseInputEditor))]
        public VRageMath.Color DarkGridColor { get; set; }

        [DisplayName("Light lines color"), Description("Color of light of grid lines"), Category("Grid"), Editor(typeof(VRageColorPropEditor), typeof(BaseInputEditor))]
        public VRageMath.Color LightGridColor { get; set; }

        ObservableCollection<string> m_pickerFolders;
        [DisplayName("Picket root folders"), Description("Root folder for s file tree"),Category("Picker")]
        public ObservableCollection<string> PickerRootFolders{
            get { return m_pickerFolders; }
          set { m_pickerFolders = value; }
        }

        /// <summary>
        /// Starts at DX11, which is the enum's only member and its zero value.
        /// </summary>
        private MyRenderer m_Renderer;

        public enum MyRenderer
        {
            DX11
        }

        /// <summary>
        /// Stays false until the first assignment that actually changes Renderer. That first change
        /// is silent, and every later change asks for a restart.
        /// </summary>
        bool m_RendererSet;

        [DisplayName("Renderer"), Description("Sets the used DX renderer (needs restart)"), Category("Renderer"), Editor(typeof(PropertyGridDropDownListEditor), typeof(BaseInputEditor))]
        public MyRenderer Renderer
        {
            get
            {
                return m_Renderer;
            }
            set
            {
                // Assigning the current value does nothing, not even setting m_RendererSet.
                // Example: a first differing value is stored silently and sets the flag, and a
                // second differing value is stored and shows the restart message.
                if (m_Renderer != value)
                {
                    m_Renderer = value;

                    if (m_RendererSet)
                    {
                        MessageBox.Show("Please restart to apply change.");
                    }
                    m_RendererSet = true;
                }
            }
        }

        /// <summary>
        /// Must be set before BackgroundTexture is assigned, because that setter uses it as a
        /// prefix. While it is null, a non-empty path to a file that does not exist is rejected.
        /// </summary>
        string m_contentPath;
        /// <summary>
        /// Gets or sets the game content path, must be set before start of editor
        /// </summary>
        [DisplayName("Game content path"), Description("Path to game content"), Category("Renderer"), Editor(typeof(VRagePropertyGridBrowseFolderEditor), typeof(BaseInputEditor))]
        public string GameContentPath
        {
            get
            {
                return m_contentPath;
            }
            // Stores the value as given. The restart notice comes from PropertyValueChanged, not
            // from this setter.
            set
            {
                m_contentPath = value;
            }
        }

        /// <summary>
        /// Null until BackgroundTexture is set. DefaultValue on the property only informs the grid
        /// and does not initialise this field.
        /// </summary>
        string m_backgroundTexture;
        [DisplayName("Background texture"), Description("Background texture name"), Category("Scene"), DefaultValue(""), Editor(typeof(PropertyGridBrowseEditor), typeof(BaseInputEditor))]
        public string BackgroundTexture
        {
            get
            {
                return m_backgroundTexture;
            }
            set
            {

                // Null becomes empty and other values are trimmed, so what gets stored is always
                // the trimmed text.
                string backgroundValue = string.Empty;
                if (value != null)
                {
                    backgroundValue = value.Trim();
                }
                // Accepts an empty value, a path to an existing file, or a path that begins with
                // the content path. The prefix test is a case-sensitive string comparison and does
                // not check that the file exists. With content path P, P followed by a missing
                // file name is accepted, while a missing file anywhere else is rejected.
                if (backgroundValue != string.Empty && !File.Exists(backgroundValue) && (m_contentPath == null || !backgroundValue.StartsWith(m_contentPath)))
                {
                    System.Windows.Forms.MessageBox.Show("Please select texture from game content path or leave empty.");
                    // Returning here keeps the previous texture, and the rejected text is not
                    // stored.
                    return;
                }

                m_backgroundTexture = backgroundValue;
            }
        }

        /// <summary>
        /// Informs user 
        /// </summary>
        public void PropertyValueChanged(object sender, PropertyGridItemValueChangedEventArgs e)
        {
            // Matches the grid item by its property name, so renaming GameContentPath requires
            // changing this string too. The sender argument is not used.
            if (e.Item.Name == "GameContentPath")
            {
                MessageBox.Show("Content path changed. You need to restart editor to apply changes.");
            }
        }
    }
}
