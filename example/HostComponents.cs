// Host-side parts of the scene's UI wiring that Unity and DoozyUI keep in their serialized data.
namespace CannonRun.Example
{
    using System;
    using DoozyUI;
    using UnityEngine;

    /// <summary>
    /// A persistent listener with a string argument, as Unity serializes it (target, method name, argument),
    /// for the game's handlers that take the button's id as text.
    /// </summary>
    public class StringCall : MonoBehaviour
    {
        public MonoBehaviour Target;
        public string Method;
        public string Argument;

        public void Invoke()
        {
            ((Action<string>)Delegate.CreateDelegate(typeof(Action<string>), Target, Method))(Argument);
        }

        /// <summary>A toggle calls its listener when switched on and when switched off.</summary>
        public void OnValueChanged(bool _isOn)
        {
            Invoke();
        }
    }

    /// <summary>
    /// DoozyUI's "start hidden" for a UI element: the element's scripts wake with the scene (Awake), then it hides
    /// until shown. Added last on the element's object.
    /// </summary>
    public class StartHidden : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>DoozyUI's button action that hides the notification the button sits in.</summary>
    public class HideNotification : MonoBehaviour
    {
        public UINotification Notification;

        public void Hide()
        {
            Notification.gameObject.SetActive(false);
            Destroy(Notification.gameObject, Notification.GetOutAnimationsTimeAndDelay());
        }
    }
}
