// Stand-in for the TextMeshPro asset's text components (TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro, their
// style enums and the font asset. They hold their text and style; nothing is drawn, and preferred sizes are
// estimated from the character count and font size.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace TMPro
{
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024 }
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514, Right = 516 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public HorizontalAlignmentOptions horizontalAlignment
        {
            get => (HorizontalAlignmentOptions)((int)alignment & 0xFF);
            set => alignment = (TextAlignmentOptions)((int)value | ((int)alignment & 0xFF00));
        }

        public VerticalAlignmentOptions verticalAlignment
        {
            get => (VerticalAlignmentOptions)((int)alignment & 0xFF00);
            set => alignment = (TextAlignmentOptions)((int)value | ((int)alignment & 0xFF));
        }

        public Vector2 GetPreferredValues() => GetPreferredValues(text, rectTransform.rect.width, 0f);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, 0f, 0f);

        /// <summary>The estimated size of <paramref name="text"/> wrapped at <paramref name="width"/> (no wrap when 0):
        /// each character half the font size wide, each line 1.2 font sizes high.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height = 0f)
        {
            float charWidth = fontSize * 0.5f, widest = 0f;
            int lines = 0;
            foreach (string line in (text ?? "").Split('\n'))
            {
                float w = line.Length * charWidth;
                int wrapped = width > 0f ? Math.Max(1, Mathf.CeilToInt(w / width)) : 1;
                lines += wrapped;
                widest = Math.Max(widest, wrapped > 1 ? width : w);
            }
            return new Vector2(widest, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_FontAsset : ScriptableObject
    {
        public Dictionary<uint, Glyph> glyphLookupTable { get; } = new Dictionary<uint, Glyph>();
    }
}
