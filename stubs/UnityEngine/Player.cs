// Stand-in for Unity's player loop, coroutines, scenes, Time and Input. Player is the host-side class (not
// Unity's): it registers scenes, runs one frame at a time, feeds Input and sends application messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress here is only ever 0 or 1, while Unity reports values in between while a load
        /// runs.
        /// </summary>
        public virtual float progress { get { return done ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool stopped, finished;
        internal object waitFor;
        internal int frame;
        internal float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        internal static int frameCount;
    }

    /// <summary>
    /// Only these two keys exist here, whereas Unity's KeyCode has many more.
    /// </summary>
    public enum KeyCode { None, Escape }

    /// <summary>
    /// Only position and deltaPosition exist here, while Unity's Touch also carries phase, fingerId
    /// and other fields.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool mouseHeld, mouseUp;

        public static int touchCount { get { return touchList.Count; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only button 0 is tracked here, so any other button reads false. Unity reports the right
        /// and middle buttons too.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
    }

    /// <summary>The host's side of the engine: scenes, frames, input and application messages.</summary>
    public static class Player
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int holding;
        static bool inFrame, atEndOfFrame;
        internal static string activeScene = "";

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static IEnumerable<GameObject> Objects() { return objects.ToArray(); }

        /// <summary>Feeds a touch at this position (and moving by delta) for the next frame.</summary>
        public static void Touch(Vector2 position, Vector2 delta = default)
        {
            Input.touchList.Add(new Touch { position = position, deltaPosition = delta });
        }

        /// <summary>Sets the mouse for the next frame; a release after a press reports the button up.</summary>
        public static void Mouse(Vector3 position, bool held)
        {
            Input.mouseUp = Input.mouseHeld && !held;
            Input.mouseHeld = held;
            Input.mousePosition = position;
        }

        public static void KeyDown(KeyCode key) { Input.keysDown.Add(key); }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        public static void Quit() { Broadcast("OnApplicationQuit"); }

        /// <summary>Destroys every object, those kept by DontDestroyOnLoad too, and forgets the active scene.</summary>
        public static void Reset()
        {
            foreach (var go in Objects()) if (go.transform.parent == null) go.DestroyTree();
            coroutines.Clear();
            activeScene = "";
        }

        internal static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in Objects())
                if (go.transform.parent == null && !go.keep) go.DestroyTree();
            activeScene = name;
            holding++;
            try { build(); }
            finally { holding--; }
            foreach (var go in Objects()) if (go.transform.parent == null) Sync(go);
        }

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, then end-of-frame coroutines.</summary>
        public static void Frame(float deltaTime = 1f / 30f)
        {
            inFrame = true;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var live = Behaviours();
            foreach (var b in live)
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (var b in live) if (b.started && Runs(b)) Send(b, "Update");
            Resume(c => c.waitFor == null ? c.frame <= Time.frameCount
                : c.waitFor is WaitForSeconds ? Time.time >= c.until
                : c.waitFor is AsyncOperation op ? op.isDone
                : c.waitFor is Coroutine inner && inner.finished);
            foreach (var b in live) if (b.started && Runs(b)) Send(b, "LateUpdate");
            atEndOfFrame = true;
            Resume(c => c.waitFor is WaitForEndOfFrame && c.frame <= Time.frameCount);
            atEndOfFrame = inFrame = false;
            Input.touchList.Clear();
            Input.keysDown.Clear();
            Input.mouseUp = false;
            Time.frameCount++;
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects)
                foreach (var c in go.components)
                    if (c is MonoBehaviour b) list.Add(b);
            return list;
        }

        static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Behaviours()) if (Runs(b)) Send(b, message, args);
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void Unregister(GameObject go) { objects.Remove(go); }

        /// <summary>Brings each component under go in line with its object's state: Awake and OnEnable on
        /// activation, OnDisable (and the end of its coroutines) on deactivation.</summary>
        internal static void Sync(GameObject go)
        {
            if (holding > 0 || go.destroyed || go.asset) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                bool on = b.enabled && go.activeInHierarchy && !b.destroyed;
                if (on && !b.onEnabled)
                {
                    b.onEnabled = true;
                    Send(b, "OnEnable");
                }
                else if (!on && b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
                if (!go.activeInHierarchy) StopAll(b);
            }
            foreach (var child in go.transform.children.ToArray()) Sync(child.gameObject);
        }

        internal static void Retire(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b)
            {
                if (b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
                StopAll(b);
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner) c.stopped = true;
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), message);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == args.Length ? args : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static MethodInfo Find(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out var found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == message && m.GetParameters().Length <= 1) found = m;
            return methods[(type, message)] = found;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Resume(Predicate<Coroutine> ready)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.stopped && !c.finished && ready(c)) Step(c);
            coroutines.RemoveAll(c => c.stopped || c.finished);
        }

        /// <summary>Runs a coroutine to its next wait; a nested IEnumerator runs inside it.</summary>
        static void Step(Coroutine c)
        {
            while (!c.stopped)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.stopped = true;
                    break;
                }
                if (c.stopped) break;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.finished = true;
                        break;
                    }
                    continue;
                }
                object wait = top.Current;
                if (wait is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = wait;
                c.frame = Time.frameCount + (inFrame && (wait == null || atEndOfFrame) ? 1 : 0);
                if (wait is WaitForSeconds w) c.until = Time.time + w.seconds;
                break;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// The scene is built at once inside this call. Unity's SceneManager.LoadScene finishes the
        /// load on the next frame, not immediately.
        /// </summary>
        public static void LoadScene(string sceneName) { Player.LoadScene(sceneName); }

        /// <summary>Loads the scene at the next frame's Start; isDone then turns true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // The load happens all at once during the next frame's Start pass, through a kept
            // loader object that destroys itself. Unity loads in the background over several
            // frames and adds no such object.
            var op = new AsyncOperation();
            var loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
            Object.DontDestroyOnLoad(loader);
            loader.sceneName = sceneName;
            loader.operation = op;
            return op;
        }

        public static Scene GetActiveScene() { return new Scene { name = Player.activeScene }; }

        class SceneLoader : MonoBehaviour
        {
            internal string sceneName;
            internal AsyncOperation operation;

            void Start()
            {
                Destroy(gameObject);
                LoadScene(sceneName);
                operation.done = true;
            }
        }
    }
}
