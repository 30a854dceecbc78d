// Stand-in for the Unity engine (UnityEngine 4.6 API): Host, the host-side controls Unity itself does not have (frames, scenes, resources, input, data folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public static class Host {
        const float frameTime = 1f / 30f;
        public static string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "game-data");
        public static List<Exception> errors = new List<Exception>();
        public static Vector3 acceleration;
        internal static Dictionary<string, Func<Object>> resources = new Dictionary<string, Func<Object>>();
        internal static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static void Reset() {
            Engine.Reset();
            resources.Clear(); loaded.Clear(); errors.Clear();
            Input.Reset(); acceleration = Vector3.zero;
            Time.Reset();
            Random.seed = 0;
            Application.loadedLevelName = "";
            PlayerPrefs.cache = null;
            SetScreen(1280, 720);
        }

        public static void SetScreen(int width, int height) { Screen.w = width; Screen.h = height; }
        public static void RegisterScene(string name, Action builder) { Engine.scenes[name] = builder; }
        public static void RegisterResource(string path, Func<Object> builder) { resources[path] = builder; loaded.Remove(path); }
        public static void LoadScene(string name) { Engine.pendingLevel = null; Engine.LoadLevel(name); }
        // Runs a builder as a resource builder and returns its result: a prefab or other asset that only a scene field refers to.
        public static T BuildAsset<T>(Func<T> builder) where T : Object { return Engine.Build(builder, true); }

        public static void Step() { Engine.Step(Time.captureFramerate > 0 ? 1f / Time.captureFramerate : frameTime); }
        public static void Run(float seconds) {
            float t = 0f;
            while (t < seconds - 1e-5f) { Step(); t += Time.unscaledDeltaTime; }
        }
        public static bool RunUntil(Func<bool> condition, float maxSeconds) {
            float t = 0f;
            while (!condition()) {
                if (t >= maxSeconds - 1e-5f) return false;
                Step(); t += Time.unscaledDeltaTime;
            }
            return true;
        }
        public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }
        public static void SetTouches(params Touch[] touches) { Input.touches = touches ?? new Touch[0]; }
        public static void ReloadPlayerPrefs() { PlayerPrefs.cache = null; }
        // Sends OnApplicationPause(paused) to every active script, as Unity does when the app goes to the background or comes back.
        public static void ApplicationPause(bool paused) { Engine.SendToAll("OnApplicationPause", paused); }
        public static IEnumerable<GameObject> sceneObjects { get { return Engine.SceneObjects(); } }
    }
}
