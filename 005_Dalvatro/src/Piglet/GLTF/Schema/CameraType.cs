/*
 * Two camera projections, perspective or orthographic; perspective is the default.
 */
namespace Piglet.GLTF.Schema
{
    public enum CameraType
    {
        perspective,
        orthographic
    }
}
