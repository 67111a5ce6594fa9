/*
 * Properties a channel can target; translation is 0 and the default.
 */
namespace Piglet.GLTF.Schema
{
    public enum GLTFAnimationChannelPath
    {
        translation,
        rotation,
        scale,
        weights
    }
}
