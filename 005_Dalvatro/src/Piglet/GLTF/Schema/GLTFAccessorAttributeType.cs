/*
 * Accessor element shapes, from SCALAR through MAT4; SCALAR is 0 and the default.
 */
namespace Piglet.GLTF.Schema
{
    public enum GLTFAccessorAttributeType
    {
        SCALAR,
        VEC2,
        VEC3,
        VEC4,
        MAT2,
        MAT3,
        MAT4
    }
}
