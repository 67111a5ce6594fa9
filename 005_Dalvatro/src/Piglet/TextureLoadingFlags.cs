/*
 * Bit flags for texture loading; Linear | Mipmaps is 5, and None is 0.
 */
using System;

namespace Piglet
{
    [Flags]
    public enum TextureLoadingFlags
    {
        None = 0,
        Linear = 1,
        NormalMap = 2,
        Mipmaps = 4
    }
}
