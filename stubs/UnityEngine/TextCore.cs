// Stand-in for the Unity engine's TextCore glyph records, as font assets hand them out.
namespace UnityEngine.TextCore
{
    public struct GlyphMetrics
    {
        public float horizontalBearingX { get; set; }
        public float horizontalBearingY { get; set; }
    }

    public class Glyph
    {
        public GlyphMetrics metrics { get; set; }
    }
}
