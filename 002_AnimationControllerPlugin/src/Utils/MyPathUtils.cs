using System.IO;

namespace AnimationControllerPlugin.Utils
{
    public static class MyPathUtils
    {
        static readonly char[] m_separatorArray = { '\\', '/' };
        public static string CurrentContentPath { get; set; }

        /// <summary>
        /// Splits on backslashes and slashes. Searching from the end, the first folder named "content"
        /// (any case) or holding a "contentfolder" file is the root; returns what follows it, or
        /// null.
        /// </summary>
        public static string GetRelativePathFromContent(string path)
        {
            string[] parts = path.Split(m_separatorArray);
            int contentIndex = -1;

            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (parts[i].ToLowerInvariant() == "content")
                {
                    contentIndex = i;
                    break;
                }

                // Checks the prefix through part i, each pass one level shorter.
                string[] subParts = new string[i + 1];
                System.Array.Copy(parts, 0, subParts, 0, subParts.Length);
                if (File.Exists(Path.Combine(string.Join(Path.DirectorySeparatorChar.ToString(), subParts), "contentfolder")))
                {
                    contentIndex = i;
                    break;
                }
            }

            if (contentIndex == -1)
                return null;

            string[] relativeParts = new string[parts.Length - contentIndex - 1];
            System.Array.Copy(parts, contentIndex + 1, relativeParts, 0, relativeParts.Length);
            return string.Join("\\", relativeParts);
        }

        /// <summary>
        /// Returns the content root itself, with the same search as GetRelativePathFromContent, or
        /// null.
        /// </summary>
        public static string GetContentPath(string path)
        {
            string[] parts = path.Split(m_separatorArray);
            int contentIndex = -1;

            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (parts[i].ToLowerInvariant() == "content")
                {
                    contentIndex = i;
                    break;
                }

                string[] subParts = new string[i + 1];
                System.Array.Copy(parts, 0, subParts, 0, subParts.Length);
                string contentPath = string.Join(Path.DirectorySeparatorChar.ToString(), subParts);
                if (File.Exists(Path.Combine(contentPath, "contentfolder")))
                {
                    return contentPath;
                }
            }

            if (contentIndex == -1)
                return null;

            string[] newParts = new string[contentIndex + 1];
            System.Array.Copy(parts, 0, newParts, 0, newParts.Length);
            // Empty entries are kept, so a leading separator (a rooted path) stays in the result.
            return string.Join(Path.DirectorySeparatorChar.ToString(), newParts);
        }

        public static string GetAbsolutePath(string path)
        {
            if (CurrentContentPath == null)
                return path;

            // A relative path is stored with backslashes; with no content path, the input is
            // returned as it is.
            return Path.Combine(CurrentContentPath, path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
