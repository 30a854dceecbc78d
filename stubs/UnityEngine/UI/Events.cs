// Stand-in for the Unity engine (UnityEngine 4.6 API): UnityEvent and UnityAction (runtime listeners, invoked synchronously in order).
using System;
using System.Collections.Generic;
namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase {
        List<Delegate> m_Calls;
        internal List<Delegate> Calls { get { if (m_Calls == null) m_Calls = new List<Delegate>(); return m_Calls; } }
        protected void Add(Delegate d) { Calls.Add(d); }
        protected void Remove(Delegate d) { Calls.Remove(d); }
        public void RemoveAllListeners() { Calls.Clear(); }
        protected Delegate[] Snapshot() { return Calls.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (Delegate d in Snapshot()) ((UnityAction)d)(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0); }
    }
}
