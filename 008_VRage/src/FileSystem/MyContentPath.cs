/*
 * Splits a path into a root folder and a path below that root. A relative path is taken as
 * relative to one mod's folder if the file exists there, and to the content folder otherwise. A
 * rooted path is normalized and matched against the mods folder first, then the content folder.
 * Absolute joins the two parts back together.
 */
using System.IO;

namespace VRage.FileSystem
{
    /// <summary>
    /// A file of the game content or of a mod: the root folder it belongs to (the content folder
    /// or Mods/&lt;mod&gt;) and its path inside that root. A file outside both keeps its full path
    /// and has no root.
    /// </summary>
    public struct MyContentPath
    {
        public readonly string Path;
        public readonly string RootFolder;

        public string Absolute => RootFolder == null ? Path : System.IO.Path.Combine(RootFolder, Path);

        public MyContentPath(string path, string possibleModPath = null)
        {
            Path = path;
            RootFolder = null;
            if (string.IsNullOrEmpty(path))
                return;
            if (!System.IO.Path.IsPathRooted(path))
            {
                // The mod folder wins only when a mod name is given, the mods path is set and the
                // file exists there. No existence check is made for the content folder.
                RootFolder = possibleModPath != null && MyFileSystem.ModsPath != null && File.Exists(System.IO.Path.Combine(MyFileSystem.ModsPath, possibleModPath, path))
                    ? System.IO.Path.Combine(MyFileSystem.ModsPath, possibleModPath) : MyFileSystem.ContentPath;
                return;
            }
            Path = System.IO.Path.GetFullPath(path);
            string inMods = Below(MyFileSystem.ModsPath, Path);
            // Example: with ModsPath D:\Mods, the path D:\Mods\Ship\Textures\a.dds gives root
            // D:\Mods\Ship and path Textures\a.dds. A separator at index 0, or no separator at
            // all, means there is no mod folder name, so the content folder is tried next.
            if (inMods != null && inMods.IndexOf(System.IO.Path.DirectorySeparatorChar) > 0)
            {
                string mod = inMods.Remove(inMods.IndexOf(System.IO.Path.DirectorySeparatorChar));
                RootFolder = System.IO.Path.Combine(MyFileSystem.ModsPath, mod);
                Path = inMods.Substring(mod.Length + 1);
            }
            else if (Below(MyFileSystem.ContentPath, Path) != null)
            {
                RootFolder = MyFileSystem.ContentPath;
                Path = Below(MyFileSystem.ContentPath, Path);
            }
        }

        private static string Below(string folder, string path)
        {
            if (folder == null)
                return null;
            // The trailing separator keeps C:\Content2\x from counting as below C:\Content.
            folder = folder.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return path.StartsWith(folder) ? path.Substring(folder.Length) : null;
        }

        public static implicit operator MyContentPath(string path)
        {
            return new MyContentPath(path);
        }

        public override string ToString()
        {
            return Absolute;
        }
    }
}
