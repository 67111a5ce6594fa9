/*
 * Implicit values give UnsignedByte 5121, Short 5122 and UnsignedShort 5123; UnsignedInt is then
 * set to 5125, so Float is 5126 and no member is 5124.
 */
namespace Piglet.GLTF.Schema
{
    public enum GLTFComponentType
    {
        Byte = 5120,
        UnsignedByte,
        Short,
        UnsignedShort,
        UnsignedInt = 5125,
        Float
    }
}
