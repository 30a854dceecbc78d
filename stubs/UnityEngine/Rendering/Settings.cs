// Stand-in for the Unity engine (UnityEngine 4.6 API): RenderSettings, LightmapSettings, QualitySettings, Gizmos (values kept, nothing drawn).
namespace UnityEngine {
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum LightmapsMode { Single = 0, Dual = 1, Directional = 2 }

    public sealed class RenderSettings : Object {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public sealed class LightProbes : Object { }
    public sealed class LightmapData {
        public Texture2D lightmapFar { get; set; }
    }
    public sealed class LightmapSettings : Object {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
        public static LightmapsMode lightmapsMode { get; set; }
        public static LightProbes lightProbes { get; set; }
    }

    public sealed class QualitySettings : Object {
        static int s_Level;
        /// <summary>
        /// Only records the index; Unity also applies that quality level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) { s_Level = index; }
    }

    public sealed class Gizmos {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        /// <summary>
        /// Draws nothing here, whereas Unity draws a wire box in the scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
