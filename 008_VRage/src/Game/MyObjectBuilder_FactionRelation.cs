/*
 * Protobuf relation between two faction ids; keeping tags 0x15, 0x18 and 0x1b fixed keeps existing
 * data readable.
 */
using ProtoBuf;

namespace VRage.Game
{
    using VRage.Scene;

    [ProtoContract]
    public struct MyObjectBuilder_FactionRelation
    {
        [ProtoMember(0x15)]
        public long FactionId1;
        [ProtoMember(0x18)]
        public long FactionId2;
        [ProtoMember(0x1b)]
        public MyRelationsBetweenIdentities Relation;
    }
}
