// Stand-in for the Unity engine's services: time, input, logging, PlayerPrefs (kept in a file),
// RemoteSettings (read from the environment), JSON, scene loading, and the plain components that
// only hold what a renderer, a speaker or a particle system would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        // Log lines go to the file that PLAYERLOG names, as the engine keeps its player log; none is kept if unset.
        public static void Log(object message)
        {
            string path = Environment.GetEnvironmentVariable("PLAYERLOG");
            if (path != null) File.AppendAllText(path, message + Environment.NewLine);
        }
        /// <summary>
        /// Errors go to standard error alone and never into the PLAYERLOG file, unlike Unity, whose
        /// player log records errors with the other lines.
        /// </summary>
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsEditor }

    public static class Application
    {
        /// <summary>
        /// Always reports LinuxPlayer, whatever the machine, unlike Unity, which reports the
        /// platform it is running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        /// <summary>The host's part: a key pressed for the next frame.</summary>
        public static void Press(KeyCode key) => down.Add(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        internal static void EndFrame() => down.Clear();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    /// <summary>Saved settings, one "key&lt;TAB&gt;type&lt;TAB&gt;value" a line in the file that the
    /// PLAYERPREFS environment variable names (playerprefs.txt in the working folder if unset).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.txt";

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var parts in File.ReadAllLines(FilePath).Select(l => l.Split('\t', 3)).Where(p => p.Length == 3))
                        values[parts[0]] = parts[1] == "int" ? int.Parse(parts[2]) : parts[1] == "float" ? float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture) : parts[2];
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        /// <summary>Every saved key and value, as a settings viewer would list them.</summary>
        public static IEnumerable<KeyValuePair<string, object>> All => Values.OrderBy(p => p.Key, StringComparer.Ordinal);

        public static void Save() => File.WriteAllLines(FilePath, Values.Select(p =>
            $"{p.Key}\t{(p.Value is int ? "int" : p.Value is float ? "float" : "string")}\t{(p.Value is float f ? f.ToString(System.Globalization.CultureInfo.InvariantCulture) : p.Value)}"));
    }

    /// <summary>Settings served to the game: REMOTE_&lt;KEY&gt; from the environment, else this machine's
    /// loopback address and port 32123.</summary>
    public static class RemoteSettings
    {
        static readonly Dictionary<string, string> defaults = new Dictionary<string, string> { ["hostname"] = "127.0.0.1", ["port"] = "32123" };
        public static string GetString(string key, string defaultValue = "") =>
            Environment.GetEnvironmentVariable("REMOTE_" + key.ToUpperInvariant()) ?? defaults.GetValueOrDefault(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key), out int v) ? v : defaultValue;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// The string-enum converter lets enums be read from their names as well as from numbers,
        /// unlike Unity's JsonUtility, which reads enums as numbers only.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        internal string scene;
        public float progress { get; internal set; }
        public bool allowSceneActivation = true;
    }

    public class ScriptableObject : Object { }

    public class Sprite : Object { }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// The body is empty, so nothing is played, unlike Unity, whose Play starts the source's
        /// clip.
        /// </summary>
        public void Play() { }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying = true, loop = true;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public MainModule main => new MainModule { system = this };

        public struct MainModule
        {
            internal ParticleSystem system;
            public bool loop { get => system.loop; set => system.loop = value; }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Loads the scenes that the host registered: the old scene's objects go, the new
    /// scene is built whole, then its active objects wake.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Scene active;
        static string pending;
        static AsyncOperation loading;

        public static void Register(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string name) => pending = name;
        public static AsyncOperation LoadSceneAsync(string name) => loading = new AsyncOperation { scene = name, allowSceneActivation = true };

        internal static void EndFrame()
        {
            if (loading != null)
            {
                loading.progress = Math.Min(0.9f, loading.progress + 0.1f);
                if (loading.allowSceneActivation && loading.progress >= 0.9f)
                {
                    loading.progress = 1;
                    pending = loading.scene;
                    loading = null;
                }
            }
            if (pending == null) return;
            string name = pending;
            pending = null;
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Host.Clear();
            active = new Scene { name = name };
            Host.building = true;
            try { build(); }
            finally { Host.building = false; }
            foreach (var m in Host.objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()))
                if (!m.awoken) Host.Wake(m);
        }
    }
}
