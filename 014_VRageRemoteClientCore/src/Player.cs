/*
 * Player entries serve the online, banned and kicked lists, each list wrapped in its own typed
 * response. Faction tag, faction name and promote level notify on change, while SteamID and
 * DisplayName are plain. Rank is derived from the promote level, and ToString falls back to the
 * Steam ID when no name is set.
 */
using System;
using System.Collections.Generic;

namespace VRage.RemoteClient.Core
{
    public class Player : BindableBase
    {
        int m_promoteLevel;
        string m_factionName;
        string m_factionTag;

        public long SteamID { get; set; }
        public string DisplayName { get; set; }
        public string FactionTag
        {
            get { return m_factionTag; }
            set
            {
                if (m_factionTag != value)
                {
                    m_factionTag = value;
                    NotifyPropertyChanged("FactionTag");
                }
            }
        }
        public string FactionName
        {
            get { return m_factionName; }
            set
            {
                if (m_factionName != value)
                {
                    m_factionName = value;
                    NotifyPropertyChanged("FactionName");
                }
            }
        }
        public int PromoteLevel
        {
            get { return m_promoteLevel; }
            set
            {
                if (m_promoteLevel != value)
                {
                    m_promoteLevel = value;
                    NotifyPropertyChanged("PromoteLevel");
                    // Rank has no setter, so its change is announced here whenever PromoteLevel
                    // changes; without this, bound Rank displays would stay stale.
                    NotifyPropertyChanged("Rank");
                }
            }
        }
        public string Rank
        {
            get
            {
                // Builds one star per promote level: level 3 gives "***" and level 0 gives an
                // empty string. A negative level makes the array allocation throw.
                char[] stars = new char[PromoteLevel];
                for (int i = 0; i < PromoteLevel; i++)
                {
                    stars[i] = '*';
                }
                return new string(stars);
            }
        }

        public override string ToString()
        {
            // A null or empty name yields the Steam ID's digits, for example "12345" for an
            // unnamed player with that ID.
            if (String.IsNullOrEmpty(DisplayName)) return SteamID.ToString();
            return DisplayName;
        }
    }

    public class WorldBannedPlayersResponse : RemoteResponseBase<WorldBannedPlayers>
    {
    }


    public class WorldBannedPlayers
    {
        public List<Player> BannedPlayers { get; set; }
    }

    public class WorldKickedPlayersResponse : RemoteResponseBase<WorldKickedPlayers>
    {
    }
    public class WorldKickedPlayers
    {
        public List<Player> KickedPlayers { get; set; }
    }

    public class WorldPlayersResponse : RemoteResponseBase<WorldPlayers>
    {

    }

    public class WorldPlayers
    {
        public List<Player> Players { get; set; }
    }
}
