// Stand-in for the Unity engine's text types that UI text names: TextAnchor, FontStyle and TextCore's Glyph.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}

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
