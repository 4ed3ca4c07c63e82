// Stand-in for the Unity engine's services (UnityEngine.dll): time, input, screen, application,
// log, saved preferences, resources, web requests and JSON. The host sets what a device would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public const float Step = 1f / 60;

        public static float time { get; private set; }
        /// <summary>
        /// Always one sixtieth of a second here, because Advance adds a fixed step; in Unity it is
        /// the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return Step; } }
        /// <summary>
        /// This stub counts game time; in Unity it is wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            time += Step;
            frameCount++;
        }
    }

    /// <summary>
    /// The host sets the input for the next frame; keys, buttons and typed text last one frame.
    /// </summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly HashSet<int> MouseButtonsDown = new HashSet<int>();
        public static readonly HashSet<int> MouseButtonsUp = new HashSet<int>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;
        public static string inputString = "";

        public static bool GetKeyDown(KeyCode key)
        {
            return KeysDown.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            return Axes.TryGetValue(axisName, out var value) ? value : 0;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return MouseButtonsDown.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return MouseButtonsUp.Contains(button);
        }

        internal static void EndFrame()
        {
            KeysDown.Clear();
            MouseButtonsDown.Clear();
            MouseButtonsUp.Clear();
            inputString = "";
        }
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
    }

    public static class Application
    {
        public static int targetFrameRate;

        /// <summary>
        /// Set by Quit; the host reads it and ends the run.
        /// </summary>
        public static bool quitRequested;

        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "en": return SystemLanguage.English;
                    case "pl": return SystemLanguage.Polish;
                    case "it": return SystemLanguage.Italian;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>
        /// Only logs here; Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    /// <summary>
    /// Writes to standard error, so that standard output stays the player's screen.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }
    }

    /// <summary>
    /// Kept in a JSON file: $PLAYERPREFS_FILE, by default rpg-module/playerprefs.json in the
    /// user's local application data.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        internal static string FilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "rpg-module", "playerprefs.json");
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) && value is long number ? (int)number : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var value) && value is string text ? text : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = (long)value;
            // Every setter writes the file at once; Unity keeps changes in memory until Save or a
            // normal quit.
            Save();
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, MiniJSON.Json.Serialize(Values));
        }
    }

    /// <summary>
    /// Loads from the Resources folder beside the program: text from .xml, .txt or .json, sprites
    /// from .png (blank, with the image's size), clips from .wav (with the length in the header).
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            var key = typeof(T).Name + ":" + path;
            if (!Loaded.TryGetValue(key, out var asset))
            {
                Loaded[key] = asset = LoadAsset(typeof(T), path);
            }
            return asset as T;
        }

        private static Object LoadAsset(Type type, string path)
        {
            var basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var extensions = type == typeof(TextAsset) ? new[] { ".xml", ".txt", ".json" }
                : type == typeof(Sprite) ? new[] { ".png" } : new[] { ".wav" };
            var file = extensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
            if (file == null)
            {
                return null;
            }
            Object asset;
            var bytes = type == typeof(TextAsset) ? null : File.ReadAllBytes(file);
            if (type == typeof(TextAsset))
            {
                asset = new TextAsset(File.ReadAllText(file));
            }
            else if (type == typeof(Sprite))
            {
                int width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
                int height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
                asset = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), Vector2.zero);
            }
            else
            {
                // Canonical header: bytes per second at 28, data size at 40.
                asset = new AudioClip(BitConverter.ToInt32(bytes, 40) / (float)BitConverter.ToInt32(bytes, 28));
            }
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }

    /// <summary>
    /// A real HTTP GET through HttpClient, so the standard http_proxy setting applies.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly Task<string> request;

        public WWW(string url)
        {
            var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            request = client.GetStringAsync(url);
        }

        public bool isDone { get { return request.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string text { get { return request.IsCompletedSuccessfully ? request.Result : ""; } }
        public string error { get { return request.IsFaulted ? request.Exception.GetBaseException().Message : null; } }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }

    public static class Random
    {
        private static readonly System.Random Generator = new System.Random();

        public static int Range(int min, int max)
        {
            return Generator.Next(min, max);
        }

        /// <summary>
        /// Never returns max here; Unity's float Range can.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (float)Generator.NextDouble() * (max - min);
        }
    }
}
