using UnityEngine;

namespace Dorlenia
{
    /// <summary>
    /// Hue, saturation and brightness, each in 0..1.
    /// </summary>
    public struct HSBColor
    {
        public float h;
        public float s;
        public float b;

        public HSBColor(float h, float s, float b)
        {
            this.h = h;
            this.s = s;
            this.b = b;
        }

        public Color ToColor()
        {
            // The alpha always comes out as 1, so FromColor followed by ToColor drops the source
            // alpha.
            return Color.HSVToRGB(h, s, b);
        }

        public static HSBColor FromColor(Color color)
        {
            HSBColor result = new HSBColor();
            // RGBToHSV ignores the alpha.
            Color.RGBToHSV(color, out result.h, out result.s, out result.b);
            return result;
        }
    }
}
