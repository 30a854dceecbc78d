// Stand-in for the Unity engine (UnityEngine 4.6 API): legacy Animation (clip time and animation events, nothing animated), Animator.
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine {
    public sealed class AnimationEvent {
        public float time { get; set; }
        public string functionName { get; set; }
        public float floatParameter { get; set; }
    }

    public sealed class AnimationClip : Object {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public float length { get; set; }
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
        public AnimationEvent[] events { get { return m_Events.ToArray(); } }
    }

    [System.Serializable]
    public sealed class AnimationState {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
    }

    // Plays one state at a time on scaled time (ticked by a hidden AnimationPlayer script added on the first Play); events
    // of the clip fire when its time passes them, sent to the MonoBehaviours on this object (as Unity's SendMessage, with
    // the event's floatParameter to a method that takes a float); the clip stops at its end.
    public sealed class Animation : Behaviour {
        List<AnimationState> m_States;
        List<AnimationState> States { get { if (m_States == null) m_States = new List<AnimationState>(); return m_States; } }
        public void AddClip(AnimationClip clip, string newName) {
            AnimationState s = this[newName];
            if (s == null) { s = new AnimationState(); s.name = newName; States.Add(s); }
            s.clip = clip;
        }
        public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }
        public bool Play(string animation) {
            AnimationState s = this[animation];
            if (s == null) return false;
            foreach (AnimationState o in States) o.enabled = false;
            s.enabled = true; s.time = 0f;
            AnimationPlayer p = GetComponent<AnimationPlayer>();
            if (p == null) p = gameObject.AddComponent<AnimationPlayer>();
            p.anim = this;
            return true;
        }
        public void Stop() { foreach (AnimationState o in States) { o.enabled = false; o.time = 0f; } }

        internal void Tick() {
            AnimationState s = States.Find(o => o.enabled);
            if (s == null || s.clip == null) return;
            float from = s.time, to = from + Time.deltaTime;
            s.time = to;
            foreach (AnimationEvent e in s.clip.events) {
                if (!s.enabled || this == null) return;
                if (e.time >= from && (e.time < to || to >= s.length)) Send(e);
            }
            if (!s.enabled || this == null) return;
            if (to >= s.length) { s.enabled = false; s.time = 0f; }
        }
        void Send(AnimationEvent e) {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>()) {
                if (b.gameObject != gameObject) continue;
                MethodInfo m = b.GetType().GetMethod(e.functionName, flags, null, System.Type.EmptyTypes, null);
                if (m != null) m.Invoke(b, null);
                else if ((m = b.GetType().GetMethod(e.functionName, flags, null, new[] { typeof(float) }, null)) != null) m.Invoke(b, new object[] { e.floatParameter });
            }
        }
    }

    internal sealed class AnimationPlayer : MonoBehaviour {
        public Animation anim;
        void Update() { if (anim != null && anim.enabled) anim.Tick(); }
    }

    public sealed class Animator : Behaviour {
        string m_State;
        public void Play(string stateName) { m_State = stateName; }
    }
}
