// Stand-in for the game engine: the loaded scene, its messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's scene lifecycle: behaviours get Awake and OnEnable when the load ends
    /// or when they become active, each Tick runs physics, Start, Update, coroutines, LateUpdate
    /// and due destroys, and messages are found by reflection and cached per type and name.
    /// </summary>
    public static class Scene
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float at)> pendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        internal static int suspendWake;

        /// <summary>True while the scene is being built: nothing wakes until EndLoad.</summary>
        public static bool Loading { get; private set; } = true;

        public static float FixedStep { get; set; } = 0.02f;

        /// <summary>Forgets every object and starts a new scene load.</summary>
        public static void BeginLoad()
        {
            // The previous scene is unloaded first, so its behaviours get OnDisable and OnDestroy.
            foreach (GameObject root in objects.Where(g => !g.destroyed && g.transform.parent == null).ToList())
                DestroyNow(root);
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            Loading = true;
            Time.Reset();
            InputSystem.InputState.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>Ends the load: every active behaviour gets Awake then OnEnable, by execution order.</summary>
        public static void EndLoad()
        {
            Loading = false;
            var behaviours = objects.Where(g => g.inScene && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Behaviour>())
                .Select((b, i) => (b, i))
                .OrderBy(p => ExecutionOrder(p.b.GetType())).ThenBy(p => p.i)
                .Select(p => p.b).ToList();
            foreach (Behaviour b in behaviours)
                Wake(b);
        }

        /// <summary>Marks a hierarchy as a prefab template: kept out of the scene, never woken.</summary>
        public static void MakeTemplate(GameObject root)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                t.gameObject.inScene = false;
        }

        public static IEnumerable<GameObject> AllObjects() => objects.Where(g => g.inScene && !g.destroyed).ToList();

        internal static void Register(GameObject go) => objects.Add(go);

        private static int ExecutionOrder(Type type)
            => type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects.ToList())
            {
                if (!go.inScene || go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        private static bool Live(Behaviour b)
            => !b.destroyed && b.awoken && b.enabledValue && b.gameObject.inScene && b.gameObject.activeInHierarchy;

        internal static HashSet<Behaviour> ActiveBehaviours(GameObject go)
            => new HashSet<Behaviour>(go.GetComponentsInChildren<Behaviour>(true).Where(Live));

        internal static void OnActivationChanged(GameObject go, HashSet<Behaviour> before)
        {
            if (Loading || !go.inScene) return;
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true))
            {
                if (b.destroyed) continue;
                if (b.gameObject.activeInHierarchy)
                {
                    if (!b.awoken) Wake(b);
                    else if (b.enabledValue && !before.Contains(b)) Send(b, "OnEnable");
                }
                else if (before.Contains(b))
                {
                    Send(b, "OnDisable");
                }
            }
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is Behaviour b && suspendWake == 0 && !Loading && c.gameObject.inScene && c.gameObject.activeInHierarchy)
                Wake(b);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (Loading || !b.gameObject.inScene || !b.gameObject.activeInHierarchy || b.destroyed) return;
            if (!b.awoken) { Wake(b); return; }
            Send(b, b.enabledValue ? "OnEnable" : "OnDisable");
        }

        internal static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabledValue && !b.destroyed && b.gameObject.activeInHierarchy)
                Send(b, "OnEnable");
        }

        internal static void WakeHierarchy(GameObject root)
        {
            if (Loading || !root.inScene || !root.activeInHierarchy) return;
            foreach (Behaviour b in root.GetComponentsInChildren<Behaviour>(false))
                if (!b.awoken) Wake(b);
        }

        /// <summary>Sends a message by reflection, as the engine does; an exception is logged, not thrown.</summary>
        public static object Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messageCache.TryGetValue((type, message), out MethodInfo method))
            {
                // A method counts only if its parameter count equals the arguments given, so an
                // OnCollisionEnter declared without a parameter is never called here, whereas
                // Unity also calls that parameterless form.
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messageCache[(type, message)] = method;
            }
            if (method == null) return null;
            try
            {
                object result = method.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                    StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            if (target is null) return;
            pendingDestroys.Add((target, Time.time + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed) return;
            if (target is GameObject go)
            {
                var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
                foreach (GameObject g in all)
                    foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                        if (Live(b)) Send(b, "OnDisable");
                foreach (GameObject g in all)
                    foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                        if (b.awoken && g.inScene) Send(b, "OnDestroy");
                go.transform.SetParent(null);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                objects.RemoveAll(o => o.destroyed);
                coroutines.RemoveAll(c => c.owner.destroyed);
            }
            else if (target is Transform t)
            {
                // Destroying a Transform removes its whole GameObject here, whereas Unity refuses
                // to destroy a Transform and logs an error.
                DestroyNow(t.gameObject);
            }
            else if (target is Component c)
            {
                if (c is Behaviour b)
                {
                    if (Live(b)) Send(b, "OnDisable");
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                coroutines.RemoveAll(co => co.owner == (object)c);
            }
            else
            {
                target.destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner).ToList())
                StopCoroutine(co);
        }

        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                co.resumeAt = 0f;
                co.resumeFrame = Time.frameCount + 1;
                switch (current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        co.resumeAt = Time.time + wait.seconds;
                        return;
                    case Coroutine other:
                        co.waitingFor = other;
                        return;
                    // Any other yielded value, including WaitForEndOfFrame or WaitForFixedUpdate,
                    // resumes on the next frame after Update, unlike Unity, which resumes those at
                    // the end of the frame or after the fixed step.
                    default:
                        return;
                }
            }
        }

        /// <summary>Runs one frame of the fixed step: physics, Start, Update, coroutines, LateUpdate, destroys.</summary>
        public static void Tick()
        {
            // Physics advances exactly once per frame with the same step as the frame, and no
            // FixedUpdate message is sent, unlike Unity, which runs FixedUpdate zero or more times
            // per frame.
            Time.Advance(FixedStep);
            Physics.Step(FixedStep);

            List<Behaviour> live = LiveBehaviours();
            foreach (Behaviour b in live)
            {
                if (!b.started && Live(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (Behaviour b in live)
                if (b.started && Live(b)) Send(b, "Update");

            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    StopCoroutine(co);
                    continue;
                }
                if (co.waitingFor != null && !co.waitingFor.done) continue;
                if (Time.frameCount < co.resumeFrame || Time.time + 1e-5f < co.resumeAt) continue;
                co.waitingFor = null;
                Step(co);
            }

            foreach (Behaviour b in LiveBehaviours())
                if (b.started && Live(b)) Send(b, "LateUpdate");

            foreach (var pending in pendingDestroys.Where(p => p.at <= Time.time + 1e-5f).ToList())
            {
                pendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
            InputSystem.InputState.EndFrame();
        }

        /// <summary>Runs frames until the given seconds of game time have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FixedStep));
            for (int i = 0; i < frames; i++) Tick();
        }

        private static List<Behaviour> LiveBehaviours()
            => objects.Where(g => g.inScene && !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<Behaviour>())
                .Where(Live)
                .Select((b, i) => (b, i))
                .OrderBy(p => ExecutionOrder(p.b.GetType())).ThenBy(p => p.i)
                .Select(p => p.b).ToList();
    }
}
