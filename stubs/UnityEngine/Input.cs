// Stand-in for UnityEngine.Input: keys the host presses with Engine.PressKey, released in the next frame.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_released = new HashSet<KeyCode>();

        public static bool simulateMouseWithTouches { get; set; }

        /// <summary>True during the frame in which the key was released.</summary>
        public static bool GetKeyUp(KeyCode _key)
        {
            return s_released.Contains(_key);
        }

        /// <summary>The key by its name, e.g. "p" or "escape".</summary>
        public static bool GetKeyUp(string _name)
        {
            return GetKeyUp((KeyCode)Enum.Parse(typeof(KeyCode), _name, true));
        }

        internal static void Press(KeyCode _key)
        {
            s_pressed.Add(_key);
        }

        internal static void NextFrame()
        {
            s_released.Clear();
            s_released.UnionWith(s_pressed);
            s_pressed.Clear();
        }

        internal static void Clear()
        {
            s_pressed.Clear();
            s_released.Clear();
            simulateMouseWithTouches = false;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        P = 112
    }
}
