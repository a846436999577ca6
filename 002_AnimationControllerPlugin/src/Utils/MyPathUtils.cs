using System.IO;

namespace AnimationControllerPlugin.Utils
{
    public static class MyPathUtils
    {
        static readonly char[] m_separatorArray = { '\\' };
        public static string CurrentContentPath { get; set; }

        /// <summary>
        /// Splits on backslashes only. Searching from the end, the first folder named "content"
        /// (any case) or holding a "contentfolder" file is the root; returns what follows it, or
        /// null.
        /// </summary>
        public static string GetRelativePathFromContent(string path)
        {
            string[] parts = path.Split(m_separatorArray, System.StringSplitOptions.RemoveEmptyEntries);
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
                if (File.Exists(string.Join("\\", subParts) + "\\contentfolder"))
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
            string[] parts = path.Split(m_separatorArray, System.StringSplitOptions.RemoveEmptyEntries);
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
                string contentPath = string.Join("\\", subParts);
                if (File.Exists(contentPath + "\\contentfolder"))
                {
                    return contentPath;
                }
            }

            if (contentIndex == -1)
                return null;

            string[] newParts = new string[contentIndex + 1];
            System.Array.Copy(parts, 0, newParts, 0, newParts.Length);
            // Empty entries are dropped by the split, so a leading "\\" is not kept in the result.
            return string.Join("\\", newParts);
        }

        public static string GetAbsolutePath(string path)
        {
            if (CurrentContentPath == null)
                return path;

            // Joins with a backslash, unchecked; with no content path, the input is returned as it
            // is.
            return CurrentContentPath + "\\" + path;
        }
    }
}
