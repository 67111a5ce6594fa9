/*
 * Image formats, with PNG as 0 and Unknown last.
 */
namespace Piglet
{
    public enum ImageFormat
    {
        PNG,
        JPEG,
        KTX2,
        Unknown
    }
}
