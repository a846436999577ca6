// Stand-in for the model import library's rebuild check, written from this project's callers
// (003 Check outdated, and this builder's up-to-date test).
using System.IO;

namespace VRageRender.Import
{
    public static class ModelAutoRebuild
    {
        /// <summary>
        /// True when the model exists and is not older than any of the given source files that exist.
        /// </summary>
        public static bool IsModelActual(string mwmPath, params string[] sourcePaths)
        {
            if (!File.Exists(mwmPath))
                return false;
            var modelTime = File.GetLastWriteTimeUtc(mwmPath);
            foreach (var source in sourcePaths)
            {
                if (File.Exists(source) && File.GetLastWriteTimeUtc(source) > modelTime)
                    return false;
            }
            return true;
        }
    }
}
