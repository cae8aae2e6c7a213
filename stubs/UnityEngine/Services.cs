// Plain stand-in for the engine's services: time, keyboard input, application, scenes, PlayerPrefs
// kept in one file, JsonUtility and Resources read from Assets/Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, KeypadEnter,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift
    }

    public static class Time
    {
        private static double scaled;
        private static double unscaled;
        private static float scale = 1f;

        public static float deltaTime { get; private set; }
        public static float time => (float)scaled;
        public static double timeAsDouble => scaled;
        public static float unscaledTime => (float)unscaled;
        internal static double unscaledTimeAsDouble => unscaled;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }

        internal static void Advance(float seconds)
        {
            frameCount++;
            deltaTime = seconds * scale;
            unscaled += seconds;
            scaled += (double)seconds * scale;
        }

        internal static void Reset()
        {
            scaled = unscaled = 0;
            scale = 1f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> host = new HashSet<KeyCode>();
        private static HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static HashSet<KeyCode> up = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        internal static void SetHostKey(KeyCode key, bool pressed)
        {
            if (pressed) host.Add(key);
            else host.Remove(key);
        }

        internal static void BeginFrame()
        {
            var now = new HashSet<KeyCode>(host);
            down = new HashSet<KeyCode>(now.Except(held));
            up = new HashSet<KeyCode>(held.Except(now));
            held = now;
        }

        internal static void Reset()
        {
            host.Clear();
            held = new HashSet<KeyCode>();
            down = new HashSet<KeyCode>();
            up = new HashSet<KeyCode>();
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// In this stub the size is a fixed 1920 by 1080 unless a script sets it. Unity's
        /// Screen.width and Screen.height are read-only and report the actual window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>Strings, ints and floats kept in one JSON file, read on first use and written on Save.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        /// <summary>The file: $PLAYERPREFS_FILE, else ~/.config/unity-standin/playerprefs.json.</summary>
        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
                if (!string.IsNullOrEmpty(path)) return path;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity-standin", "playerprefs.json");
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetString(string key, string value) => Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        internal static void Forget() => values = null;
    }

    /// <summary>Public and [SerializeField] fields as JSON, both ways.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => obj == null ? "" : Write(obj, obj.GetType()).ToJsonString();

        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (Engine.IsSerialized(f)) yield return f;
        }

        private static JsonNode Write(object value, Type type)
        {
            switch (value)
            {
                // In this stub a null field becomes JSON null. Unity writes a null string as an
                // empty string and a null nested serializable class as an object of default
                // values.
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case int i: return JsonValue.Create(i);
                case long l: return JsonValue.Create(l);
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case Enum e: return JsonValue.Create(Convert.ToInt32(e));
                case IList list:
                    var array = new JsonArray();
                    foreach (object item in list) array.Add(Write(item, item?.GetType()));
                    return array;
                default:
                    var node = new JsonObject();
                    foreach (FieldInfo f in Fields(type)) node[f.Name] = Write(f.GetValue(value), f.FieldType);
                    return node;
            }
        }

        private static object Read(JsonNode node, Type type)
        {
            if (node == null) return null;
            if (type == typeof(string)) return node.GetValue<string>();
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type == typeof(int)) return node.GetValue<int>();
            if (type == typeof(long)) return node.GetValue<long>();
            if (type == typeof(float)) return node.GetValue<float>();
            if (type == typeof(double)) return node.GetValue<double>();
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<int>());
            if (type.IsArray)
            {
                JsonArray items = node.AsArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Read(items[i], type.GetElementType()), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node.AsArray()) list.Add(Read(item, type.GetGenericArguments()[0]));
                return list;
            }
            object result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
            JsonObject obj = node.AsObject();
            foreach (FieldInfo f in Fields(type))
                if (obj.TryGetPropertyValue(f.Name, out JsonNode value)) f.SetValue(result, Read(value, f.FieldType));
            return result;
        }
    }

    /// <summary>Loads files under Assets/Resources by path without extension, ignoring case.</summary>
    public static class Resources
    {
        private static string Root => Path.Combine(Application.dataPath, "Resources");

        private static string Key(string file) => Path.ChangeExtension(Path.GetRelativePath(Root, file), null).Replace('\\', '/');

        private static IEnumerable<string> Files() => Directory.Exists(Root)
            ? Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
            : Enumerable.Empty<string>();

        public static T Load<T>(string path) where T : Object
        {
            string file = Files().FirstOrDefault(f => string.Equals(Key(f), path.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            return file == null ? null : Make<T>(file);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            // An empty path becomes "/" here, and no key starts with "/", so LoadAll("") finds
            // nothing in this stub. Unity loads everything under Resources for an empty path.
            string folder = path.TrimEnd('/') + "/";
            return Files().Where(f => Key(f).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                .Select(Make<T>).Where(a => a != null).ToArray();
        }

        private static T Make<T>(string file) where T : Object
        {
            // In this stub only AudioClip or plain Object requests yield an asset, and any other
            // type gives null. Unity would also load textures, text assets, prefabs and other
            // asset types.
            if (typeof(T) == typeof(AudioClip) || typeof(T) == typeof(Object))
                return AudioClip.FromFile(file) as T;
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; }
        public int buildIndex { get; }
        public Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Engine.RequestLoad(sceneName);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Engine.RequestLoad(sceneBuildIndex);
            return new AsyncOperation();
        }

        internal static void RaiseLoaded(Scene scene) => Engine.Guard(() => sceneLoaded?.Invoke(scene, LoadSceneMode.Single));
    }
}
