// Stand-in for EasyTouch (HedgehogTeam.EasyTouch): the touch events the game subscribes to, raised by the host.
namespace HedgehogTeam.EasyTouch
{
    using System;
    using UnityEngine;

    /// <summary>One touch as the handlers receive it: where it is and whether it lies on a UI element.</summary>
    public class Gesture
    {
        public Vector2 position;
        /// <summary>Set by the host when the touch lies on a UI element (a button, a panel).</summary>
        public bool isOverGui;

        public Gesture(Vector2 _position, bool _isOverGui = false)
        {
            position = _position;
            isOverGui = _isOverGui;
        }

        public bool IsOverUIElement()
        {
            return isOverGui;
        }
    }

    /// <summary>
    /// The static touch events. The host raises them with RaiseTouchStart, RaiseTouchUp and RaiseSimpleTap;
    /// subscribers are dropped when the engine resets.
    /// </summary>
    public static class EasyTouch
    {
        public static event Action<Gesture> On_TouchStart;
        public static event Action<Gesture> On_TouchUp;
        public static event Action<Gesture> On_SimpleTap;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () =>
            {
                On_TouchStart = null;
                On_TouchUp = null;
                On_SimpleTap = null;
            };
        }

        public static void RaiseTouchStart(Gesture _gesture)
        {
            On_TouchStart?.Invoke(_gesture);
        }

        public static void RaiseTouchUp(Gesture _gesture)
        {
            On_TouchUp?.Invoke(_gesture);
        }

        public static void RaiseSimpleTap(Gesture _gesture)
        {
            On_SimpleTap?.Invoke(_gesture);
        }
    }
}
