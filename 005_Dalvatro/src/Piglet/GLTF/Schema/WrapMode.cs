/*
 * Wrap modes with fixed numbers; None is 0, and the other members are not listed in value order.
 */
namespace Piglet.GLTF.Schema
{
    public enum WrapMode
    {
        None = 0,
        ClampToEdge = 33071,
        MirroredRepeat = 33648,
        Repeat = 10497
    }
}
