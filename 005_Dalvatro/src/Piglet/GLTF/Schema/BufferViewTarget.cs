/*
 * Buffer view targets; None is 0, so an unset target matches neither numbered member.
 */
namespace Piglet.GLTF.Schema
{
    public enum BufferViewTarget
    {
        None,
        ArrayBuffer = 34962,
        ElementArrayBuffer = 34963
    }
}
