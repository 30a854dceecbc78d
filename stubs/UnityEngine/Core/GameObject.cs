// Stand-in for the Unity engine (UnityEngine 4.6 API): GameObject (components, active flags, tag, layer).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true, isAsset, dontDestroyOnLoad;
        internal int order;
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws a
        /// UnityException when the tag is not defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components) : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0) {
            if (components != null) foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect) {
            this.name = name; tag = "Untagged";
            Engine.Register(this);
            Engine.NewComponent(this, rect ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy {
            get { for (Transform t = transform; (object)t != null; t = t.m_Parent) if (!t.m_GameObject.m_Active) return false; return true; }
        }
        public void SetActive(bool value) {
            if (m_Active == value) return;
            m_Active = value;
            Engine.RefreshTree(transform);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) {
            // Only the first type named by each RequireComponent is added in this stub, unlike
            // Unity, which also adds the second and third types that the attribute can name.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (type == typeof(RectTransform) || type == typeof(Transform)) {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWithRect();
                return transform;
            }
            Component c = Engine.NewComponent(this, type);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null) Engine.Refresh(mb);
            return c;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            List<Component> list = new List<Component>();
            Collect(transform, type, includeInactive, list);
            return list.ToArray();
        }
        static void Collect(Transform t, Type type, bool includeInactive, List<Component> list) {
            if (!includeInactive && !t.m_GameObject.activeInHierarchy) return;
            foreach (Component c in t.m_GameObject.components) if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            foreach (Transform ch in t.children) Collect(ch, type, includeInactive, list);
        }
        static T[] Cast<T>(Component[] a) { T[] r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i]; return r; }

        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
}
