/*
 * Protobuf record of a faction member's id with leader and founder flags; its tags must stay fixed
 * for existing data.
 */
using ProtoBuf;

namespace VRage.Game
{
    [ProtoContract]
    public struct MyObjectBuilder_FactionMember
    {
        [ProtoMember(0xe)]
        public long PlayerId;
        [ProtoMember(20)]
        public bool IsLeader;
        [ProtoMember(0x1a)]
        public bool IsFounder;
    }
}
