/*
 * Cheater records, listed in CheatersList and wrapped in a typed response; the server date time is
 * kept as text.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace VRage.RemoteClient.Core
{
    public class CheaterRecord
    {
        [Browsable(false)]
        public uint Id { get; set; }
        public string Name { get; set; }

        [DisplayName("Date Time")]
        public string ServerDateTime { get; set; }

        [Browsable(false)]
        public ulong PlayerId { get; set; }

        public string Explanation { get; set; }
    }

    public class CheatersList
    {
        public List<CheaterRecord> Cheaters { get; set; }
    }

    public class CheatersListResponse : RemoteResponseBase<CheatersList>
    {

    }
}
