// Stand-in for the Unity engine (UnityEngine 4.6 API): Object (names, fake null, Destroy, Instantiate, FindObjectOfType).
using System;

namespace UnityEngine {
    public class Object {
        static int nextId;
        internal readonly int id = ++nextId;
        internal bool destroyed;
        string m_Name = "";

        public string name {
            get { Component c = this as Component; return (object)c != null && (object)c.m_GameObject != null ? c.m_GameObject.name : m_Name; }
            set { Component c = this as Component; if ((object)c != null && (object)c.m_GameObject != null) c.m_GameObject.name = value; else m_Name = value; }
        }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { Object o = other as Object; return (other == null || o != null) && this == o; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object a, Object b) {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static void Destroy(Object obj) { if ((object)obj != null) Engine.QueueDestroy(obj); }
        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject; Component c = target as Component;
            if ((object)c != null) go = c.gameObject;
            if ((object)go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original) {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Instantiate(original);
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) {
            foreach (Object o in Engine.FindAll(type)) return o;
            return null;
        }
    }
}
