/*
 * Lazily created singleton that loads every profile once and tracks which one is active. Profiles
 * come from subfolders of a Profiles folder in the working directory that contain a file named
 * TexturePacking, and each is keyed by its folder name. When there are none, a single default
 * profile is made.
 */
using System.Collections.Generic;
using System.Linq;


namespace TexturePacking.Entities
{
	public class MySettingsProvider
	{
		private const string DEFAULT_SETTINGS_NAME = "Default settings";

		private MyLocalSettings m_localSettings;
		private Profile m_active;

		private static MySettingsProvider m_instance;

		public static MySettingsProvider Instance
		{
			get { return m_instance ?? (m_instance = new MySettingsProvider()); }
		}

		public MyLocalSettings LocalSettings
		{
			get { return m_localSettings; }
		}

		// All profiles
		public IEnumerable<string> SettingNames
		{
			get { return m_profilesByName.Keys; }
		}

		public Profile Get(string name = null)
		{
			// The default name is added only when no profile folder was found, so unless a folder
			// has that name, this lookup then throws KeyNotFoundException.
			if (name == null) name = DEFAULT_SETTINGS_NAME;
			return m_profilesByName[name];
		}
		public Profile Active
		{
			get { return m_active; }
		}

		public string ActiveName { get; private set; }

		public void MakeActive(Profile profile)
		{
			m_active = profile;
			// Finds the name by reference; a profile not in the map leaves ActiveName unchanged.
			var pair = m_profilesByName.FirstOrDefault(x => x.Value == profile);
			if (pair.Key != null)
				ActiveName = pair.Key;
		}

		private MySettingsProvider()
		{
			var folders = System.IO.Directory.GetDirectories(System.IO.Directory.GetCurrentDirectory(), "Profiles");
			if (folders.Length > 0)
			{
				folders = System.IO.Directory.GetDirectories(folders[0]);
				foreach (var folder in folders)
				{
					var files = System.IO.Directory.GetFiles(folder, "TexturePacking", System.IO.SearchOption.TopDirectoryOnly);
					if (files.Length > 0)
					{
						var name = System.IO.Path.GetFileName(folder);
						var profile = new Profile(files[0]);
						m_profilesByName[name] = profile;
					}

				}
			}

			m_localSettings = MyLocalSettings.Deserialize() ?? new MyLocalSettings();
			if (m_profilesByName.Count > 0)
			{
				MakeActive(m_profilesByName[m_profilesByName.Keys.First()]);
			}
			else
			{
				m_profilesByName[DEFAULT_SETTINGS_NAME] = new Profile();
				MakeActive(m_profilesByName[DEFAULT_SETTINGS_NAME]);
			}
		}


		/// <summary>
		/// Field initializers run before the constructor body, so this map exists when the
		/// constructor fills it.
		/// </summary>
		private Dictionary<string, Profile> m_profilesByName = new Dictionary<string, Profile>();
	}
}
