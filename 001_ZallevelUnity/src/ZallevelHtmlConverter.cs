/*
 * Turns HTML either into plain text or into the small rich-text tag set b, i, u, s, br and color.
 * ConvertoToTextMesh walks every element, renames the ones it can map (strong to b, links and
 * colored spans to color) and collects the rest for unwrapping. It then serializes the tree and
 * fixes the color attribute syntax with two regex passes. ParseHslColor and ParseRgbColor turn a
 * CSS color in a style attribute into a "#" hex string through ColorHelper.
 */
using ColorHelper;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Zallevel.Unity
{
    public class ZallevelHtmlConverter
    {
        public static string ConvertoToPlainText(string html)
        {
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            return htmlDocument.DocumentNode.InnerText;
        }

        public static string ConvertoToTextMesh(string html)
        {
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            HtmlNode node = htmlDocument.DocumentNode;
            List<HtmlNode> toRemove = new List<HtmlNode>();
            // Removal waits for the second loop because changing the tree would disturb this
            // enumeration; renames and attribute edits leave the structure as it is.
            foreach (var item in node.DescendantsAndSelf())
            {
                if (item.NodeType == HtmlNodeType.Element)
                {
                    if (item.Name == "span" && item.Attributes.Contains("alias"))
                    {
                        toRemove.Add(item);
                    }
                    else if (item.Name == "p")
                    {
                        toRemove.Add(item);
                    }
                    else if (item.Name == "span" && item.Attributes.Contains("style"))
                    {
                        string style = item.Attributes["style"].Value;
                        if (style != null)
                        {
                            string color = null;
                            if (Contains(style, "hsl"))
                                color = ParseHslColor(style);
                            else if (Contains(style, "rgb"))
                                color = ParseRgbColor(style);

                            if (!string.IsNullOrEmpty(color))
                            {
                                item.Attributes.Remove("style");
                                // An attribute with an empty name holding the hex value;
                                // serialized it reads <color ="#...">, which the closing regex
                                // passes turn into <color=#...>.
                                item.Attributes.Add("", color);
                                item.Name = "color";
                            }
                            else
                            {
                                // A style with no color that parses gets the span unwrapped:
                                // rgba(0,0,0,0.5) contains "rgb" but not "rgb(", so ParseRgbColor
                                // returns null.
                                toRemove.Add(item);
                            }
                        }
                        else
                        {
                            toRemove.Add(item);
                        }
                    }
                    else if (item.Name == "strong")
                    {
                        item.Name = "b";
                    }
                    else if (item.Name == "a")
                    {
                        item.Attributes.RemoveAll();
                        // Links lose href and every other attribute and become blue text; "blue"
                        // isn't hex, so it stays quoted as <color="blue">.
                        item.Attributes.Add("", "blue");
                        item.Name = "color";
                    }
                    else if (item.Name != "br" && item.Name != "b" && item.Name != "i" 
                        && item.Name != "u" && item.Name != "s")
                    {
                        toRemove.Add(item);
                    }
                }
            }
            foreach (var item in toRemove)
            {
                // With keepGrandChildren true only the tag goes; its children move up into the
                // parent, so the inner text is kept.
                item.ParentNode.RemoveChild(item, true);
            }
            string text = node.OuterHtml;
            text = ReplaceRegex(text, "<color =", "<color=");
            // Strips the quotes around "#" plus 6 to 8 hex digits; IgnoreCase lets uppercase
            // digits match as well.
            text = ReplaceRegex(text, "\"(#[0-9a-f]{6,8})\"", "$1");
            return text;
        }

        private static string ReplaceRegex(string input, string pattern, string substitution)
        {
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            return regex.Replace(input, substitution);
        }

        private static string ParseHslColor(string input)
        {
            string output = null;
            // Hue must be an integer, saturation and lightness percentages; this match is
            // case-sensitive, so "HSL(" passes Contains but yields null.
            string hslCSSPattern = "hsl\\(\\s*(\\d+)\\s*,\\s*(\\d+(?:\\.\\d+)?%)\\s*,\\s*(\\d+(?:\\.\\d+)?%)\\)";
            Match m = Regex.Match(input, hslCSSPattern);
            if (m.Success)
            {
                int h = Convert.ToInt32(m.Groups[1].Value);
                // Convert.ToByte rounds half to even, 50.5 giving 50 and 51.5 giving 52; a value
                // above 255 throws OverflowException.
                byte sl = Convert.ToByte(double.Parse(m.Groups[2].Value.Replace("%", ""), CultureInfo.InvariantCulture));
                byte l = Convert.ToByte(double.Parse(m.Groups[3].Value.Replace("%", ""), CultureInfo.InvariantCulture));
                HEX hex = ColorConverter.HslToHex(new HSL(h, sl, l));
                output = string.Format("#{0}", hex.Value);
            }
            return output;
        }

        private static string ParseRgbColor(string input)
        {
            string output = null;
            string rgbCSSPattern = "rgb\\(\\s*(\\d+)\\s*,\\s*(\\d+(?:\\.\\d+)?)\\s*,\\s*(\\d+(?:\\.\\d+)?)\\)";
            Match m = Regex.Match(input, rgbCSSPattern);
            if (m.Success)
            {
                // Channels above 255 are clamped first: rgb(300, 127.6, 0) gives 255, 128 and 0.
                byte r = Convert.ToByte(Math.Min(255d, double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)));
                byte g = Convert.ToByte(Math.Min(255d, double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)));
                byte b = Convert.ToByte(Math.Min(255d, double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture)));
                HEX hex = ColorConverter.RgbToHex(new RGB(r, g, b));
                output = string.Format("#{0}", hex.Value);
            }
            return output;
        }

        private static bool Contains(string value, string find)
        {
            return value.ToLower().Contains(find.ToLower());
        }
    }
}
