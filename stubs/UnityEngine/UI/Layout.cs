// Stand-in for the Unity engine (UnityEngine 4.6 API): ScrollRect, Shadow, LayoutElement (values kept; ScrollRect drags move its normalized position).
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
    // Normalized positions come from the content's rect against this rect (content a direct child, unscaled), as Unity
    // computes them; setting one moves the content. Drags move the content (clamped to its bounds); after a drag, inertia
    // decays the velocity with decelerationRate on unscaled time. Pointer deltas are taken as canvas units.
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        bool m_Dragging;
        Vector2 m_Velocity, m_DragMoved;
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(0, value); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }
        Rect View { get { RectTransform v = transform as RectTransform; return v != null ? v.rect : new Rect(0f, 0f, 0f, 0f); } }
        float ContentMin(int axis) { Rect r = content.rect; return axis == 0 ? content.localPosition.x + r.x : content.localPosition.y + r.y; }
        float Hidden(int axis) { Rect r = content.rect, v = View; return axis == 0 ? r.width - v.width : r.height - v.height; }
        float GetNormalized(int axis) {
            if (content == null) return 0f;
            float viewMin = axis == 0 ? View.x : View.y, hidden = Hidden(axis);
            if (hidden <= 0f) return viewMin > ContentMin(axis) ? 1f : 0f;
            return (viewMin - ContentMin(axis)) / hidden;
        }
        void SetNormalized(int axis, float value) {
            if (content == null) return;
            float viewMin = axis == 0 ? View.x : View.y;
            Shift(axis, viewMin - value * Hidden(axis) - ContentMin(axis));
        }
        void Shift(int axis, float d) {
            Vector3 p = content.localPosition;
            if (axis == 0) p.x += d; else p.y += d;
            content.localPosition = p;
        }
        // Moves the content by d, kept inside its scroll range; returns the distance actually moved.
        Vector2 Move(Vector2 d) {
            Vector2 moved = Vector2.zero;
            for (int axis = 0; axis < 2; axis++) {
                if (content == null || !(axis == 0 ? horizontal : vertical)) continue;
                float hidden = Mathf.Max(Hidden(axis), 0f), viewMin = axis == 0 ? View.x : View.y;
                float min = ContentMin(axis), target = Mathf.Clamp(min + (axis == 0 ? d.x : d.y), viewMin - hidden, viewMin);
                Shift(axis, target - min);
                if (axis == 0) moved.x = target - min; else moved.y = target - min;
            }
            return moved;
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
