/*
 * Adds Color helpers for approximate comparison, hex parsing and formatting, light-temperature
 * colors, and an HDR split into a base color plus a power-of-two intensity. The HDR methods share
 * k_MaxByteForOverexposedColor. GetHDRBaseColor scales a bright color down until its largest
 * channel is 191/255, and SetHDRIntensity multiplies that base by 2^intensity. With the intensity
 * that GetHDRIntensity returns, this rebuilds the original brightness.
 */
using System.Globalization;
using UnityEngine;

namespace Dorlenia.ExtendColors
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Alpha is ignored; each channel is compared within Mathf.Approximately's tolerance.
        /// </summary>
        public static bool ApproximatelyRGB(this Color color, Color other)
        {
            return Mathf.Approximately(color.r, other.r)
                && Mathf.Approximately(color.g, other.g)
                && Mathf.Approximately(color.b, other.b);
        }

        public static bool ApproximatelyRGBA(this Color color, Color other)
        {
            return color.ApproximatelyRGB(other)
                && Mathf.Approximately(color.a, other.a);
        }


        public static Color ColorFromHexString(this string hexString)
        {
            Color color = new Color();

            // Any string that ColorUtility rejects gives opaque black and logs a warning instead
            // of throwing.
            if (!ColorUtility.TryParseHtmlString(hexString, out color))
            {
                Debug.LogWarning("Invalid hex string '#" + hexString + "' in Color.FromHexString");
                color = Color.black;
            }

            return color;
        }


        public static Color ThreadSafeColorFromHexString(this string hexString)
        {
            Color c = new Color();
            bool bad = true;
            // Parses by hand without ColorUtility. It accepts only a leading '#' followed by six
            // or eight hex digits; other lengths fall through to black. A non-hex digit makes
            // Parse throw FormatException rather than return black.
            if (!string.IsNullOrEmpty(hexString) && hexString[0] == '#')
            {
                hexString = hexString.Substring(1);
                if (hexString.Length == 6) // rrggbb
                {
                    // For example, "FF8000" gives red 255, green 128 and blue 0, which is (1,
                    // 0.502, 0, 1).
                    int v = int.Parse(hexString, NumberStyles.HexNumber);
                    var red = (v >> 16) & 0xFF;
                    var green = (v >> 8) & 0xFF;
                    var blue = (v) & 0xFF;

                    c.r = red / 255.0f;
                    c.g = green / 255.0f;
                    c.b = blue / 255.0f;
                    c.a = 1;
                    bad = false;
                }
                else if (hexString.Length == 8) // rrggbbaa
                {
                    // Eight digits hold red in the top byte and alpha in the lowest byte; for
                    // example, "FF000080" is red at about 0.502 alpha.
                    ulong v = ulong.Parse(hexString, NumberStyles.HexNumber);
                    var red = (v >> 24) & 0xFF;
                    var green = (v >> 16) & 0xFF;
                    var blue = (v >> 8) & 0xFF;
                    var alpha = (v) & 0xFF;

                    c.r = red / 255.0f;
                    c.g = green / 255.0f;
                    c.b = blue / 255.0f;
                    c.a = alpha / 255.0f;
                    bad = false;
                }
            }
            if (bad)
            {
                Debug.LogWarning("Invalid hex string '#" + hexString + "' in Color.ThreadSafeColorFromHexString");
                c = Color.black;
            }
            return c;
        }


        public static string ToHexString(this Color color, bool withAlpha = true, bool withPound = true)
        {
            // With the defaults, Color.red becomes "#FF0000FF"; setting withAlpha to false drops
            // the last two digits.
            string prepend = withPound ? "#" : "";
            if (withAlpha)
            {
                return prepend + ColorUtility.ToHtmlStringRGBA(color);
            }
            else
            {
                return prepend + ColorUtility.ToHtmlStringRGB(color);
            }
        }

        public static void SetFromTemperatureK(this ref Color color, float k)
        {
            // Only RGB are replaced; the existing alpha is kept.
            Color t_col = ColorFromTemperatureK(k);
            color.r = t_col.r;
            color.g = t_col.g;
            color.b = t_col.b;
        }

        /**
         * Approximates the color of a light source at the given temperature in Kelvin
         */
        public static Color ColorFromTemperatureK(float k)
        {
            // The fit works in hundreds of kelvin. At or below 6600 K, red is full and green rises
            // with the logarithm; above that, red and green fall as powers and blue is full. Blue
            // is 0 up to 1900 K. For example, 6600 K gives green of about 1.003 and blue of about
            // 0.990 before the 2.2 power and the clamp.
            float tmpKelvin = k / 100;

            float red;
            float green;
            float blue;

            if (tmpKelvin <= 66)
            {
                red = 1;
                green = 0.39008158f * Mathf.Log(tmpKelvin) - 0.6318414f;
                if (tmpKelvin <= 19)
                {
                    blue = 0;
                }
                else
                {
                    blue = 0.5432068f * Mathf.Log(tmpKelvin - 10) - 1.1962541f;
                }
            }
            else
            {
                red = 1.2929362f * Mathf.Pow(tmpKelvin - 60, -0.13320476f);
                green = 1.1298909f * Mathf.Pow(tmpKelvin - 60, -0.075514846f);
                blue = 1;
            }
            //srgb to color space
            red = Mathf.Pow(red, 2.2f);
            green = Mathf.Pow(green, 2.2f);
            blue = Mathf.Pow(blue, 2.2f);
            return new Color(Mathf.Clamp01(red), Mathf.Clamp01(green), Mathf.Clamp01(blue));
        }

        /**
         * we define hdri intensity as the number of "doubling" exposure we need to use 
         * to achieve the maximun superbrightness.
         */
        private const byte k_MaxByteForOverexposedColor = 191;
        public static float GetHDRIntensity(this Color c, bool fullRange = false)
        {
            // Returns log2(maxComponent * 255 / maxbyte). With the default 191, a largest
            // component of 2 gives about 1.42, and a largest component of exactly 191/255 gives 0.
            // A black color gives negative infinity.
            float maxbyte = fullRange ? 255 : k_MaxByteForOverexposedColor;
            float maxValue = c.maxColorComponent;
            float div = maxbyte / maxValue;
            return Mathf.Log(255 / div) / Mathf.Log(2);

        }
        /**
         * this method transform the color into a plain fitting (<=1) color for base color
         */
        public static Color GetHDRBaseColor(this Color c, bool fullRange = false)
        {
            Color fin = new Color();
            float maxVal = c.maxColorComponent;
            // Colors already within 0..1 are returned unchanged, alpha included.
            if (maxVal <= 1)
            {
                fin = c;
            }
            else
            {
                // Scales all channels by one factor so the largest lands on maxbyte, which keeps
                // the hue. For example, (2, 1, 0.5) becomes about (0.749, 0.375, 0.187).
                float maxbyte = (fullRange ? 255 : k_MaxByteForOverexposedColor) / 255.0f;
                float div = maxbyte / maxVal;
                fin.r = Mathf.Min(maxbyte, div * c.r);
                fin.g = Mathf.Min(maxbyte, div * c.g);
                fin.b = Mathf.Min(maxbyte, div * c.b);
                fin.a = c.a;
            }
            return fin;
        }

        /**
         * performs the hdr transformation
         */
        public static void SetHDRIntensity(this ref Color c, float intensity)
        {

            float alpha = c.a;
            // Multiplying a Color also scales alpha, so alpha is restored afterwards. The 191
            // limit applies here, so passing GetHDRIntensity() of a bright color reproduces it:
            // 0.749 * 2^1.42 ≈ 2.
            c = c.GetHDRBaseColor() * Mathf.Pow(2, intensity);
            c.a = alpha;
        }
    }
}
