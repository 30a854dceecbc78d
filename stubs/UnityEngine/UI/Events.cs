// Stand-in for the Unity engine (UnityEngine 4.6 API): UnityEvent<T0> and UnityAction<T0> (runtime listeners, invoked synchronously in order).
using System;
using System.Collections.Generic;
namespace UnityEngine.Events {
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEvent<T0> {
        List<UnityAction<T0>> m_Calls;
        List<UnityAction<T0>> Calls { get { if (m_Calls == null) m_Calls = new List<UnityAction<T0>>(); return m_Calls; } }
        public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls.ToArray()) call(arg0); }
    }
}
