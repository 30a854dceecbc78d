// Stand-in for the Unity engine (UnityEngine 4.6 API): Material and Shader (named property values kept, nothing drawn).
using System.Collections.Generic;
namespace UnityEngine {
    public sealed class Shader : Object {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

        // Every name is known: the same named shader object comes back for the same name.
        public static Shader Find(string name) {
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; s_Shaders[name] = s; }
            return s;
        }
        public static int PropertyToID(string name) {
            int id;
            if (!s_Ids.TryGetValue(name, out id)) { id = s_Ids.Count + 1; s_Ids[name] = id; }
            return id;
        }
        public static void SetGlobalFloat(string propertyName, float value) { s_Globals[PropertyToID(propertyName)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals[nameID] = value; }
        public static void SetGlobalTexture(string propertyName, Texture tex) { s_Globals[PropertyToID(propertyName)] = tex; }
        /// <summary>
        /// Does nothing in this stub, whereas Unity loads all shaders in advance.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    public class Material : Object {
        readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        internal Renderer instanceOwner;
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) {
            name = source.name; shader = source.shader;
            foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value;
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        T Get<T>(int id, T fallback) { object v; return m_Props.TryGetValue(id, out v) && v is T ? (T)v : fallback; }
        public void SetFloat(string propertyName, float value) { m_Props[Shader.PropertyToID(propertyName)] = value; }
        public void SetFloat(int nameID, float value) { m_Props[nameID] = value; }
        public void SetColor(string propertyName, Color value) { m_Props[Shader.PropertyToID(propertyName)] = value; }
        public Color GetColor(string propertyName) { return Get(Shader.PropertyToID(propertyName), new Color(0f, 0f, 0f, 0f)); }
        public void SetTexture(string propertyName, Texture value) { m_Props[Shader.PropertyToID(propertyName)] = value; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(Shader.PropertyToID(propertyName), null); }
        public void SetVector(int nameID, Vector4 value) { m_Props[nameID] = value; }
    }
}
