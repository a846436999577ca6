using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace VRage.FileSystem
{
    public enum MySearchOption
    {
        AllDirectories,
        TopDirectoryOnly
    }

    /// <summary>
    /// The game's folders: its content, and the user's data with the mods and saves in it.
    /// </summary>
    public static class MyFileSystem
    {
        public static string ContentPath { get; private set; }
        public static string UserDataPath { get; private set; }
        public static string ModsPath { get; private set; }
        public static string SavesPath { get; private set; }

        public static void Init(string contentPath, string userDataPath)
        {
            ContentPath = Path.GetFullPath(contentPath);
            UserDataPath = Path.GetFullPath(userDataPath);
            ModsPath = Path.Combine(UserDataPath, "Mods");
            SavesPath = Path.Combine(UserDataPath, "Saves");
            Directory.CreateDirectory(UserDataPath);
        }

        public static void Reset()
        {
            ContentPath = UserDataPath = ModsPath = SavesPath = null;
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static void EnsureDirectoryExists(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public static IEnumerable<string> GetFiles(string path, string searchPattern, MySearchOption option)
        {
            if (!Directory.Exists(path))
                return new string[0];
            return Directory.GetFiles(path, searchPattern, option == MySearchOption.AllDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Copies the folder's files and subfolders into the target, overwriting files there.
        /// </summary>
        public static void CopyAll(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (var directory in Directory.GetDirectories(source))
                CopyAll(directory, Path.Combine(target, Path.GetFileName(directory)));
        }

        /// <summary>
        /// The path of toPath seen from fromPath, which is taken as a file: "/a/b" to "/a/b/c/d.vs" gives
        /// "b/c/d.vs". A path on another root comes back unchanged.
        /// </summary>
        public static string MakeRelativePath(string fromPath, string toPath)
        {
            var from = new Uri(Path.GetFullPath(fromPath));
            var to = new Uri(Path.GetFullPath(toPath));
            if (from.Scheme != to.Scheme)
                return toPath;
            string relative = Uri.UnescapeDataString(from.MakeRelativeUri(to).ToString());
            if (relative.StartsWith(Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
                return toPath;
            return relative.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A mods folder name other than empty replaces "Mods". The shaders are the renderer's; nothing here reads them.
        /// </summary>
        public static void Init(string contentPath, string userDataPath, string modDirName, string shadersBasePath)
        {
            Init(contentPath, userDataPath);
            if (!string.IsNullOrEmpty(modDirName))
                ModsPath = Path.Combine(UserDataPath, modDirName);
        }

        /// <summary>
        /// Moves the user's data (mods, saves) to the given folder; null keeps it where Init put it.
        /// </summary>
        public static void InitUserSpecific(string userSpecificPath, string modDirName)
        {
            if (userSpecificPath == null)
                return;
            Init(ContentPath, userSpecificPath, modDirName, null);
        }
    }

    public static class MyStreamExtensions
    {
        /// <summary>
        /// A gzip stream (seekable) reads through a decompressing stream; any other is returned as it is.
        /// </summary>
        public static Stream UnwrapGZip(this Stream stream)
        {
            long start = stream.Position;
            int b1 = stream.ReadByte(), b2 = stream.ReadByte();
            stream.Position = start;
            return b1 == 0x1f && b2 == 0x8b ? new GZipStream(stream, CompressionMode.Decompress) : stream;
        }
    }
}
