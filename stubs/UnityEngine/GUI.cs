// Stand-in for the Unity engine's immediate-mode GUI, Gizmos and text enums: styles are kept, nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { normal.textColor = other.normal.textColor; hover.textColor = other.hover.textColor; fontSize = other.fontSize; }

        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
        public int fontSize { get; set; }

        /// <summary>The height of the text wrapped to the width, at about half an em a character.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            // Unity measures the real font. Here width 130 at size 13 fits 20 characters a line,
            // so 45 characters make 3 lines, 46.8 high.
            float size = fontSize > 0 ? fontSize : 13f;
            int perLine = Math.Max(1, (int)(width / (size * 0.5f)));
            int lines = 0;
            foreach (string line in (content.text ?? "").Split('\n')) lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
            return lines * size * 1.2f;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle textArea { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
    }

    /// <summary>Nothing is drawn and no click reaches a GUI button.</summary>
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static void DrawTexture(Rect position, Texture image) { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;
        public static void EndScrollView() { }
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        /// <summary>
        /// Never true, unlike Unity, where it is true on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard, kept in the process.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
