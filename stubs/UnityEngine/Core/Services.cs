// Stand-in for the Unity engine (UnityEngine 4.6 API): Time, Screen, Application, PlayerPrefs, Resources, Debug, Random.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
    public sealed class Time {
        static float m_TimeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }
        public static float timeScale { get { return m_TimeScale; } set { m_TimeScale = Math.Max(0f, value); } }
        internal static void Advance(float dt) {
            unscaledDeltaTime = dt; realtimeSinceStartup += dt;
            deltaTime = dt * m_TimeScale; time += deltaTime; frameCount++;
        }
        internal static void Reset() {
            m_TimeScale = 1f; deltaTime = time = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0; captureFramerate = 0;
        }
    }

    public sealed class Screen {
        // The host's screen (Host.SetScreen), 1280 x 720 after Host.Reset.
        internal static int w = 1280, h = 720;
        public static int width { get { return w; } }
        public static int height { get { return h; } }
        public static int sleepTimeout { get; set; }
        static Screen() { sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public sealed class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Application {
        public static string loadedLevelName { get; internal set; }
        public static string persistentDataPath { get { return Host.dataPath; } }
        public static void LoadLevel(string name) { Engine.pendingLevel = name; }
        static Application() { loadedLevelName = ""; }
    }

    public sealed class PlayerPrefs {
        internal static Dictionary<string, object> cache;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
        static Dictionary<string, object> Prefs {
            get {
                if (cache != null) return cache;
                cache = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath)) {
                        string[] p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                        if (p[0] == "i") cache[key] = int.Parse(v);
                        else if (p[0] == "f") cache[key] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                        else cache[key] = v;
                    }
                return cache;
            }
        }
        /// <summary>
        /// Every Set here rewrites the whole file at once, as tab-separated text under
        /// persistentDataPath; Unity keeps prefs in the platform's own store and writes them to
        /// disk only on Save or when the application quits.
        /// </summary>
        static void Set(string key, object value) { Prefs[key] = value; Save(); }
        static T Get<T>(string key, T defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
        public static void Save() {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Prefs) {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString();
                sb.Append(type).Append('\t').Append(Uri.EscapeDataString(kv.Key)).Append('\t').Append(Uri.EscapeDataString(v)).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }
    }

    public sealed class Resources {
        public static Object Load(string path) {
            Object o;
            if (Host.loaded.TryGetValue(path, out o) && o) return o;
            Func<Object> builder;
            if (!Host.resources.TryGetValue(path, out builder)) return null;
            o = Engine.Build(builder, true);
            Host.loaded[path] = o;
            return o;
        }
    }

    public sealed class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    // Xorshift128 generator, seedable through Random.seed as in Unity 4.x.
    public sealed class Random {
        static uint s0, s1, s2, s3;
        static int m_Seed;
        static Random() { seed = 0; }
        public static int seed {
            get { return m_Seed; }
            set {
                m_Seed = value;
                s0 = (uint)value; s1 = s0 * 1812433253u + 1u; s2 = s1 * 1812433253u + 1u; s3 = s2 * 1812433253u + 1u;
            }
        }
        static uint Next() {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }
        /// <summary>
        /// This property is private in this stub, unlike Unity, where Random.value is public.
        /// </summary>
        static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max) {
            if (min == max) return min;
            return max > min ? min + (int)(Next() % (uint)(max - min)) : min - (int)(Next() % (uint)(min - max));
        }
    }
}
