/*
 * Reads and writes a ControlsFile as XML under the user data folder. Load returns null on any
 * failure, and when the file is missing it first writes an empty default file. Save stamps the
 * current game version into the object and logs errors rather than throwing them.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using VRage.FileSystem;
using VRage.Logging;
using VRage.Serialization;
using VRage.Utils;
using VRage.ObjectBuilders;
using VRageMath;
using VRage.Game;

namespace VRage.Input
{
    public static class MyControlsLoader
    {
        public static ControlsFile Load(string filename)
        {
            ControlsFile file = null;

            try
            {
                string filePath = Path.Combine(MyFileSystem.UserDataPath, filename);
				XmlSerializer serializer = new XmlSerializer(typeof(ControlsFile));
				TextReader reader;
				reader = new StreamReader(filePath);
				file = (ControlsFile)serializer.Deserialize(reader);
				reader.Close();
            }
            catch (FileNotFoundException)
            {
                // Only a missing file takes this path. A missing folder raises
                // DirectoryNotFoundException, which is not a FileNotFoundException, so it is only
                // logged. In both cases Load returns null, not the default written here.
                Save(new ControlsFile(), filename);
            }
            catch (Exception e)
            {
				MyLog.Default.Error("Failed loading controls config file: {0} with exception: {1}", filename, e.Message);
            }
            return file;
        }

        public static void Save(ControlsFile file, string filename)
        {
            if (file == null || filename == null)
                return;

            // This changes the caller's object, so any saved file carries the running build's
            // version.
            file.GameVersion = MyFinalBuildConstants.GAME_VERSION.ToString();

            try
            {
                string filePath = Path.Combine(MyFileSystem.UserDataPath, filename);
				XmlSerializer serializer = new XmlSerializer(typeof(ControlsFile));
				TextWriter writer;
				writer = new StreamWriter (filePath);
				serializer.Serialize (writer, file);
				writer.Close ();
            }
            catch (Exception e)
            {
				MyLog.Default.Error("Failed saving controls config file: {0} with exception: {1}", filename, e.Message);
            }
        }
    }
}
