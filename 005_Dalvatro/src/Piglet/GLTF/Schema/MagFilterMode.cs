/*
 * Linear follows Nearest implicitly, so it is 9729, while None stays 0.
 */
namespace Piglet.GLTF.Schema
{
    public enum MagFilterMode
    {
        None,
        Nearest = 9728,
        Linear
    }
}
