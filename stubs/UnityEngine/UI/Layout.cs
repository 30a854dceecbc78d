// Stand-in for the Unity engine (UnityEngine 4.6 API): ScrollRect, Shadow, LayoutElement (values kept; ScrollRect drags move its normalized position).
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
    // The normalized position is kept as state; setting it also shifts content.anchoredPosition over the scrollable
    // width (content wider than this rect, left-aligned at 0). Drags move it; after a drag, inertia decays the velocity
    // with decelerationRate on unscaled time, clamped to 0..1. Pointer deltas are taken as canvas units.
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        float m_H, m_V;
        bool m_Dragging;
        Vector2 m_Velocity, m_DragMoved;
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        float Hidden(int axis) {
            RectTransform view = transform as RectTransform;
            if (content == null || view == null) return 0f;
            return axis == 0 ? content.rect.width - view.rect.width : content.rect.height - view.rect.height;
        }
        public float horizontalNormalizedPosition { get { return m_H; } set { m_H = value; Place(); } }
        public float verticalNormalizedPosition { get { return m_V; } set { m_V = value; Place(); } }
        void Place() {
            if (content == null) return;
            float hx = Mathf.Max(Hidden(0), 0f), hy = Mathf.Max(Hidden(1), 0f);
            content.anchoredPosition = new Vector2(-m_H * hx, -m_V * hy);
        }
        // Moves the content by d units; returns the units actually moved.
        Vector2 Move(Vector2 d) {
            float hx = Hidden(0), hy = Hidden(1);
            float oh = m_H, ov = m_V;
            if (horizontal && hx > 0f) m_H = Mathf.Clamp01(m_H - d.x / hx);
            if (vertical && hy > 0f) m_V = Mathf.Clamp01(m_V - d.y / hy);
            Place();
            return new Vector2((oh - m_H) * Mathf.Max(hx, 0f), (ov - m_V) * Mathf.Max(hy, 0f));
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { m_Dragging = true; m_Velocity = Vector2.zero; }
        public virtual void OnDrag(PointerEventData eventData) { m_DragMoved += Move(eventData.delta); }
        public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }
        protected virtual void LateUpdate() {
            float dt = Time.unscaledDeltaTime;
            if (dt <= 0f) return;
            if (m_Dragging) {
                m_Velocity = Vector2.Lerp(m_Velocity, m_DragMoved / dt, dt * 10f);
            } else if (inertia && m_Velocity.sqrMagnitude > 0f) {
                m_Velocity = m_Velocity * Mathf.Pow(decelerationRate, dt);
                if (m_Velocity.sqrMagnitude < 1f) m_Velocity = Vector2.zero;
                Move(m_Velocity * dt);
            } else {
                m_Velocity = Vector2.zero;
            }
            m_DragMoved = Vector2.zero;
        }
    }

    public class Shadow : UIBehaviour {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class LayoutElement : UIBehaviour {
        public float preferredWidth { get; set; } = -1f;
    }
}
