// Stand-in for DoozyUI: named UI elements shown and hidden, notifications from Resources prefabs, game events to UITriggers, pause.
namespace DoozyUI
{
    using System;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    /// <summary>Marks the UI container: UI elements are looked for below it and notifications are put under it.</summary>
    public class UICanvas : MonoBehaviour
    {
    }

    /// <summary>An element's name as Doozy keeps it.</summary>
    [Serializable]
    public struct ElementName
    {
        public string elementName;
    }

    /// <summary>A named part of the UI: shown means its GameObject is active, hidden means inactive.</summary>
    public class UIElement : MonoBehaviour
    {
        public ElementName elementNameReference;
        /// <summary>Seconds the element's out animation takes with its delay (the stand-in plays none; the game waits this long before destroying).</summary>
        public float outAnimationsTimeAndDelay;

        public string elementName
        {
            get { return elementNameReference.elementName; }
            set { elementNameReference.elementName = value; }
        }
    }

    /// <summary>On the root of a notification prefab; notificationContainer is the element that shows it.</summary>
    public class UINotification : MonoBehaviour
    {
        public UIElement notificationContainer;
        /// <summary>Object whose TextMeshProUGUI gets the title passed to ShowNotification; may be null.</summary>
        public GameObject title;

        public float GetOutAnimationsTimeAndDelay()
        {
            return notificationContainer.outAnimationsTimeAndDelay;
        }
    }

    /// <summary>
    /// Hears game events while enabled: gameEvent names the one it listens to, or dispatchAll hears every
    /// event. onTriggerEvent gets the event name (the host hooks it, e.g. to Game.OnGameEvent).
    /// </summary>
    public class UITrigger : MonoBehaviour
    {
        public string gameEvent;
        public bool dispatchAll;
        public Action<string> onTriggerEvent;

        private void OnEnable()
        {
            UIManager.s_triggers.Add(this);
        }

        private void OnDisable()
        {
            UIManager.s_triggers.Remove(this);
        }
    }

    public static class UIManager
    {
        /// <summary>A notification asked for with a lifetime or a place in the queue.</summary>
        private class Notification
        {
            public string prefabPath;
            public float lifetime;
            public string title;
            public GameObject shown;
            public float shownFor;
        }

        internal static readonly List<UITrigger> s_triggers = new List<UITrigger>();
        /// <summary>Shown notifications with a positive lifetime.</summary>
        private static readonly List<Notification> s_timed = new List<Notification>();
        /// <summary>Queued notifications not shown yet; they show one at a time.</summary>
        private static readonly Queue<Notification> s_queue = new Queue<Notification>();
        private static Notification s_queuedShowing;
        private static float s_timeScaleBeforePause = 1f;

        public static bool gamePaused { get; private set; }

        public static bool isBackButtonDisabled { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookEngine()
        {
            Engine.Resetting += () =>
            {
                s_triggers.Clear();
                s_timed.Clear();
                s_queue.Clear();
                s_queuedShowing = null;
                s_timeScaleBeforePause = 1f;
                gamePaused = false;
                isBackButtonDisabled = false;
            };
            Engine.Updating += UpdateNotifications;
        }

        public static void ShowUiElement(string _elementName)
        {
            SetElementsActive(_elementName, true);
        }

        public static void HideUiElement(string _elementName)
        {
            SetElementsActive(_elementName, false);
        }

        /// <summary>
        /// Puts a copy of the Resources prefab under the UI container at once (unless queued behind another
        /// queued notification); with a positive lifetime (unscaled seconds) it is hidden and destroyed after it.
        /// </summary>
        public static void ShowNotification(string _prefabPath, float _lifetime = -1f, bool _addToQueue = false, string _title = null)
        {
            Notification notification = new Notification { prefabPath = _prefabPath, lifetime = _lifetime, title = _title };
            if (!_addToQueue)
            {
                Show(notification);
                return;
            }
            s_queue.Enqueue(notification);
            ShowNextQueued();
        }

        /// <summary>Pauses (time scale 0) or resumes (the time scale from before the pause).</summary>
        public static void TogglePause()
        {
            if (gamePaused)
            {
                Time.timeScale = s_timeScaleBeforePause;
            }
            else
            {
                s_timeScaleBeforePause = Time.timeScale;
                Time.timeScale = 0f;
            }
            gamePaused = !gamePaused;
        }

        /// <summary>Doozy stops answering the device back button (the game reads Escape itself).</summary>
        public static void DisableBackButton()
        {
            isBackButtonDisabled = true;
        }

        /// <summary>Calls every enabled UITrigger listening to this event (or to all) with the event name.</summary>
        public static void SendGameEvent(string _gameEvent)
        {
            foreach (UITrigger trigger in s_triggers.ToArray())
            {
                if ((trigger.dispatchAll || trigger.gameEvent == _gameEvent) && trigger.onTriggerEvent != null)
                {
                    trigger.onTriggerEvent(_gameEvent);
                }
            }
        }

        private static void SetElementsActive(string _elementName, bool _active)
        {
            bool found = false;
            foreach (UICanvas canvas in UnityEngine.Object.FindObjectsOfType<UICanvas>())
            {
                foreach (UIElement element in canvas.GetComponentsInChildren<UIElement>(true))
                {
                    if (element.elementName == _elementName)
                    {
                        element.gameObject.SetActive(_active);
                        found = true;
                    }
                }
            }
            if (!found)
            {
                Debug.LogWarning("DoozyUI: no UIElement named " + _elementName);
            }
        }

        private static void Show(Notification _notification)
        {
            GameObject prefab = Resources.Load<GameObject>(_notification.prefabPath);
            UICanvas canvas = UnityEngine.Object.FindObjectOfType<UICanvas>();
            if (prefab == null || canvas == null)
            {
                Debug.LogError("DoozyUI: cannot show " + _notification.prefabPath + (prefab == null ? ": no such prefab" : ": no UICanvas"));
                return;
            }
            GameObject shown = UnityEngine.Object.Instantiate(prefab, canvas.transform, false);
            _notification.shown = shown;
            UINotification component = shown.GetComponent<UINotification>();
            if (_notification.title != null && component != null && component.title != null)
            {
                component.title.GetComponent<TextMeshProUGUI>().text = _notification.title;
            }
            if (_notification.lifetime > 0f)
            {
                s_timed.Add(_notification);
            }
        }

        private static void ShowNextQueued()
        {
            if (s_queuedShowing != null && s_queuedShowing.shown != null && s_queuedShowing.shown.activeSelf)
            {
                return;
            }
            s_queuedShowing = null;
            if (s_queue.Count > 0)
            {
                s_queuedShowing = s_queue.Dequeue();
                Show(s_queuedShowing);
            }
        }

        private static void UpdateNotifications()
        {
            foreach (Notification notification in s_timed.ToArray())
            {
                notification.shownFor += Time.unscaledDeltaTime;
                if (notification.shown == null || notification.shownFor >= notification.lifetime)
                {
                    s_timed.Remove(notification);
                    Hide(notification.shown);
                }
            }
            ShowNextQueued();
        }

        private static void Hide(GameObject _shown)
        {
            if (_shown == null)
            {
                return;
            }
            UINotification component = _shown.GetComponent<UINotification>();
            _shown.SetActive(false);
            UnityEngine.Object.Destroy(_shown, component != null ? component.GetOutAnimationsTimeAndDelay() : 0f);
        }
    }
}
