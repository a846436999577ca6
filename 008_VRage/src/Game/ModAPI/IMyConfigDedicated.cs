/*
 * Dedicated server configuration covering administrators, bans, network ports, world and scenario
 * selection, session settings and remote API options, most of them both readable and writable.
 */
using System.Collections.Generic;
using VRage.Utils;
using VRageMath;

namespace VRage.Game.ModAPI
{
	public interface IMyConfigDedicated : IMyConfigDedicatedBase
	{
		/// <summary>
		/// This is a HashSet, so an id added twice is stored only once.
		/// </summary>
		HashSet<ulong> Administrators
		{
			get; set;
		}

		HashSet<MyDedicatedBanData> Banned
		{
			get; set;
		}

		ulong GroupID
		{
			get; set;
		}

		bool IgnoreLastSession
		{
			get; set;
		}

		string IP
		{
			get; set;
		}

		/// <summary>
		/// Get-only here, unlike most other members.
		/// </summary>
		string LoadWorld
		{
			get;
		}

		/// <summary>
		/// Has no setter, but callers can still modify the returned List itself.
		/// </summary>
		List<ulong> Mods
		{
			get;
		}

		bool PauseGameWhenEmpty
		{
			get; set;
		}

		MyDefinitionId Scenario
		{
			get; set;
		}

		string ServerName
		{
			get; set;
		}

		int ServerPort
		{
			get; set;
		}

		MyObjectBuilder_SessionSettings SessionSettings
		{
			get; set;
		}

		int SteamPort
		{
			get; set;
		}

		string WorldName
		{
			get; set;
		}

        bool RemoteApiEnabled
        {
            get; set;
        }

        bool PublicRemoteApiEnabled
        {
            get; set;
        }

        string RemoteSecurityKey
        {
            get; set;
        }

        int RemoteApiPort
        {
            get; set;
        }
	}
}
