// Stand-in for the Unity engine's player loop: not part of the engine's script API, but the part the engine
// plays itself. It runs the life cycle (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), coroutines,
// Instantiate, Destroy at the end of the frame and scene loads; the host program drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        internal static int frame;

        /// <summary>
        /// Builds the named scene (the host's part: scenes were made in the engine's editor).
        /// </summary>
        public static Action<string> SceneBuilder = _ => { };

        public static TextWriter Out = Console.Out;

        public static int Exceptions { get; private set; }

        public static string ActiveScene { get; private set; } = string.Empty;

        public static IEnumerable<GameObject> Roots
        {
            get { return roots.Where(e => !e.asset && !e.destroyed).ToList(); }
        }

        /// <summary>
        /// Forgets every object, coroutine and key, as a fresh start of the player.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in roots.ToList())
            {
                DestroyNow(go);
            }
            roots.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            pressed.Clear();
            pendingScene = null;
            Exceptions = 0;
            Time.time = 0;
            Time.deltaTime = 0;
        }

        /// <summary>
        /// Marks a root object as an asset (a prefab or a scene template): its scripts never run, and
        /// Instantiate makes live copies of it.
        /// </summary>
        public static void MakeAsset(GameObject go)
        {
            go.asset = true;
        }

        public static void LoadScene(string name)
        {
            pendingScene = name;
        }

        /// <summary>
        /// Loads a scene at once, as the player does for its first scene.
        /// </summary>
        public static void StartScene(string name)
        {
            pendingScene = name;
            loadPendingScene();
        }

        public static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        internal static bool IsPressed(KeyCode key)
        {
            return pressed.Contains(key);
        }

        /// <summary>
        /// One frame: Start for new scripts, Update, coroutines, then destroys and the scene load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            runStarts();
            foreach (var b in behaviours())
            {
                if (b.started && b.isActiveAndEnabled)
                {
                    Send(b, "Update");
                }
            }
            foreach (var c in coroutines.ToList())
            {
                if (!c.done && c.Ready())
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
            pressed.Clear();
            EndOfFrame();
        }

        /// <summary>
        /// The game loses or regains focus.
        /// </summary>
        public static void Focus(bool hasFocus)
        {
            foreach (var b in behaviours())
            {
                if (b.isActiveAndEnabled)
                {
                    Send(b, "OnApplicationFocus", hasFocus);
                }
            }
        }

        public static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in list)
                {
                    DestroyNow(o);
                }
            }
            loadPendingScene();
        }

        static void loadPendingScene()
        {
            if (pendingScene == null)
            {
                return;
            }
            var name = pendingScene;
            pendingScene = null;
            foreach (var go in roots.ToList())
            {
                if (!go.asset && !go.keep)
                {
                    DestroyNow(go);
                }
            }
            ActiveScene = name;
            SceneBuilder(name);
        }

        static void runStarts()
        {
            for (var pass = 0; pass < 10; pass++)
            {
                var any = false;
                foreach (var b in behaviours())
                {
                    if (!b.started && b.isActiveAndEnabled)
                    {
                        b.started = true;
                        any = true;
                        if (Send(b, "Start") is IEnumerator routine)
                        {
                            StartCoroutine((MonoBehaviour)b, routine);
                        }
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        static List<Behaviour> behaviours()
        {
            var list = new List<Behaviour>();
            foreach (var root in roots.ToList())
            {
                if (!root.asset && !root.destroyed)
                {
                    collect(root.transform, list);
                }
            }
            return list;
        }

        static void collect(Transform t, List<Behaviour> list)
        {
            list.AddRange(t.go.components.OfType<Behaviour>());
            foreach (var c in t.children)
            {
                collect(c, list);
            }
        }

        internal static bool IsLive(GameObject go)
        {
            var root = go.transform.root.go;
            return !go.destroyed && !root.asset;
        }

        /// <summary>
        /// Brings each script under go in step with its object's state: Awake once the object is
        /// first active, OnEnable and OnDisable as it is enabled and disabled.
        /// </summary>
        internal static void Sync(GameObject go)
        {
            if (!IsLive(go))
            {
                return;
            }
            var active = go.activeInHierarchy;
            foreach (var c in go.components.ToList())
            {
                if (!(c is Behaviour b) || b.destroyed)
                {
                    continue;
                }
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                var on = active && b.enabled && !b.destroyed && !go.destroyed;
                if (on && !b.onEnableCalled)
                {
                    b.onEnableCalled = true;
                    Send(b, "OnEnable");
                }
                else if (!on && b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                    // Disabling just the script stops its coroutines here as well; Unity stops
                    // them only when the game object is deactivated or destroyed, not when the
                    // script alone is disabled.
                    if (b is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                    }
                }
            }
            foreach (var child in go.transform.children.ToList())
            {
                Sync(child.go);
            }
        }

        internal static void Reparent(Transform t, Transform p)
        {
            if (t.parentTransform != null)
            {
                t.parentTransform.children.Remove(t);
            }
            else
            {
                roots.Remove(t.go);
            }
            t.parentTransform = p;
            if (p != null)
            {
                p.children.Add(t);
            }
            else
            {
                roots.Add(t.go);
            }
        }

        /// <summary>
        /// Calls a script message (Awake, Update, ...) if the script has it, public or not. An
        /// exception is logged and counted, and the frame goes on.
        /// </summary>
        internal static object Send(Object target, string message, params object[] args)
        {
            var m = findMessage(target.GetType(), message);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return null;
            }
        }

        static MethodInfo findMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out var found))
            {
                return found;
            }
            MethodInfo m = null;
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(e => e.Name == message && e.GetParameters().Length <= 1);
            }
            messages[(type, message)] = m;
            return m;
        }

        public static void LogException(Exception e)
        {
            Exceptions++;
            Out.WriteLine("exception: " + e);
        }

        internal static void SendMessage(GameObject go, string methodName, object value)
        {
            var received = false;
            foreach (var c in go.components.ToList())
            {
                if (c is MonoBehaviour && findMessage(c.GetType(), methodName) != null)
                {
                    received = true;
                    Send(c, methodName, value);
                }
            }
            if (!received)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
            }
        }

        internal static GameObject Find(string name)
        {
            foreach (var root in Roots)
            {
                if (root.activeInHierarchy && root.name == name)
                {
                    return root;
                }
                var t = root.transform.Find(name);
                if (t != null && t.go.activeInHierarchy)
                {
                    return t.go;
                }
            }
            return null;
        }

        internal static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            destroyQueue.Add(obj);
        }

        /// <summary>
        /// Destroys at once: OnDisable and OnDestroy for each script that had them due, children first.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    DestroyNow(child.go);
                }
                foreach (var c in go.components.ToList())
                {
                    destroyComponent(c);
                }
                go.destroyed = true;
                Reparent(go.transform, null);
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                destroyComponent(c);
                c.go.components.Remove(c);
            }
            else
            {
                // Any other object, such as a ScriptableObject, is only marked destroyed, with no
                // OnDisable or OnDestroy, though Unity sends both to a ScriptableObject as it is
                // destroyed.
                obj.destroyed = true;
            }
        }

        static void destroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.onEnableCalled)
                {
                    b.onEnableCalled = false;
                    Send(b, "OnDisable");
                }
                if (b is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
                if (b.awoken)
                {
                    Send(b, "OnDestroy");
                }
            }
            c.destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c)
            {
                c.transform.root.go.keep = true;
            }
            else if (target is GameObject go)
            {
                go.transform.root.go.keep = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", owner.name));
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner))
                {
                    c.done = true;
                }
            }
        }

        /// <summary>
        /// Instantiate as the engine does it: a new copy of the object tree, each component made fresh
        /// (field initialisers run) with its serialized fields copied; references into the copied tree
        /// point at the copies, others are kept. Awake and OnEnable run once the whole copy is made.
        /// </summary>
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is ScriptableObject so)
            {
                // The copied ScriptableObject gets no Awake or OnEnable here, unlike in Unity,
                // which sends both to a newly instantiated ScriptableObject.
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                Serialization.CopyFields(so, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }
            var sourceGO = original is Component comp ? comp.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = cloneTree(sourceGO, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from)
                {
                    Serialization.CopyFields(from, (Component)pair.Value, map);
                }
            }
            clone.name = sourceGO.name + "(Clone)";
            if (parent != null)
            {
                Reparent(clone.transform, parent);
            }
            Sync(clone);
            return (T)map[original];
        }

        static GameObject cloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.isActive = source.isActive;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                if (child.go.destroyed)
                {
                    continue;
                }
                var childCopy = cloneTree(child.go, map);
                Reparent(childCopy.transform, go.transform);
            }
            return go;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A running coroutine: resumes after one frame for null, after the time for WaitForSeconds,
    /// when a nested routine or another coroutine ends, and a frame later for WWW.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int yieldFrame;
        float resumeAt;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            // A coroutine ends for good as soon as its owner is disabled or inactive. In Unity,
            // disabling the script alone lets its coroutines keep running.
            if (owner == null || !owner.isActiveAndEnabled)
            {
                done = true;
                return false;
            }
            if (waitFor != null && !waitFor.done)
            {
                return false;
            }
            return Engine.frame > yieldFrame && Time.time >= resumeAt;
        }

        internal void Step()
        {
            waitFor = null;
            while (stack.Count > 0)
            {
                bool moved;
                try
                {
                    moved = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                var current = stack.Peek().Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                yieldFrame = Engine.frame;
                resumeAt = current is WaitForSeconds w ? Time.time + w.seconds : 0;
                waitFor = current as Coroutine;
                return;
            }
            done = true;
        }
    }
}
