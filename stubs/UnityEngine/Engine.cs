// Stand-in for the Unity engine's player loop, Time, Input and Debug: plain C#, no Unity here.
// Engine keeps the scene's objects and runs the life-cycle callbacks by reflection like Unity
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy); a host drives
// it frame by frame with Engine.RunFrame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly HashSet<Component> awake = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly HashSet<Component> onEnabled = new HashSet<Component>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Exceptions thrown by callbacks; Unity logs and goes on, so does this.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Called once per fixed step after FixedUpdate (rigidbodies, particles, ...).</summary>
        public static event Action simulate;

        internal static void Register(GameObject go) => objects.Add(go);

        internal static IEnumerable<T> LiveSceneObjects<T>() where T : Object
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.inScene) continue;
                if (go is T g) yield return g;
                foreach (var c in go.components.ToArray())
                {
                    if (!c.destroyed && c is T t && go.activeInHierarchy) yield return t;
                }
            }
        }

        /// <summary>Every live component of type T on active scene objects.</summary>
        public static List<T> Find<T>() => objects.Where(g => g.IsLive).SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToList();

        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            methods[(type, name)] = m;
            return m;
        }

        internal static void Invoke(object target, string name)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                exceptions.Add(e.InnerException);
                Debug.LogException(e.InnerException);
            }
        }

        internal static bool IsAwake(Component c) => !(c is MonoBehaviour) || awake.Contains(c);

        internal static void Awaken(Component c)
        {
            if (awake.Contains(c) || c.destroyed) return;
            awake.Add(c);
            Invoke(c, "Awake");
            if (c.destroyed || !c.gameObject.IsLive) return;
            if (c is Behaviour b && b.enabled) CallOnEnable(c);
        }

        private static void CallOnEnable(Component c)
        {
            if (onEnabled.Add(c)) Invoke(c, "OnEnable");
        }

        private static void CallOnDisable(Component c)
        {
            if (onEnabled.Remove(c)) Invoke(c, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.IsLive || !awake.Contains(b)) return;
            if (b.enabled) CallOnEnable(b);
            else CallOnDisable(b);
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToArray())
            {
                foreach (var g in Hierarchy(child.gameObject)) yield return g;
            }
        }

        /// <summary>Runs Awake/OnEnable or OnDisable after an object's active state or place changed.</summary>
        internal static void ActiveChanged(GameObject go, bool wasLive)
        {
            bool live = go.IsLive;
            if (live == wasLive) return;
            foreach (var g in Hierarchy(go).ToList())
            {
                if (live && g.IsLive)
                {
                    foreach (var c in g.components.ToArray())
                    {
                        if (!awake.Contains(c)) Awaken(c);
                        else if (c is Behaviour b && b.enabled) CallOnEnable(c);
                    }
                }
                else if (!live)
                {
                    foreach (var c in g.components.ToArray()) CallOnDisable(c);
                }
            }
        }

        internal static void AwakenHierarchy(GameObject root)
        {
            foreach (var g in Hierarchy(root).ToList())
            {
                if (!g.IsLive) continue;
                foreach (var c in g.components.ToArray()) Awaken(c);
            }
        }

        /// <summary>Takes an object out of the scene, as a prefab: it gets no more callbacks, and
        /// Instantiate makes live copies of it.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            bool wasLive = go.IsLive;
            go.transform.parent?.children.Remove(go.transform);
            go.transform.DetachSilently();
            SetSceneMembership(go, false);
            ActiveChanged(go, wasLive);
            return go;
        }

        internal static void SetSceneMembership(GameObject go, bool inScene)
        {
            foreach (var g in Hierarchy(go)) g.inScene = inScene;
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj.destroyed) obj.OnDestroyNow();
        }

        internal static void DestroyGameObject(GameObject go)
        {
            var all = Hierarchy(go).ToList();
            foreach (var g in all)
            {
                foreach (var c in g.components.ToArray()) CallOnDisable(c);
            }
            foreach (var g in all)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (awake.Remove(c)) Invoke(c, "OnDestroy");
                    started.Remove(c);
                    c.destroyed = true;
                }
                g.destroyed = true;
                objects.Remove(g);
            }
            go.transform.parent?.children.Remove(go.transform);
        }

        internal static void DestroyComponent(Component c)
        {
            // Destroying a Transform is silently ignored in this stub, unlike Unity, which logs an
            // error and keeps the Transform.
            if (c is Transform)
            {
                return;
            }
            CallOnDisable(c);
            if (awake.Remove(c)) Invoke(c, "OnDestroy");
            started.Remove(c);
            c.destroyed = true;
            c.gameObject?.components.Remove(c);
        }

        private static List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var g in objects.ToArray())
            {
                if (!g.IsLive) continue;
                foreach (var c in g.components)
                {
                    if (c is Behaviour b && b.enabled && !b.destroyed && awake.Contains(b)) list.Add(b);
                }
            }
            return list;
        }

        private static void Call(string method)
        {
            foreach (var b in LiveBehaviours())
            {
                if (!b.isActiveAndEnabled) continue;
                if (started.Add(b)) Invoke(b, "Start");
                if (b.isActiveAndEnabled && method != null) Invoke(b, method);
            }
        }

        /// <summary>Runs one frame: Start where due, FixedUpdate, the physics step, Update,
        /// LateUpdate, then the destroys due by the end of the frame.</summary>
        public static void RunFrame()
        {
            Time.Advance();
            Input.BeginFrame();
            Call(null);
            // Exactly one FixedUpdate pass runs per frame in this stub, unlike Unity, which runs
            // as many fixed steps as the elapsed time calls for, so none or several can fall in
            // one frame.
            Call("FixedUpdate");
            simulate?.Invoke();
            Call("Update");
            Call("LateUpdate");
            FlushDestroys();
        }

        internal static void FlushDestroys()
        {
            var due = pendingDestroy.Where(p => p.Value <= Time.time + 1e-5f).ToList();
            foreach (var p in due)
            {
                pendingDestroy.Remove(p);
                DestroyNow(p.Key);
            }
        }

        /// <summary>Destroys every scene object and resets time and input; catalogs and
        /// assets stay.</summary>
        public static void ResetScene()
        {
            foreach (var g in objects.Where(o => o.inScene && o.transform.parent == null).ToList()) DestroyNow(g);
            pendingDestroy.Clear();
            exceptions.Clear();
            Time.Reset();
            Input.Reset();
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float time { get; private set; }
        /// <summary>
        /// deltaTime always equals fixedDeltaTime here, so every frame lasts exactly one fixed step
        /// (1/60 s by default); in Unity deltaTime is the measured length of the last frame and
        /// equals fixedDeltaTime only inside FixedUpdate.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;

        internal static void Advance()
        {
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> toPress = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> toRelease = new HashSet<KeyCode>();

        /// <summary>Host side: the key goes down at the start of the next frame.</summary>
        public static void Press(KeyCode key) => toPress.Add(key);

        /// <summary>Host side: the key comes up at the start of the next frame.</summary>
        public static void Release(KeyCode key) => toRelease.Add(key);

        internal static void BeginFrame()
        {
            down.Clear();
            held.ExceptWith(toRelease);
            foreach (var k in toPress)
            {
                if (held.Add(k)) down.Add(k);
            }
            toPress.Clear();
            toRelease.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            toPress.Clear();
            toRelease.Clear();
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Debug
    {
        /// <summary>Every line logged, for a host or test to read.</summary>
        public static readonly List<string> lines = new List<string>();
        public static bool echo = true;

        /// <summary>
        /// Each line gets a level prefix and goes to the lines list, and to standard error when
        /// echo is set, rather than to Unity's Console and player log; no stack trace is attached.
        /// </summary>
        private static void Write(string level, object message)
        {
            string line = level + message;
            lines.Add(line);
            if (echo) Console.Error.WriteLine(line);
        }

        public static void Log(object message) => Write("[Info] ", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogException(Exception exception) => Write("[Exception] ", exception);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
        Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327
    }
}
