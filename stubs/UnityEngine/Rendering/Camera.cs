// Stand-in for the Unity engine (UnityEngine 4.6 API): Camera with a real perspective projection (renders nothing).
namespace UnityEngine {
    public sealed class Camera : Behaviour {
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int eventMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        // First enabled camera on an active object tagged "MainCamera", else the first enabled active camera.
        public static Camera main {
            get {
                Camera first = null;
                foreach (Camera c in Engine.FindAll(typeof(Camera))) {
                    if (!c.enabled) continue;
                    if (c.gameObject.tag == "MainCamera") return c;
                    // Unity's Camera.main gives null when no enabled camera carries the MainCamera
                    // tag; falling back to the first enabled camera is this stub's own behaviour.
                    if (first == null) first = c;
                }
                return first;
            }
        }
        public void Render() { }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, r * new Vector3(1f, 0f, 0f)), y = Vector3.Dot(d, r * new Vector3(0f, 1f, 0f)), z = Vector3.Dot(d, r * new Vector3(0f, 0f, 1f));
            float h = z * TanHalf;
            return new Vector3(0.5f + 0.5f * x / (h * aspect), 0.5f + 0.5f * y / h, z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position) {
            Transform t = transform;
            Quaternion r = t.rotation;
            float h = position.z * TanHalf;
            float x = (position.x - 0.5f) * 2f * h * aspect, y = (position.y - 0.5f) * 2f * h;
            return t.position + r * new Vector3(x, y, position.z);
        }
    }
}
