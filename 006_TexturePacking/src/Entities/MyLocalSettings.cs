/*
 * Stores per-user options as XML in LocalSettings.xml in the current working directory, through
 * one lazily created XmlSerializer shared by Serialize and Deserialize.
 */
using System.IO;
using System.Xml.Serialization;

namespace TexturePacking.Entities
{
    public class MyLocalSettings
    {
        private static readonly string FILE_NAME = "LocalSettings.xml";

        private static XmlSerializer serialzer;

        public bool Verbose { get; set; }

		public bool KeepOpen { get; set; }

		public bool GenerateDefaults { get; set; }
		
        public string OutputFilePath { get; set; }

        public string SelectedProfileName { get; set; }
		
		/// <summary>
		/// XmlSerializer calls this constructor, so these values remain for any element missing
		/// from the file.
		/// </summary>
		public MyLocalSettings()
		{
            Verbose = true;
            KeepOpen = true;
            GenerateDefaults = true;
            OutputFilePath = "Output";
			SelectedProfileName = null;
		}

		public void Serialize()
		{
			InitSerializer();
			string path = Path.Combine(Directory.GetCurrentDirectory(), FILE_NAME);
			var writer = new StreamWriter(path);
			serialzer.Serialize(writer, this);
			writer.Close();
		}

		public static MyLocalSettings Deserialize()
        {
			string path = Path.Combine(Directory.GetCurrentDirectory(), FILE_NAME);

			// A missing file yields null, and the settings provider then falls back to a new
			// instance.
			if (!File.Exists(path))
				return null;

			InitSerializer();

			var reader = new StreamReader(path);
			var settings = serialzer.Deserialize(reader) as MyLocalSettings;
			reader.Close();

			return settings;
		}

		static void InitSerializer()
		{
			if (serialzer == null)
				serialzer = new XmlSerializer(typeof(MyLocalSettings));
		}
    }

}
