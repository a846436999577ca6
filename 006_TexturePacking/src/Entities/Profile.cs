/*
 * Holds one packing profile: resize, mip, batch and alpha-mask settings plus output texture
 * configs, read from and written to an XML config file. The constructor fixes paths under the
 * application base directory, fills the interpolation table and loads the file. LoadConfigFile
 * first resets to defaults, then overrides each setting whose element is present, and writes a
 * default file when none exists. Fatal loading errors show a message box and shut down the WPF
 * application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows;
using OpenCvSharp;

namespace TexturePacking.Entities
{
    public class Profile
    {
        /// <summary>
        /// These folder and file names are appended directly to FolderPath, the application base
        /// directory.
        /// </summary>
        const string TEMP_FOLDER_NAME = "TexturePacking.TEMP";
        const string CONFIG_FILENAME = "TexturePacking";
        const string TOOLS_FOLDER_NAME = "Tools";

        public const string TOOL_COMPRESS = "Tools\\texconv.exe";
        public const string TOOL_ASSEMBLE = "Tools\\texassemble.exe";



        public string ConfigFile { get; private set; }
        /// <summary>
        /// Lowercase names accepted for ResizeInterpolation, mapped to OpenCV interpolation flags.
        /// </summary>
        Dictionary<string, InterpolationFlags> Interpolations { get; set; }

        public string ToolsPath { get; private set; }
        public string FolderPath { get; private set; }
        public string TempFolderPath { get; private set; }

        /// <summary>
        /// Read from the file clamped to at least 0; ValidateSettings applies the suffix rule when
        /// it is above 1.
        /// </summary>
        public int BatchCount { get; set; }
        public int MipmapsCount { get; set; }


        string resizeInterpolation;
        public string ResizeInterpolation
        {
            get { return resizeInterpolation; }
            // Stored lowercase so lookups in Interpolations match; e.g. "Cubic" becomes "cubic". A
            // null value throws on ToLower.
            set { resizeInterpolation = value.ToLower(); }
        }

        public InterpolationFlags ResizeInterpolationInternal
        {
            // Throws KeyNotFoundException while ResizeInterpolation is not a table key, as after
            // LoadDefault leaves it empty.
            get { return Interpolations[ResizeInterpolation]; }
        }

        public ImageFilteringMethod ImageFilteringMethod { get; set; }

        public string AlphamaskSuffix { get; set; }
        public bool AlphamaskIsLinear { get; set; }
        public ChannelMode AlphamaskMode { get; set; }

        public string DilationAlphamaskSuffix { get; set; }
        public byte DilationThreshold { get; set; }

        public List<TextureConfig> Textures { get; set; }
        /// <summary>
        /// Set only when loading throws; TryReloadSettingsFromFile uses it to roll back.
        /// </summary>
        public bool LoadConfigFileFailed {
            get;
            private set;
        }


        /// <summary>
        /// Interpolations must be filled before LoadConfigFile, which checks the file's
        /// interpolation name against it.
        /// </summary>
        public Profile(string filePath = null)
        {
            FolderPath = AppDomain.CurrentDomain.BaseDirectory;
            ToolsPath = FolderPath + TOOLS_FOLDER_NAME;
            ConfigFile = filePath ?? (FolderPath + CONFIG_FILENAME);
            TempFolderPath = FolderPath + TEMP_FOLDER_NAME;

            Textures = new List<TextureConfig>();

            Interpolations = new Dictionary<string, InterpolationFlags>();
            Interpolations.Add("linear", InterpolationFlags.Linear);
            Interpolations.Add("nearest", InterpolationFlags.Nearest);
            Interpolations.Add("area", InterpolationFlags.Area);
            Interpolations.Add("cubic", InterpolationFlags.Cubic);
            Interpolations.Add("lanczos4", InterpolationFlags.Lanczos4);

            ImageFilteringMethod = ImageFilteringMethod.DEFAULT;

            LoadConfigFile();
        }


        /// <summary>
        /// Writes &lt;config&gt; with a &lt;settings&gt; child of scalar values, then lets each
        /// texture add its own XML under the root. Booleans and enums are written with ToString,
        /// which bool.TryParse and Enum.TryParse read back on load.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(ConfigFile, string.Empty);

            var writer = XmlWriter.Create(ConfigFile, new XmlWriterSettings { Indent = true });

            var xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));

            var rootNode = xmlDoc.AppendChild(xmlDoc.CreateElement("config")) as XmlElement;

            // Settings
            var settings = rootNode.AppendChild(xmlDoc.CreateElement("settings")) as XmlElement;

            settings.AppendChild(xmlDoc.CreateElement("resizeInterpolation")).InnerText = ResizeInterpolation;
            settings.AppendChild(xmlDoc.CreateElement("mipmapsCount")).InnerText = MipmapsCount.ToString();
            settings.AppendChild(xmlDoc.CreateElement("batchCount")).InnerText = BatchCount.ToString();
            settings.AppendChild(xmlDoc.CreateElement("alphamaskSuffix")).InnerText = AlphamaskSuffix;
			settings.AppendChild(xmlDoc.CreateElement("alphamaskIsLinear")).InnerText = AlphamaskIsLinear.ToString();
			settings.AppendChild(xmlDoc.CreateElement("alphamaskChannelMode")).InnerText = AlphamaskMode.ToString();
			settings.AppendChild(xmlDoc.CreateElement("dilationAlphamaskSuffix")).InnerText = DilationAlphamaskSuffix;
			settings.AppendChild(xmlDoc.CreateElement("dilationThreshold")).InnerText = DilationThreshold.ToString();
			settings.AppendChild(xmlDoc.CreateElement("imageFilteringMethod")).InnerText = ImageFilteringMethod.ToString();

			foreach (var texture in Textures)
            {
                texture.AddToXml(rootNode);
            }

            xmlDoc.Save(writer);
            writer.Close();
        }


        /// <summary>
        /// Resets only the interpolation name and the texture list, which becomes one blank
        /// texture; other properties keep their current values.
        /// </summary>
        public void LoadDefault()
        {
            ResizeInterpolation = string.Empty;
            Textures.Clear();
            Textures.Add(new TextureConfig(string.Empty, TextureResizeMode.Input, string.Empty));
        }


        void LoadConfigFile()
        {
            LoadConfigFileFailed = false;
            // Load default values in case config file is missing or invalid (see code below)
            LoadDefault();

            if (File.Exists(ConfigFile))
            {
                var tempDoc = new XmlDocument();
                try
                {
                    tempDoc.Load(ConfigFile);

                    var rootNode = tempDoc.DocumentElement;
                    var settings = rootNode.SelectSingleNode("settings") as XmlElement;
                    // Without <settings>, the app is asked to shut down and the defaults stay
                    // loaded.
                    if (settings == null)
                    {
                        ExitWithMessageBox("Error", "Configuration file is missing <settings> TAG!");
                        return;
                    }

                    // Drops the default texture so the file's textures replace it. An entry
                    // TextureConfig cannot read becomes a blank texture instead of null.
                    Textures.Clear();
                    foreach (XmlElement tex_element in rootNode.SelectNodes("output_texture"))
                    {
                        var texture = TextureConfig.LoadXml(tex_element);
                        if (texture == null)
                            texture = new TextureConfig(string.Empty, TextureResizeMode.Input, string.Empty);
                        Textures.Add(texture);
                    }

                    if (Textures.Count(t => t == null) > 0)
						ShowMessageBox("Error", "One or more <output_texture> have errors.");

                    // Load settings in order
                    var el_resizeInterpolation = settings.SelectSingleNode("resizeInterpolation");
                    // An unknown interpolation name is ignored, leaving the empty default, which
                    // ValidateSettings rejects.
                    if (Interpolations.ContainsKey(el_resizeInterpolation.InnerText.ToLower()))
                        ResizeInterpolation = el_resizeInterpolation.InnerText.ToLower();

                    var el_mipmapsCount = settings.SelectSingleNode("mipmapsCount");
                    if (el_mipmapsCount != null)
                    {
                        int value;
                        if (Int32.TryParse(el_mipmapsCount.InnerText, out value))
                            MipmapsCount = Math.Max(0, value);
                    }

                    var el_batchCount = settings.SelectSingleNode("batchCount");
                    if (el_batchCount != null)
                    {
                        int value;
                        if (Int32.TryParse(el_batchCount.InnerText, out value))
                            BatchCount = Math.Max(0, value);
                    }

                    var el_alphaSuffix = settings.SelectSingleNode("alphamaskSuffix");
                    if (el_alphaSuffix != null)
						AlphamaskSuffix = el_alphaSuffix.InnerText;

					var el_alphaIsLinear = settings.SelectSingleNode("alphamaskIsLinear");
					{
						bool value;
						if (el_alphaIsLinear != null && bool.TryParse(el_alphaIsLinear.InnerText, out value))
							AlphamaskIsLinear = value;
					}

					var el_alphamaskChannelMode = settings.SelectSingleNode("alphamaskChannelMode");
					if (el_alphamaskChannelMode != null)
					{
						ChannelMode mode;
						// An unrecognized name gives the enum's zero value, while a missing
						// element gives GRAYSCALE.
						AlphamaskMode = (ChannelMode)(Enum.TryParse(el_alphamaskChannelMode.InnerText, out mode) ? mode : default(ChannelMode));
					}
					else
					{
						AlphamaskMode = ChannelMode.GRAYSCALE;
					}

					var el_dilationAlphamaskSuffix = settings.SelectSingleNode("dilationAlphamaskSuffix");
					if (el_dilationAlphamaskSuffix != null)
						DilationAlphamaskSuffix = el_dilationAlphamaskSuffix.InnerText;

					var el_dilationThreshold = settings.SelectSingleNode("dilationThreshold");
					{
						int value;
						if (el_dilationThreshold != null && Int32.TryParse(el_dilationThreshold.InnerText, out value))
							DilationThreshold = (byte)Math.Min(255, Math.Max(0, value));
					}

					// Unlike most settings, a missing or bad value resets to DEFAULT rather than
					// keeping the previous one.
					var el_imageFilteringMethod = settings.SelectSingleNode("imageFilteringMethod");
					if (el_imageFilteringMethod != null)
					{
						ImageFilteringMethod mode;
						if (Enum.TryParse(el_imageFilteringMethod.InnerText, out mode))
							ImageFilteringMethod = mode;
						else
							ImageFilteringMethod = ImageFilteringMethod.DEFAULT;
					}
					else
					{
						ImageFilteringMethod = ImageFilteringMethod.DEFAULT;
					}

					ValidateSettings();
                }
                catch (Exception)
                {
                    // Any exception while reading, including malformed XML, ends here and marks
                    // the load as failed.
                    ExitWithMessageBox("EPIC Failure", "Invalid configuration file! XML cannot be loaded.");
                    LoadConfigFileFailed = true;
                }
            }
            else
            {
                // Save defaults into new file
                Save();
            }
        }

        /// <summary>
        /// Loads another file into this profile; a path that does not exist is ignored. If the load
        /// throws, the previous file is loaded again so the profile matches it.
        /// </summary>
        public void TryReloadSettingsFromFile(string filePath) {
            if (!File.Exists(filePath))
            {
                return;
            }

            var oldConfigFile = ConfigFile;

            ConfigFile = filePath;
            LoadConfigFile();

            // Something went wrong, reset to previous settings
            if (LoadConfigFileFailed)
            {
                ConfigFile = oldConfigFile;
                LoadConfigFile();
            }
        }

        void ShowMessageBox(string caption, string text)
        {
            System.Windows.MessageBox.Show(text, caption);
        }

        /// <summary>
        /// Shows the message, then asks the running WPF application to shut down.
        /// </summary>
        void ExitWithMessageBox(string caption, string text)
        {
            System.Windows.MessageBox.Show(text, caption);
            System.Windows.Application.Current.Shutdown();
        }


        /// <summary>
        /// True only if the interpolation name is known, at least one texture exists and every
        /// texture is valid. With BatchCount above 1, every stream also needs a non-empty suffix,
        /// so BatchCount 2 with one empty suffix gives false.
        /// </summary>
        public bool ValidateSettings()
        {
            var isValid = true;
            if (BatchCount > 1)
            {
                isValid = Textures.All(t => t.Streams.All(s => !string.IsNullOrEmpty(s.Suffix)));
            }

            return (isValid &&
                    !string.IsNullOrEmpty(ResizeInterpolation) && 
                    ((Interpolations.ContainsKey(ResizeInterpolation)) && 
                    (Textures.Count > 0)) && 
                    (Textures.Count(t => t == null) == 0) && 
                    (Textures.Count(t => !t.IsValid()) == 0));
        }
    }
}
