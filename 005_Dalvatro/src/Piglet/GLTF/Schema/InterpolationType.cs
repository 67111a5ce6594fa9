/*
 * Three interpolation modes, with LINEAR as 0 and so the default.
 */
namespace Piglet.GLTF.Schema
{
    public enum InterpolationType
    {
        LINEAR,
        STEP,
        CUBICSPLINE
    }
}
