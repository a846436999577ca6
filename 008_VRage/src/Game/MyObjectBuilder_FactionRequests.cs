/*
 * Protobuf record that pairs one faction id with a list of long ids.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace VRage.Game
{
    [ProtoContract]
    public struct MyObjectBuilder_FactionRequests
    {
        [ProtoMember(0x22)]
        public long FactionId;
        [ProtoMember(0x25)]
        public List<long> FactionRequests;
    }
}
