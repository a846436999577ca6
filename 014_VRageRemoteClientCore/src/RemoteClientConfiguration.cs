/*
 * Keeps the client's settings in one XML file under the user's roaming application-data folder:
 * SMTP and email notification options, saved connection profiles and notification rules. The
 * static constructor loads the file once into Instance when the type is first used. Load writes
 * and returns defaults when the folder or file is missing, and otherwise deserializes the file.
 * Save rewrites the whole file from the current object. The brace-wrapped constants are the
 * placeholders that the default email body contains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace VRage.RemoteClient.Core
{
    public sealed class RemoteClientConfiguration
    {
        public const string ApppName = "VRageRemoteClient";
        /// <summary>
        /// Set only by the static constructor. Calls to Load or CreateDefault return new objects
        /// but never replace it.
        /// </summary>
        private static RemoteClientConfiguration m_instance;
        private const string m_cfgExtension = ".cfg";

        /// <summary>
        /// Created once and shared. It writes the public read/write properties and the public
        /// fields, including Profiles and Notifications.
        /// </summary>
        private static readonly XmlSerializer m_serializer = new XmlSerializer(typeof(RemoteClientConfiguration));

        public static readonly string SERVER_NAME_VARIABLE = "{ServerName}";
        public static readonly string WORLD_NAME_VARIABLE = "{WorldName}";
        public static readonly string NOTIFICATION_NAME_VARIABLE = "{NotificationName}";
        public static readonly string NOTIFICATION_CONDITION_VARIABLE = "{NotificationCondition}";
        public static readonly string NOTIFICATION_CONDITION_VALUE = "{NotificationValue}";
        public static readonly string ACTUAL_AVERAGE_VALUE = "{ActualValue}";

        public static RemoteClientConfiguration Instance
        {
            get
            {
                return m_instance;
            }
        }

        #region Public settings

        public string EmailFromAddress { get; set; }
        public string EmailToAddress { get; set; }
        public string SmtpHost { get; set; }
        public int SmtpPort { get; set; }
        public string NotificationEmailBody { get; set; }
		public int AntispamDelay { get; set; }

        #region WIP

        public bool SmtpEnableSsl { get; set; }
        public bool SmtpEnableLogin { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }

        #endregion

        /// <summary>
        /// Public fields, so XmlSerializer includes them. The constructor starts both as empty
        /// lists.
        /// </summary>
        public List<ConnectionProfile> Profiles;
        public List<NotificationSettings> Notifications;

        #endregion

        /// <summary>
        /// Runs once on first use. An I/O or XML error here is rethrown as a
        /// TypeInitializationException, and the type is then unusable for the rest of the process.
        /// </summary>
        static RemoteClientConfiguration()
        {
            m_instance = Load();
        }   // end constructor

        /// <summary>
        /// Starts with empty lists, so a default configuration saves with empty Profiles and
        /// Notifications elements instead of null ones.
        /// </summary>
        RemoteClientConfiguration()
        {
            Profiles = new List<ConnectionProfile>();
            Notifications = new List<NotificationSettings>();
        }

        /// <summary>
        /// Writes and returns defaults when the folder or the file is missing.
        /// </summary>
        public static RemoteClientConfiguration Load()
        {
            // The folder check runs first and creates the folder as a side effect. When it reports
            // a new folder, the file check is skipped because the file cannot exist yet.
            if (CreateConfigurationDirectory() || !File.Exists(GetConfigurationFilePath()))
            {
                var cfg = CreateDefault();
                cfg.Save();
                return cfg;
            }

            var path = GetConfigurationFilePath();

            RemoteClientConfiguration loadedCfg = null;

            using (var reader = new StreamReader(path, Encoding.UTF8))
            {
                // Malformed XML throws InvalidOperationException; a root that is not this type
                // yields null through "as", and null is what gets returned.
                loadedCfg = m_serializer.Deserialize(reader) as RemoteClientConfiguration;
            }   // end using

            return loadedCfg;
        }

        static string GetConfigurationFilePath()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Resolves to ApplicationData\VRageRemoteClient\VRageRemoteClient.cfg.
            return Path.Combine(appDataFolder, RemoteClientConfiguration.ApppName, "VRageRemoteClient" + m_cfgExtension);
        }

        /// <summary>
        /// Returns true only when it had to create the folder, which Load treats as a first run.
        /// </summary>
        static bool CreateConfigurationDirectory()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var configDirectory = Path.Combine(appDataFolder, RemoteClientConfiguration.ApppName);
            if (!Directory.Exists(configDirectory))
            {
                Directory.CreateDirectory(configDirectory);
                return true;
            }
            return false;
        }

        public static RemoteClientConfiguration CreateDefault()
        {
            var cfg = new RemoteClientConfiguration();
            SetDefaultNotificationEmailBody(cfg);
			// The default anti-spam delay is 2; other defaults are left at their type defaults
			// (null strings, port 0, false).
			cfg.AntispamDelay = 2;
            return cfg;
        }

        private static void SetDefaultNotificationEmailBody(RemoteClientConfiguration config)
        {
            var sb = new StringBuilder();
            // Builds "Server: {ServerName} - World: {WorldName}", a blank line, then
            // "{NotificationName} is {NotificationCondition} {NotificationValue}. Actual average
            // value is {ActualValue}." followed by a newline.
            sb.AppendFormat("Server: {0} - World: {1}", SERVER_NAME_VARIABLE, WORLD_NAME_VARIABLE);
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendFormat("{0} is {1} {2}. Actual average value is {3}.", NOTIFICATION_NAME_VARIABLE, NOTIFICATION_CONDITION_VARIABLE, NOTIFICATION_CONDITION_VALUE, ACTUAL_AVERAGE_VALUE);
            sb.AppendLine();

            config.NotificationEmailBody = sb.ToString();
        }

        public void Save()
        {
            // Recreates the folder in case it was removed after loading. The writer's false
            // argument makes it overwrite the file rather than append.
            CreateConfigurationDirectory();
            using (var writer = new StreamWriter(GetConfigurationFilePath(), false, Encoding.UTF8))
            {
                m_serializer.Serialize(writer, this);
            }   // end using
        }

        #region Nested types

        /// <summary>
        /// One saved server entry, stored in the Profiles list. It has an implicit public
        /// parameterless constructor, which XmlSerializer needs.
        /// </summary>
        public class ConnectionProfile
        {
            public string Name { get; set; }
            public string Url { get; set; }
            public decimal Port { get; set; }
            public string SecurityKey { get; set; }
        }

        #endregion
    }
}
