// Stand-in for the Unity engine's Input: keys, mouse, touches and axes kept as state that a host or test sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace = 8, Tab = 9, Return = 13, A = 97, D = 100, E = 101, Q = 113, S = 115, V = 118, W = 119,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        PageUp = 280, PageDown = 281, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static int touchCount => touches.Length;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(KeyOf(name));

        // The engine's key names: one character ("a", "1", ".") is its own code; longer ones name a KeyCode ("backspace").
        static KeyCode KeyOf(string name)
        {
            if (name.Length == 1) return (KeyCode)char.ToLowerInvariant(name[0]);
            return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) ? key : throw new ArgumentException($"Input Key named: {name} is unknown");
        }
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static Touch GetTouch(int index) => touches[index];
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        /// <summary>Presses or releases a key (or mouse button) for the frames that follow; Down/Up hold for one frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed ? held.Add(key) : held.Remove(key)) (pressed ? down : up).Add(key);
        }

        /// <summary>Sets an axis ("Mouse ScrollWheel", …) until it is set again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        /// <summary>Sets the touches that the frames that follow see.</summary>
        public static void SetTouches(params Touch[] current) => touches = current ?? new Touch[0];

        internal static void EndFrame() { down.Clear(); up.Clear(); }

        internal static void Reset() { held.Clear(); EndFrame(); axes.Clear(); touches = new Touch[0]; mousePosition = Vector3.zero; }
    }
}
