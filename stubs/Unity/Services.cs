// Stand-in for Unity's static services: Time, Input, Screen, Application, SystemInfo, Debug, PlayerPrefs,
// Resources, SceneManager and JsonUtility. No device: input is fed by the host, art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        internal static float fixedDeltaTimeAccumulator;
        internal static void ResetClock() {
            time = deltaTime = fixedDeltaTimeAccumulator = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public struct Touch {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input as the host feeds it: one pointer, mouse button 0.</summary>
    public static class Input {
        static bool down, held, up, pressed, released;
        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool simulateMouseWithTouches { get; set; } = true;

        // Host side.
        // A touch of the screen (not a UI click) is over no UI object.
        public static void PointerDown(Vector2 position) { mousePosition = position; pressed = true; EventSystems.EventSystem.pointerOver = null; }
        public static void PointerMove(Vector2 position) => mousePosition = position;
        public static void PointerUp(Vector2 position) { mousePosition = position; released = true; }
        internal static void Release() { down = held = up = pressed = released = false; mouseScrollDelta = Vector2.zero; }
        internal static void BeginFrame() {
            down = pressed && !held;
            up = released && (held || pressed);
            held = (held || pressed) && !released;
            pressed = released = false;
        }
        internal static void EndFrame() => mouseScrollDelta = Vector2.zero;

        /// <summary>
        /// Only button 0 is ever reported, so the right and middle buttons always read as not
        /// pressed here, unlike Unity, which reports them from the mouse.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && (held || down);
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        // This machine has a mouse and no touch screen: no touches, as Unity reports on a desktop.
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }

    public static class Screen {
        /// <summary>
        /// Unity's Screen.width and Screen.height are read-only and give the window's size; here
        /// the host sets them, and they stay at 1080 by 1920 until it does.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class Application {
        /// <summary>
        /// Unity's Application.version is read-only and comes from the player settings; here it is
        /// settable and starts at "1.0.0".
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        /// <summary>
        /// Always "Game" here, unlike Unity, which gives the product name from the player settings;
        /// persistentDataPath uses it as the folder name.
        /// </summary>
        public static string productName => "Game";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed at local-network reachability in this stub, unlike Unity, which reports the
        /// device's actual connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>From the environment variable PERSISTENT_DATA_PATH, else a per-user folder.</summary>
        public static string persistentDataPath {
            get {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static readonly List<string> openedUrls = new List<string>();
        /// <summary>No browser here: the URL is logged and kept for the host to show.</summary>
        public static void OpenURL(string url) {
            openedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }
        /// <summary>No advertising service on this machine: the callback hears that tracking is unavailable.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) {
            delegateMethod?.Invoke("", false, "Advertising identifier not available on this platform");
            return false;
        }
    }

    public static class SystemInfo {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceName => Environment.MachineName;
        /// <summary>
        /// The operating system's architecture is given in place of the device model name that
        /// Unity reports.
        /// </summary>
        public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
    }

    public static class Debug {
        /// <summary>
        /// Unity has no such switch: setting UNITY_QUIET to "1" silences Log and LogWarning here,
        /// while LogError and LogException still go to standard error.
        /// </summary>
        public static bool quiet = Environment.GetEnvironmentVariable("UNITY_QUIET") == "1";
        public static void Log(object message) { if (!quiet) Console.WriteLine(message); }
        /// <summary>
        /// The context object is dropped, whereas Unity uses it to point at that object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) { if (!quiet) Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => LogError(e);
    }

    /// <summary>Kept as a JSON file "PlayerPrefs" under persistentDataPath.</summary>
    public static class PlayerPrefs {
        static Dictionary<string, JsonElement> prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs");
        static Dictionary<string, JsonElement> Prefs {
            get {
                if (prefs == null)
                    prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return prefs;
            }
        }
        /// <summary>Forgets what is in memory, so the next read comes from the file (a new start).</summary>
        public static void Reload() => prefs = null;
        static void Set(string key, object value) => Prefs[key] = JsonSerializer.SerializeToElement(value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) =>
            Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteAll() => Prefs.Clear();
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
    }

    public static class Resources {
        static readonly Dictionary<string, Func<string, Object>> factories = new Dictionary<string, Func<string, Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        /// <summary>Host side: what Load gives for a path, or for every path under a folder ending in '/'.</summary>
        public static void Register(string path, Func<string, Object> factory) => factories[path] = factory;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type) {
            if (loaded.TryGetValue(path, out Object o) && o && type.IsInstanceOfType(o)) return o;
            Func<string, Object> factory = factories.TryGetValue(path, out var f) ? f
                : factories.Where(p => p.Key.EndsWith("/") && path.StartsWith(p.Key)).Select(p => p.Value).FirstOrDefault();
            if (factory != null) o = Engine.Prefab(() => factory(path));
            else if (type != typeof(Object) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)) {
                o = (Object)Activator.CreateInstance(type, true);
                o.name = Path.GetFileName(path);
            } else return null;
            return loaded[path] = o;
        }
        public static T[] LoadAll<T>(string path) where T : Object {
            return factories.Keys.Where(k => k.StartsWith(path.TrimEnd('/') + "/") && !k.EndsWith("/")).Select(k => Load(k, typeof(T))).OfType<T>().ToArray();
        }
    }

    public static class JsonUtility {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => JsonFields.Write(obj, prettyPrint);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonFields.Read(json, objectToOverwrite.GetType(), objectToOverwrite);
    }

    public struct LayerMask {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => names.IndexOf(layerName);
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal int handle;
        public string name { get; internal set; }
        public bool isLoaded => handle != 0 && SceneManager.loadedScenes.Contains(this);
        public GameObject[] GetRootGameObjects() {
            int h = handle;
            return Engine.LiveObjects().Where(g => g.transform.parent == null && g.scene.handle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager {
        static int nextHandle = 1;
        static Scene active;
        internal static Scene buildingScene;
        internal static Scene dontDestroyScene = new Scene { handle = -1, name = "DontDestroyOnLoad" };
        internal static readonly List<Scene> loadedScenes = new List<Scene>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> loads = new List<(string, LoadSceneMode, AsyncOperation)>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        static AsyncOperation Queue(string sceneName, LoadSceneMode mode) {
            if (!Engine.scenes.ContainsKey(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            bool loadedFlag = false;
            var op = new AsyncOperation { doneCheck = () => loadedFlag };
            loads.Add((sceneName, mode, op));
            Engine.pendingWork.Add(() => loadedFlag = !loads.Any(l => l.op == op));
            return op;
        }

        internal static void ProcessLoads() {
            foreach (var load in loads.ToList()) {
                loads.Remove(load);
                Load(load.name, load.mode);
            }
        }

        /// <summary>Loads a scene at once, as the host does for the first scene.</summary>
        public static void Load(string sceneName, LoadSceneMode mode) {
            var scene = new Scene { handle = nextHandle++, name = sceneName };
            Scene previous = active;
            if (mode == LoadSceneMode.Single) {
                foreach (GameObject go in Engine.LiveObjects().Where(g => g.transform.parent == null && g.scene != dontDestroyScene).ToList())
                    Engine.DestroyNow(go);
                loadedScenes.Clear();
                active = scene;
            }
            loadedScenes.Add(scene);
            buildingScene = scene;
            Engine.building = true;
            try {
                Engine.scenes[sceneName]();
            } finally { Engine.building = false; }
            foreach (GameObject root in scene.GetRootGameObjects()) Engine.ActivateTree(root);
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(previous, scene);
        }

        internal static void ResetScenes() {
            loads.Clear();
            loadedScenes.Clear();
            active = default;
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
