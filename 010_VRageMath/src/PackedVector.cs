namespace VRageMath.PackedVector
{
    // Packed vertex components as stored in model files; the unpacking is done by the vertex-format code.

    /// <summary>Four unsigned bytes in 32 bits.</summary>
    public struct Byte4
    {
        public uint PackedValue;
    }

    /// <summary>Two 16-bit floats in 32 bits.</summary>
    public struct HalfVector2
    {
        public uint PackedValue;
    }

    /// <summary>Four 16-bit floats in 64 bits.</summary>
    public struct HalfVector4
    {
        public ulong PackedValue;
    }
}
