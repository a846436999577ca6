/*
 * Ban record holding the banned id, player name, reason and two long time values.
 */
namespace VRage.Game
{
    public struct MyDedicatedBanData
    {
        public ulong BannedSteamId;
        public string PlayerName;
        public long Timestamp;
        public long ExpirationUTC;
        public string Reason;
    }
}
