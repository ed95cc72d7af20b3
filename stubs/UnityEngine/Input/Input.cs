// Stand-in for Unity's UnityEngine.Input, KeyCode, Touch and TouchPhase (see README): the state that Host sets, read per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97, D = 100, E = 101, Q = 113, S = 115, W = 119,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // Held state changes when Host sets it; a press/release since the last frame reads as down/up during the next frame.
        sealed class Switches<T>
        {
            readonly HashSet<T> held = new HashSet<T>(), pressed = new HashSet<T>(), released = new HashSet<T>();
            readonly HashSet<T> down = new HashSet<T>(), up = new HashSet<T>();
            public void Set(T key, bool on) { if (on ? held.Add(key) : held.Remove(key)) (on ? pressed : released).Add(key); }
            public bool Held(T key) => held.Contains(key);
            public bool Down(T key) => down.Contains(key);
            public bool Up(T key) => up.Contains(key);
            public void BeginFrame()
            {
                down.Clear(); down.UnionWith(pressed); pressed.Clear();
                up.Clear(); up.UnionWith(released); released.Clear();
            }
            public void Clear() { held.Clear(); pressed.Clear(); released.Clear(); down.Clear(); up.Clear(); }
        }

        static readonly Switches<KeyCode> s_keys = new Switches<KeyCode>();
        static readonly Switches<string> s_buttons = new Switches<string>();
        static readonly Switches<int> s_mouse = new Switches<int>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static Touch[] s_touches = new Touch[0];
        static bool s_touchesSet; // set by Host since the last frame began

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => s_keys.Held(key);
        /// <summary>
        /// A button name that Host never set reads false here, and so do GetButtonDown and
        /// GetButtonUp; Unity throws an ArgumentException for a button not defined in its Input
        /// Manager.
        /// </summary>
        public static bool GetButton(string buttonName) => s_buttons.Held(buttonName);
        public static bool GetButtonDown(string buttonName) => s_buttons.Down(buttonName);
        public static bool GetButtonUp(string buttonName) => s_buttons.Up(buttonName);
        public static bool GetMouseButton(int button) => s_mouse.Held(button);
        /// <summary>
        /// Returns exactly the value Host last set, or 0 for a name never set; Unity smooths
        /// key-driven axes over frames and throws an ArgumentException for an axis not defined in
        /// its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0f;

        public static int touchCount => s_touches.Length;
        public static Touch GetTouch(int index) => s_touches[index];

        internal static void SetKey(KeyCode key, bool down) => s_keys.Set(key, down);
        internal static void SetButton(string name, bool down) => s_buttons.Set(name, down);
        internal static void SetMouseButton(int button, bool down) => s_mouse.Set(button, down);
        internal static void SetAxis(string name, float value) => s_axes[name] = value;
        internal static void SetTouches(Touch[] touches) { s_touches = (Touch[])touches.Clone(); s_touchesSet = true; }

        internal static void OnBeginFrame()
        {
            s_keys.BeginFrame(); s_buttons.BeginFrame(); s_mouse.BeginFrame();
            if (s_touchesSet) { s_touchesSet = false; return; }
            // Touches not set again age as in Unity: ended ones go, the others stay put.
            var kept = new List<Touch>();
            foreach (var t in s_touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                var held = t;
                held.phase = TouchPhase.Stationary;
                held.deltaPosition = Vector2.zero;
                kept.Add(held);
            }
            s_touches = kept.ToArray();
        }

        internal static void ResetState()
        {
            s_keys.Clear(); s_buttons.Clear(); s_mouse.Clear(); s_axes.Clear();
            s_touches = new Touch[0]; s_touchesSet = false;
            mousePosition = Vector3.zero;
        }
    }
}
