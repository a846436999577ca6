/*
 * Protobuf sphere given by a center Position and a Radius; tags 0x25 and 0x27 must stay unchanged
 * so existing data still loads.
 */
using ProtoBuf;
using VRageMath;

namespace VRage.Game
{
    [ProtoContract]
    public struct EmptyArea
    {
        [ProtoMember(0x25)]
        public Vector3D Position;

        [ProtoMember(0x27)]
        public float Radius;
    }
}
