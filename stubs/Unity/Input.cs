// Stand-in for the Unity engine's input (UnityEngine.Input, KeyCode, Touch, TouchScreenKeyboard):
// keys pressed by the start's typed commands (held for one frame, or for some seconds), a still mouse, no touches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightCommand = 309, RightApple = 309, RightWindows = 312,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly List<KeyCode> s_Queued = new List<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, float> s_HeldUntil = new Dictionary<KeyCode, float>();
        private static readonly object s_Lock = new object();

        /// <summary>Queues a key press: down at the next frame, held for that frame, up the frame after.</summary>
        public static void Press(KeyCode key) { lock (s_Lock) s_Queued.Add(key); }
        /// <summary>Queues a key press held for the given seconds of game time (up the frame after).</summary>
        public static void Hold(KeyCode key, float seconds) { lock (s_Lock) { s_Queued.Add(key); s_HeldUntil[key] = Time.time + seconds; } }
        /// <summary>Where the start's pointer stands, in screen pixels.</summary>
        public static Vector3 mousePosition { get; set; } = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent => true;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool anyKey => s_Held.Count > 0;

        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                s_Up.Clear();
                s_Up.UnionWith(s_Held);
                s_Held.Clear();
                s_Down.Clear();
                foreach (var k in s_Queued) { s_Down.Add(k); s_Held.Add(k); }
                foreach (var h in s_HeldUntil.ToList()) { if (h.Value > Time.time) s_Held.Add(h.Key); else s_HeldUntil.Remove(h.Key); }
                s_Up.ExceptWith(s_Held);
                s_Queued.Clear();
            }
        }
        internal static void Reset() { lock (s_Lock) { s_Queued.Clear(); s_Down.Clear(); s_Held.Clear(); s_Up.Clear(); s_HeldUntil.Clear(); } mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0); }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Unity eases Horizontal and Vertical toward the pressed direction by the Input Manager's
        /// sensitivity and gravity, and throws an ArgumentException for an axis name it has not set
        /// up. Here Horizontal and Vertical jump at once to -1, 0 or 1 from the held keys, so right
        /// and left held together give 0, and any unknown name gives 0.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1 : 0);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1 : 0);
                case "Mouse ScrollWheel": return mouseScrollDelta.y;
                default: return 0f;
            }
        }
    }

    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }
    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }
        public string text { get; set; } = "";
        public bool active { get; set; }
        public Status status { get; set; } = Status.Visible;
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder, int characterLimit)
            => new TouchScreenKeyboard { text = text ?? "", active = true };
    }
}
