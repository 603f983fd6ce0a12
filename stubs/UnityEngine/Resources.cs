// Stand-in for the Unity engine: Resources, TextAsset, PlayerPrefs, Application and WWW. Text assets come from
// Assets/Resources, prefabs from the driver's prefab table, other assets are blank placeholders; prefs live in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// The text is decoded as UTF-8 with a leading byte-order mark dropped.
    /// </summary>
    public class TextAsset : Object
    {
        byte[] m_bytes;
        internal TextAsset(string name, byte[] bytes) { m_name = name; m_bytes = bytes; }
        public byte[] bytes => m_bytes;
        public string text => Application.Decode(m_bytes);
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".csv", ".txt", ".bytes", ".u8csv" };
        internal static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        // A prefab from the driver's table, else a text asset from Assets/Resources, else null.
        public static Object Load(string path) => (Object)Engine.LoadPrefab(path) ?? LoadText(path);

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return Engine.LoadPrefab(path) as T;
            if (typeof(T) == typeof(TextAsset)) return LoadText(path) as T;
            // A type other than GameObject or TextAsset never gives null in this stub, unlike
            // Unity, which returns null when no asset exists at the path. Instead a blank instance
            // is made once per path and type, and later loads share it from the cache.
            if (!s_cache.TryGetValue((path, typeof(T)), out Object o))
            {
                o = (Object)Activator.CreateInstance(typeof(T), true);     // missing art: a blank asset of that type
                o.m_name = Path.GetFileName(path);
                s_cache[(path, typeof(T))] = o;
            }
            return (T)o;
        }

        static TextAsset LoadText(string path)
        {
            // Only these four extensions are tried, so a .json or .xml file under Resources gives
            // null in this stub, unlike Unity, which loads it as a TextAsset.
            foreach (string ext in TextExtensions)
            {
                string file = Path.Combine(Application.dataPath, "Resources", path + ext);
                if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
            }
            return null;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void ClearCache() => s_values = null;
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return s_values;
            }
        }

        public static string GetString(string key) => Values.TryGetValue(key, out string v) ? v : "";
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Every SetString writes the whole JSON file at once. Unity instead keeps the change
            // in memory until PlayerPrefs.Save or quit.
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
        }
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Arabic, Chinese, English, French, German, Indonesian, Italian, Japanese, Korean, Portuguese, Russian,
        Spanish, Thai, Vietnamese, ChineseSimplified, ChineseTraditional
    }

    public static class Application
    {
        static string s_assets, s_persistent;

        // The Assets folder: env UNITY_ASSETS_PATH, else the first folder named Assets found walking up from the
        // current directory or the program's directory.
        public static string dataPath => s_assets ??= FindAssets();
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        // Env UNITY_PERSISTENT_DATA_PATH, else run/persistent beside the Assets folder; created on first use.
        public static string persistentDataPath
        {
            get
            {
                if (s_persistent == null)
                {
                    s_persistent = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(s_persistent)) s_persistent = Path.Combine(Path.GetDirectoryName(dataPath), "run", "persistent");
                    Directory.CreateDirectory(s_persistent);
                }
                return s_persistent;
            }
        }
        /// <summary>
        /// These are fixed values here: always Android, never the editor, always reachable. Unity
        /// reports the real platform, editor and network.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        // Env UNITY_SYSTEM_LANGUAGE may name a SystemLanguage; default English.
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE"), true, out SystemLanguage l) ? l : SystemLanguage.English;
        /// <summary>
        /// This only logs the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        /// <summary>
        /// The process keeps running and only the flag read by Player.QuitRequested is set, unlike
        /// a Unity player, which quits.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); Engine.quitRequested = true; }

        static string FindAssets()
        {
            string env = Environment.GetEnvironmentVariable("UNITY_ASSETS_PATH");
            if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return Path.Combine(d.FullName, "Assets");
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }

        internal static string Decode(byte[] b)
        {
            if (b == null) return null;
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }

    // Reads a file path or file:// URL from disk at once; fetches http(s) in the background.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_http = new HttpClient();
        readonly Task m_task;
        byte[] m_bytes;
        string m_error;

        public WWW(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                m_task = Task.Run(async () =>
                {
                    try
                    {
                        using HttpResponseMessage r = await s_http.GetAsync(url);
                        m_bytes = await r.Content.ReadAsByteArrayAsync();
                        if (!r.IsSuccessStatusCode) m_error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                    catch (Exception e) { m_error = e.Message; }
                });
                return;
            }
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
            try { m_bytes = File.ReadAllBytes(path); }
            catch (Exception e) { m_error = e.Message; }
            m_task = Task.CompletedTask;
        }

        public bool isDone => m_task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public string error => isDone ? m_error : null;
        public string text => isDone ? Application.Decode(m_bytes) ?? "" : "";
        public Texture2D texture { get { var t = new Texture2D(); t.LoadImage(m_bytes); return t; } }
        /// <summary>
        /// The downloaded bytes are ignored and a new empty clip is returned, unlike Unity, which
        /// decodes the audio.
        /// </summary>
        public AudioClip GetAudioClip() => new AudioClip();
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);
        public void Dispose() { }
    }
}
