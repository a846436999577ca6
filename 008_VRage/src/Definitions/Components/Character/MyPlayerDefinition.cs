using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;

namespace VRage.Definitions.Components.Character
{
	/// <summary>
	/// The generated player definition is a simple container to hold the steam id and
	/// identity id. This allows comparing entity components (which requires at least a
	/// definition with an id) with the player.
	/// </summary>
	public class MyPlayerDefinition : MyVisualDefinitionBase
	{
		public ulong SteamId { get; private set; }
		public long? IdentityId { get; private set; }
		public string DisplayName { get; private set; }
		/// <summary>
		/// Builds a definition in code rather than from data, so a player can be compared with
		/// entity components that need a definition id.
		/// </summary>
		public MyPlayerDefinition(ulong steamId, long? identityId, string displayName)
		{
			SteamId = steamId;
			IdentityId = identityId;
			DisplayName = displayName;

			// The subtype is the steam id as text, so two players with the same steam id share one
			// definition id.
			Id = new MyDefinitionId(MyObjectBuilderType.Parse("Player"), SteamId.ToString());
			Icons = new[] { "Textures/GUI/Icons/Bots/SpawnServant.dds" };
			DisplayName = displayName;
			// Both the display name property and the display string hold the same name.
			DisplayNameString = displayName;
		}
	}
}
