/*
 * Three alpha modes, with OPAQUE as 0 and so the default.
 */
namespace Piglet.GLTF.Schema
{
    public enum AlphaMode
    {
        OPAQUE,
        MASK,
        BLEND
    }
}
