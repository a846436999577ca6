/*
 * Read-only access to the content, mods, user data and saves paths.
 */
namespace VRage.Game.ModAPI
{
    public interface IMyGamePaths
	{
		string ContentPath
		{
			get;
		}

		string ModsPath
		{
			get;
		}

		string UserDataPath
		{
			get;
		}

		string SavesPath
		{
			get;
		}
	}
}
