/*
 * Tracks unsaved changes and saves, optionally prompting for a new path.
 */
namespace VisualScriptingPlugin
{
    public interface ISavableForm
    {
        bool IsDirty { get; set; }
        void Save(bool promptForNewPath = false, string missionName = null);
    }
}
