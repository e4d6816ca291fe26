// Stand-in for the Unity engine: the frame loop, the scripts' messages, coroutines, scenes, time,
// input and the small engine services the game's scripts call. Engine is the host's side of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>What a host calls: it registers scenes, feeds input and runs frames.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pending = new List<Object>();
        internal static Scene building;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int frame;
        static float fixedBacklog;

        public static string PrefsFile = "playerprefs.txt";

        /// <summary>The active objects of the loaded scenes, in the order they were made.</summary>
        public static IEnumerable<GameObject> Objects => objects.Where(o => o.scene.isLoaded && o.activeInHierarchy);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Destroys every object and forgets scenes, input and time, as a new run would.</summary>
        public static void Reset()
        {
            foreach (var scene in SceneManager.loaded.ToList()) SceneManager.Unload(scene);
            foreach (var o in objects.ToList()) DestroyNow(o);
            scenes.Clear();
            coroutines.Clear();
            pending.Clear();
            Physics.touching.Clear();
            Input.held.Clear();
            Input.pressed.Clear();
            Input.mouseX = Input.mouseY = 0;
            Time.time = fixedBacklog = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            PlayerPrefs.values = null;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (!down) Input.held.Remove(key);
            else if (Input.held.Add(key)) Input.pressed.Add(key);
        }

        public static void MoveMouse(float dx, float dy)
        {
            Input.mouseX += dx;
            Input.mouseY += dy;
        }

        /// <summary>Fixed steps as the frame time adds up, then Update, coroutines, LateUpdate and destroys.</summary>
        public static void Frame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            for (fixedBacklog += deltaTime; fixedBacklog >= Time.fixedDeltaTime * 0.999f; fixedBacklog -= Time.fixedDeltaTime)
            {
                Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Broadcast("Update");
            foreach (var routine in coroutines.ToList())
            {
                if (!routine.owner || !routine.owner.gameObject.activeInHierarchy) coroutines.Remove(routine);
                else if (frame >= routine.resumeFrame && Time.time >= routine.resumeTime - 1e-4f && !Advance(routine)) coroutines.Remove(routine);
            }
            Broadcast("LateUpdate");
            foreach (var o in pending.ToList()) DestroyNow(o);
            pending.Clear();
            Input.pressed.Clear();
            Input.mouseX = Input.mouseY = 0;
        }

        internal static Scene Load(string name)
        {
            var scene = new Scene { name = name };
            building = scene;
            try { scenes[name](); }
            finally { building = null; }
            scene.isLoaded = true;
            SceneManager.loaded.Add(scene);
            foreach (var o in Roots(scene)) Wake(o);
            return scene;
        }

        internal static List<GameObject> Roots(Scene scene) => objects.Where(o => o.scene == scene && o.transform.parent is null).ToList();

        internal static void Join(GameObject o, Scene scene)
        {
            void Place(GameObject part)
            {
                part.scene = scene;
                objects.Add(part);
                foreach (var child in part.transform.children) Place(child.gameObject);
            }
            Place(o);
            Wake(o);
        }

        internal static bool IsLive(Behaviour b) =>
            b && b.enabledSelf && b.awoken && b.gameObject && b.gameObject.scene.isLoaded && b.gameObject.activeInHierarchy;

        /// <summary>Awake, then OnEnable, for the behaviours an activation brings to life.</summary>
        internal static void Wake(GameObject o)
        {
            if (o.scene == null || !o.scene.isLoaded || !o.activeInHierarchy) return;
            foreach (var b in o.components.OfType<MonoBehaviour>().ToList())
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                if (!b.onEnableSent && IsLive(b))
                {
                    b.onEnableSent = true;
                    Send(b, "OnEnable");
                }
            }
            foreach (var child in o.transform.children.ToList()) Wake(child.gameObject);
        }

        /// <summary>
        /// Deactivation only clears the OnEnable flags, so a later activation sends OnEnable again;
        /// no OnDisable is sent, unlike Unity, which calls OnDisable on each enabled behaviour.
        /// </summary>
        internal static void Sleep(GameObject o)
        {
            foreach (var b in o.components.OfType<Behaviour>()) b.onEnableSent = false;
            foreach (var child in o.transform.children) Sleep(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToList()) DestroyNow(child.gameObject);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                foreach (var component in gameObject.components) Forget(component);
                objects.Remove(gameObject);
            }
            else if (o is Component component)
            {
                component.gameObject.components.Remove(component);
                Forget(component);
            }
            o.destroyed = true;
        }

        /// <summary>OnDestroy goes to the behaviours that were awoken.</summary>
        static void Forget(Component component)
        {
            if (component is Behaviour { awoken: true } b) Send(b, "OnDestroy");
            component.destroyed = true;
        }

        static void Broadcast(string message)
        {
            foreach (var b in Objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!IsLive(b)) continue;
                if (!b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                    if (!IsLive(b)) continue;
                }
                Send(b, message);
            }
        }

        /// <summary>Calls the script's own method of that name, private ones included, where it has one.</summary>
        internal static void Send(Behaviour b, string message, params object[] args)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                method = b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            try { method?.Invoke(b, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            if (Advance(coroutine)) coroutines.Add(coroutine);
            return coroutine;
        }

        static bool Advance(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext()) return false;
            coroutine.resumeFrame = frame + 1;
            coroutine.resumeTime = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            return true;
        }
    }

    public sealed class AsyncOperation
    {
        /// <summary>
        /// Always true, because LoadSceneAsync here builds the scene before returning; in Unity the
        /// load finishes over later frames.
        /// </summary>
        public bool isDone => true;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static float time { get; internal set; }
    }

    /// <summary>
    /// Only these keys exist, numbered from 0 in this order; Unity's KeyCode has many more, with
    /// other numeric values.
    /// </summary>
    public enum KeyCode { None, Space, W, A, S, D, K, LeftShift, Mouse0 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        internal static float mouseX, mouseY;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        /// <summary>
        /// Only button 0 is wired, to KeyCode.Mouse0, and other buttons give false; Unity also
        /// reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && GetKeyDown(KeyCode.Mouse0);
        /// <summary>
        /// Only "Jump", bound to Space, exists and other names give false; Unity throws
        /// ArgumentException for a button that is not set up.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttonName == "Jump" && GetKeyDown(KeyCode.Space);

        /// <summary>
        /// Keyboard axes jump straight to -1, 0 or 1, and unknown names give 0; Unity's default
        /// input settings smooth keyboard axes over time, and Unity throws ArgumentException for an
        /// axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.A),
            "Vertical" => Axis(KeyCode.W, KeyCode.S),
            "Mouse X" => mouseX,
            "Mouse Y" => mouseY,
            _ => 0f
        };

        static float Axis(KeyCode plus, KeyCode minus) => (GetKey(plus) ? 1f : 0f) - (GetKey(minus) ? 1f : 0f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>Saves PlayerPrefs, as the engine does when the player quits, then raises quitting.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            quitting?.Invoke();
        }
    }

    /// <summary>Kept as "key=value" lines in Engine.PrefsFile.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> values;
        static string readFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || readFrom != Engine.PrefsFile)
                {
                    readFrom = Engine.PrefsFile;
                    values = File.Exists(readFrom)
                        ? File.ReadAllLines(readFrom).Select(l => l.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllLines(Engine.PrefsFile, Values.Select(p => p.Key + "=" + p.Value));
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A class here, so GetSceneByName gives null for a scene that is not loaded and scenes compare
    /// by reference; Unity's Scene is a struct and gives an invalid scene instead.
    /// </summary>
    public sealed class Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    /// <summary>A scene is the host's code that builds its objects; loading runs it at once.</summary>
    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        static Scene active;

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => loaded[index];
        public static Scene GetSceneByName(string name) => loaded.Find(s => s.name == name);
        public static Scene GetActiveScene() => active;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) foreach (var scene in loaded.ToList()) Unload(scene);
            var made = Engine.Load(sceneName);
            if (active == null) active = made;
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var scene = GetSceneByName(sceneName);
            if (scene != null) Unload(scene);
            return new AsyncOperation();
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene == null || !scene.isLoaded) return false;
            active = scene;
            return true;
        }

        internal static void Unload(Scene scene)
        {
            scene.isLoaded = false;
            loaded.Remove(scene);
            foreach (var o in Engine.Roots(scene)) Engine.DestroyNow(o);
            if (active == scene) active = loaded.FirstOrDefault();
        }
    }
}
