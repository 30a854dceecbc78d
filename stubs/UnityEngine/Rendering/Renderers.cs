// Stand-in for the Unity engine (UnityEngine 4.6 API): Renderer family, MeshFilter, Mesh, Light (state only, nothing drawn).
namespace UnityEngine {
    public class Renderer : Component {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        // Honest simplification: visible while enabled on an active object (no frustum or occlusion test).
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public Material sharedMaterial { get; set; }
        // Per-renderer copy made on first access, as Unity does; later reads return that same copy.
        public Material material {
            get {
                Material m = sharedMaterial;
                if (m == null || m.instanceOwner != this) {
                    m = m != null ? new Material(m) : new Material((Shader)null);
                    m.name = (sharedMaterial != null ? sharedMaterial.name : "Default-Material") + " (Instance)";
                    m.instanceOwner = this;
                    sharedMaterial = m;
                }
                return m;
            }
            set { sharedMaterial = value; }
        }
    }
    public class MeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer {
        public float time { get; set; } = 5f;
    }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object {
        Vector3[] m_Vertices = new Vector3[0];
        public Bounds bounds { get; set; }
        // Setting vertices recalculates the bounds, as Unity does.
        public Vector3[] vertices {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        public void RecalculateBounds() {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) {
                lo = new Vector3(Mathf.Min(lo.x, v.x), Mathf.Min(lo.y, v.y), Mathf.Min(lo.z, v.z));
                hi = new Vector3(Mathf.Max(hi.x, v.x), Mathf.Max(hi.y, v.y), Mathf.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public sealed class Light : Behaviour { }
}
