/*
 * Pairs a bone's integer grid position with an offset vector made of byte components.
 */
namespace VRage.Game
{
    public struct BoneInfo
    {
        public SerializableVector3I BonePosition;
        public SerializableVector3UByte BoneOffset;
    }
}
