// Stand-in for the Unity engine (UnityEngine 4.6 API): AnimationCurve and Keyframe (evaluated linearly between keys, clamped outside).
using System;
namespace UnityEngine {
    public struct Keyframe {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve {
        Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys {
            get { return m_Keys == null ? new Keyframe[0] : (Keyframe[])m_Keys.Clone(); }
            set { m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(m_Keys, (p, q) => p.time.CompareTo(q.time)); }
        }
        public int length { get { return m_Keys == null ? 0 : m_Keys.Length; } }
        public float Evaluate(float time) {
            if (length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            for (int i = 1; i < m_Keys.Length; i++) {
                if (time <= m_Keys[i].time) {
                    Keyframe p = m_Keys[i - 1], q = m_Keys[i];
                    float span = q.time - p.time;
                    return span <= 0f ? q.value : p.value + (q.value - p.value) * (time - p.time) / span;
                }
            }
            return m_Keys[m_Keys.Length - 1].value;
        }
    }
}
