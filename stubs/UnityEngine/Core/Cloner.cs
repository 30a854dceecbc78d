// Stand-in for the Unity engine (UnityEngine 4.6 API): Instantiate and serialized-field semantics (copy, remap, default values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    internal static class Cloner {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Instantiate(Object original) {
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if ((object)srcComp != null) srcGo = srcComp.gameObject;
            if ((object)srcGo == null) {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (FieldInfo f in Fields(original.GetType())) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> created = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(srcGo.transform, null, map, created);
            foreach (KeyValuePair<Component, Component> p in created) { CopyFields(p.Key, p.Value, map); InitSerialized(p.Value); }
            clone.name = srcGo.name + "(Clone)";
            clone.transform.localPosition = srcGo.transform.position;
            clone.transform.localRotation = srcGo.transform.rotation;
            Engine.RefreshTree(clone.transform);
            return (object)srcComp != null ? map[srcComp] : clone;
        }
        static GameObject CloneTree(Transform src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> created) {
            GameObject sg = src.gameObject;
            GameObject g = new GameObject(sg.name, src is RectTransform);
            g.m_Active = sg.m_Active; g.tag = sg.tag; g.isStatic = sg.isStatic;
            g.transform.CopyFrom(src);
            if ((object)parent != null) { g.transform.m_Parent = parent; parent.children.Add(g.transform); }
            map[sg] = g; map[src] = g.transform;
            foreach (Component c in sg.components) {
                if (c is Transform || c.destroyed) continue;
                Component nc = Engine.NewComponent(g, c.GetType());
                map[c] = nc; created.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform ch in src.children) CloneTree(ch, g.transform, map, created);
            return g;
        }

        // Fields copied by Instantiate: for game scripts what Unity serializes (public or [SerializeField], not [NonSerialized]);
        // for engine components (UnityEngine assembly) their whole state except [NonSerialized] and the engine's own bookkeeping.
        static List<FieldInfo> Fields(Type type) {
            List<FieldInfo> list;
            if (fieldCache.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(All)) {
                    if (f.IsLiteral || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) list.Add(f);
                }
            }
            if (type.IsSubclassOf(typeof(Behaviour))) list.Add(typeof(Behaviour).GetField("m_Enabled", All));
            fieldCache[type] = list;
            return list;
        }
        static bool Serializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return !t.IsAbstract && !t.IsInterface && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && t != typeof(object);
        }
        static bool DeepCopied(Type t) { return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && (t.IsValueType || !typeof(Object).IsAssignableFrom(t)) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsArray; }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
            foreach (FieldInfo f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            Object o = v as Object;
            if ((object)o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            if (v is Delegate) return v;
            if (depth > 7) return null;
            Type t = v.GetType();
            if (t.IsArray) {
                Array a = (Array)v, r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList l = (IList)v, r = (IList)Activator.CreateInstance(t);
                foreach (object e in l) r.Add(CopyValue(e, map, depth + 1));
                return r;
            }
            if (!DeepCopied(t)) return v;
            object copy = New(t);
            for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(All))
                    if (!f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
            return copy;
        }
        static object New(Type t) {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // After a scene or prefab load Unity leaves no serialized string, array, List or [Serializable] class field of a script null.
        internal static void InitSerialized(object target) { InitSerialized(target, 0); }
        static void InitSerialized(object target, int depth) {
            Type type = target.GetType();
            if (type.Assembly == typeof(Object).Assembly || depth > 7) return;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(All)) {
                    if (f.IsLiteral || f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    Type ft = f.FieldType;
                    if (!Serializable(ft) || typeof(Object).IsAssignableFrom(ft) || ft.IsPrimitive || ft.IsEnum) continue;
                    object v = f.GetValue(target);
                    if (v == null) {
                        if (ft == typeof(string)) v = "";
                        else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (ft.IsGenericType) v = Activator.CreateInstance(ft);
                        else if (!ft.IsValueType && (DeepCopied(ft) || (ft.Assembly == typeof(Object).Assembly && ft.GetConstructor(Type.EmptyTypes) != null))) v = New(ft);
                        else continue;
                        f.SetValue(target, v);
                    }
                    if (DeepCopied(ft)) {
                        InitSerialized(v, depth + 1);
                        if (ft.IsValueType) f.SetValue(target, v);
                    } else if (v is IList) {
                        foreach (object e in (IList)v) if (e != null && DeepCopied(e.GetType()) && !e.GetType().IsValueType) InitSerialized(e, depth + 1);
                    }
                }
        }
    }
}
