/*
 * Render pipeline kinds, with BuiltIn as 0 and the default, plus Unsupported.
 */
namespace Piglet
{
    public enum RenderPipelineType
    {
        BuiltIn,
        URP,
        Unsupported
    }
}
