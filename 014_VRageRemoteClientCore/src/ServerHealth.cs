using System;

namespace VRage.RemoteClient.Core
{
    /// <summary>
    /// Represents server health values with self-explanatory data members.
    /// </summary>
    public class ServerHealthValuesResponse : RemoteResponseBase<ServerHealthValuesData>
    {
    }

    /// <summary>
    /// Represents server health values with self-explanatory data members.
    /// </summary>
    public class ServerHealthValuesData
    {
        /// <summary>
        /// No property here notifies, so a bound view sees new figures only when given a new
        /// object.
        /// </summary>
        public float SimSpeed { get; set; }
        public float SimulationCpuLoad { get; set; }
        /// <summary>
        /// Plain int count, with no unit conversion applied here.
        /// </summary>
        public int TotalTime { get; set; }
        public int Players { get; set; }
        public string Version { get; set; }
        public int UsedPCU { get; set; }
        public string ServerName { get; set; }
        public string WorldName { get; set; }
        /// <summary>
        /// Unsigned, unlike Player.SteamID, which is a signed long.
        /// </summary>
        public ulong ServerId { get; set; }
    }
}
