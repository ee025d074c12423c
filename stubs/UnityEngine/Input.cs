// Stands in for UnityEngine.Input: keys, mouse buttons, typed text, mouse movement and position as the host or a test
// gives them (Press, Hold, Release, Type, MoveMouse, SetMousePosition); a change takes effect at the start of the next
// frame. Typed text is that frame's inputString ("\b" for Backspace); a movement is that frame's "Mouse X"/"Mouse Y"
// axes, then they are 0.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private enum Change
        {
            Press,
            Hold,
            Release
        }

        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<KeyCode, Change>> Pending = new List<KeyValuePair<KeyCode, Change>>();
        private static readonly List<KeyCode> ReleaseNext = new List<KeyCode>();
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        private static string _typed = string.Empty;
        private static Vector2 _mouseMove;

        public static Vector3 mousePosition { get; private set; }

        public static string inputString { get; private set; } = string.Empty;

        public static Vector2 mouseScrollDelta
        {
            get { return new Vector2(0f, GetAxis("Mouse ScrollWheel")); }
        }

        public static void Press(KeyCode key)
        {
            Pending.Add(new KeyValuePair<KeyCode, Change>(key, Change.Press));
        }

        public static void Hold(KeyCode key)
        {
            Pending.Add(new KeyValuePair<KeyCode, Change>(key, Change.Hold));
        }

        public static void Release(KeyCode key)
        {
            Pending.Add(new KeyValuePair<KeyCode, Change>(key, Change.Release));
        }

        public static void Type(string text)
        {
            _typed += text;
        }

        public static void MoveMouse(float dx, float dy)
        {
            _mouseMove += new Vector2(dx, dy);
        }

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        internal static void BeginFrame()
        {
            Down.Clear();
            Up.Clear();
            foreach (KeyCode key in ReleaseNext)
            {
                if (Held.Remove(key))
                {
                    Up.Add(key);
                }
            }
            ReleaseNext.Clear();
            foreach (KeyValuePair<KeyCode, Change> change in Pending)
            {
                if (change.Value == Change.Release)
                {
                    if (Held.Remove(change.Key))
                    {
                        Up.Add(change.Key);
                    }
                    continue;
                }
                if (Held.Add(change.Key))
                {
                    Down.Add(change.Key);
                }
                if (change.Value == Change.Press)
                {
                    ReleaseNext.Add(change.Key);
                }
            }
            Pending.Clear();
            inputString = (Down.Contains(KeyCode.Backspace) ? "\b" : string.Empty) + _typed;
            _typed = string.Empty;
            Axes["Mouse X"] = _mouseMove.x;
            Axes["Mouse Y"] = _mouseMove.y;
            mousePosition += new Vector3(_mouseMove.x, _mouseMove.y, 0f);
            _mouseMove = Vector2.zero;
        }

        internal static void Reset()
        {
            Held.Clear();
            Down.Clear();
            Up.Clear();
            Pending.Clear();
            ReleaseNext.Clear();
            Axes.Clear();
            inputString = _typed = string.Empty;
            _mouseMove = Vector2.zero;
            mousePosition = Vector3.zero;
        }

        private static KeyCode Parse(string name)
        {
            string key = name.Replace(" ", string.Empty);
            if (key.Length == 1 && char.IsDigit(key[0]))
            {
                key = "Alpha" + key;
            }
            KeyCode code;
            if (!Enum.TryParse(key, true, out code))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            return code;
        }

        public static bool GetKey(KeyCode key)
        {
            return Held.Contains(key);
        }

        public static bool GetKey(int key)
        {
            return GetKey((KeyCode)key);
        }

        public static bool GetKey(string name)
        {
            return GetKey(Parse(name));
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Down.Contains(key);
        }

        public static bool GetKeyDown(int key)
        {
            return GetKeyDown((KeyCode)key);
        }

        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(Parse(name));
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return Up.Contains(key);
        }

        public static bool GetKeyUp(int key)
        {
            return GetKeyUp((KeyCode)key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

    }
}
