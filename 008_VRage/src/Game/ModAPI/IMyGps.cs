/*
 * GPS marker holding a name, description, coordinates, HUD visibility and an optional discard
 * time.
 */
using System;
using VRageMath;

namespace VRage.Game.ModAPI
{
	public interface IMyGps
	{
		int Hash
		{
			get;
		}


		string Name
		{
			get; set;
		}

		string Description
		{
			get; set;
		}

		Vector3D Coords
		{
			get; set;
		}

		bool ShowOnHud
		{
			get; set;
		}

		/// <summary>
		/// Nullable, so a marker may have no discard time at all.
		/// </summary>
		TimeSpan? DiscardAt
		{
			get; set;
		}

		void UpdateHash();

		string ToString();
	}
}
