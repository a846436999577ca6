/*
 * Ways to assemble textures: array, cube, volume or cube array.
 */
using System;

namespace TexturePacking.TextureArrayEntities
{
    public enum AssemblerMode
    {
        Array,
        Cube,
        Volume,
        CubeArray
    }
}
