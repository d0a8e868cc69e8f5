// Stand-in for the Unity player: the host side that loads a scene built in code and steps the player loop frame by frame.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The host's handle on the stand-in engine. A host (the example or a test) calls Reset, builds its
    /// objects, registers its prefabs, calls LoadScene and then Step for each frame.
    /// </summary>
    public static class Engine
    {
        /// <summary>Game time of one frame, in seconds (unscaled).</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>The folder behind Application.persistentDataPath (PlayerPrefs are kept there).</summary>
        public static string PersistentDataPath = DefaultDataPath();

        /// <summary>What Debug.isDebugBuild answers.</summary>
        public static bool IsDebugBuild;

        /// <summary>Whether Application.internetReachability reports a connection.</summary>
        public static bool InternetReachable = true;

        /// <summary>What Application.bundleIdentifier answers.</summary>
        public static string BundleIdentifier = "com.example.cannonrun";

        /// <summary>Set by Application.Quit; Step does nothing afterwards.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The URLs Application.OpenURL was given, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>How often Handheld.Vibrate was called.</summary>
        public static int Vibrations;

        /// <summary>Raised by Reset, so each stand-in drops the static state of the last host.</summary>
        internal static event Action Resetting;

        /// <summary>Raised each frame after the behaviours' Update and the coroutines (DOTween normal update, service answers).</summary>
        internal static event Action Updating;

        /// <summary>Raised each frame after the behaviours' LateUpdate (DOTween late update, camera follow).</summary>
        internal static event Action LateUpdating;

        internal const double TimeEpsilon = 1e-6;

        internal static bool s_loaded;
        internal static double s_time;
        internal static double s_unscaledTime;
        internal static double s_fixedTime;
        internal static float s_deltaTime;
        internal static float s_timeScale = 1f;
        internal static float s_fixedDeltaTime = 0.02f;
        internal static bool s_inFixedStep;
        internal static int s_frameCount;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Animator> s_animators = new List<Animator>();
        private static readonly List<(Object target, double due)> s_destroyQueue = new List<(Object, double)>();
        internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Drops everything of the last host and puts time, input, settings and PlayerPrefs back to their start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                go.m_components.ForEach(c => c.m_destroyed = true);
            }
            foreach (Object asset in s_resources.Values)
            {
                asset.m_destroyed = true;
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_animators.Clear();
            s_destroyQueue.Clear();
            s_resources.Clear();
            s_loaded = false;
            s_time = s_unscaledTime = s_fixedTime = 0;
            s_deltaTime = 0f;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
            s_inFixedStep = false;
            s_frameCount = 0;
            FrameTime = 1f / 60f;
            PersistentDataPath = DefaultDataPath();
            IsDebugBuild = false;
            InternetReachable = true;
            QuitRequested = false;
            OpenedUrls.Clear();
            Vibrations = 0;
            QualitySettings.antiAliasing = 0;
            Input.Clear();
            PlayerPrefs.Clear();
            Application.targetFrameRate = -1;
            Shader.Clear();
            Physics.Clear();
            Resetting?.Invoke();
        }

        /// <summary>The objects built so far form the loaded scene: Awake and OnEnable on every active behaviour.</summary>
        public static void LoadScene()
        {
            s_loaded = true;
            foreach (GameObject go in SceneObjects())
            {
                if (go.m_transform.m_parent == null && go.activeInHierarchy)
                {
                    go.m_transform.HierarchyActiveChanged(true);
                }
            }
        }

        /// <summary>Runs frames of the player loop.</summary>
        public static void Step(int _frames = 1)
        {
            for (int i = 0; i < _frames && !QuitRequested; i++)
            {
                Frame();
            }
        }

        /// <summary>Takes a tree out of the scene as a template: no messages, not found; Instantiate makes live copies.</summary>
        public static GameObject MakePrefab(GameObject _go)
        {
            _go.m_transform.SetParent(null, false);
            foreach (GameObject go in _go.m_transform.Tree(true))
            {
                go.m_template = true;
            }
            return _go;
        }

        /// <summary>Registers what Resources.Load(path) returns; a GameObject becomes a template.</summary>
        public static void AddResource(string _path, Object _asset)
        {
            if (_asset is GameObject go)
            {
                MakePrefab(go);
            }
            s_resources[_path] = _asset;
        }

        /// <summary>Presses and releases a key: Input.GetKeyUp answers true during the next frame only.</summary>
        public static void PressKey(KeyCode _key)
        {
            Input.Press(_key);
        }

        /// <summary>Seeds UnityEngine.Random.</summary>
        public static void Seed(int _seed)
        {
            Random.InitState(_seed);
        }

        /// <summary>Sends OnApplicationPause to every active behaviour, as the player does when the app goes to the background or comes back.</summary>
        public static void SendApplicationPause(bool _paused)
        {
            Broadcast("OnApplicationPause", _paused, false);
        }

        internal static void Register(GameObject _go)
        {
            s_objects.Add(_go);
        }

        /// <summary>Live objects of the scene (not templates), in the order they were made.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && !go.m_template)
                {
                    yield return go;
                }
            }
        }

        internal static void Broadcast(string _message, object _arg = null, bool _startedOnly = true)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_destroyed && (b.m_started || !_startedOnly) && b.isActiveAndEnabled)
                {
                    Messages.Send(b, _message, _arg);
                }
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                b.StartIfDue();
            }
        }

        private static void Frame()
        {
            s_frameCount++;
            s_deltaTime = FrameTime * s_timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += FrameTime;
            Input.NextFrame();

            RunStarts();
            while (s_fixedDeltaTime > 0f && s_fixedTime + s_fixedDeltaTime <= s_time + TimeEpsilon)
            {
                s_fixedTime += s_fixedDeltaTime;
                s_inFixedStep = true;
                Broadcast("FixedUpdate");
                Physics.Simulate(s_fixedDeltaTime);
                s_inFixedStep = false;
                RunStarts();
            }

            Broadcast("Update");
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c.m_done && c.Ready)
                {
                    c.Advance();
                }
            }
            s_coroutines.RemoveAll(c => c.m_done);
            Updating?.Invoke();
            foreach (Animator a in s_animators.ToArray())
            {
                a.Tick();
            }

            RunStarts();
            Broadcast("LateUpdate");
            LateUpdating?.Invoke();

            foreach (var entry in s_destroyQueue.ToArray())
            {
                if (s_time >= entry.due - TimeEpsilon)
                {
                    s_destroyQueue.Remove(entry);
                    DestroyNow(entry.target);
                }
            }
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_objects.RemoveAll(go => go.m_destroyed);
        }

        internal static void ScheduleDestroy(Object _target, float _delay)
        {
            s_destroyQueue.Add((_target, s_time + _delay));
        }

        /// <summary>Destroys at once: OnDisable and OnDestroy as Unity sends them, then the object compares equal to null.</summary>
        internal static void DestroyNow(Object _target)
        {
            if (_target.m_destroyed)
            {
                return;
            }
            if (_target is GameObject go)
            {
                go.SetActive(false);
                List<GameObject> tree = new List<GameObject>(go.m_transform.Tree(true));
                foreach (GameObject g in tree)
                {
                    g.m_components.ToArray().ForEach(c => (c as MonoBehaviour)?.OnDestroyed());
                }
                go.m_transform.SetParent(null, false);
                foreach (GameObject g in tree)
                {
                    g.m_components.ForEach(c => c.m_destroyed = true);
                    g.m_destroyed = true;
                }
                return;
            }
            if (_target is Transform)
            {
                return;
            }
            (_target as MonoBehaviour)?.OnDestroyed();
            _target.m_destroyed = true;
            if (_target is Component component)
            {
                component.m_gameObject.m_components.Remove(component);
            }
        }

        private static void ForEach<T>(this T[] _items, Action<T> _action)
        {
            Array.ForEach(_items, _action);
        }

        private static string DefaultDataPath()
        {
            return Path.Combine(Path.GetTempPath(), "cannonrun");
        }
    }
}
