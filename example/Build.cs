// Small builder helpers for the example's scenes and prefabs: objects, components, blank art and a filler for blank references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Build
{
    // A new object under parent (or at the root), at the given local position.
    public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject();
        go.name = name;
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static GameObject Go(string name, GameObject parent, float x = 0, float y = 0, float z = 0)
    {
        return Go(name, parent == null ? null : parent.transform, x, y, z);
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    // A new child object carrying one component of type T.
    public static T Add<T>(string name, Transform parent, float x = 0, float y = 0, float z = 0) where T : Component
    {
        return Go(name, parent, x, y, z).AddComponent<T>();
    }

    // A child with a MeshRenderer drawing a blank material of the given shader (every renderer the scripts touch needs one).
    public static MeshRenderer Mesh(string name, Transform parent, string shader = "Diffuse", float x = 0, float y = 0, float z = 0, Material mat = null)
    {
        MeshRenderer r = Add<MeshRenderer>(name, parent, x, y, z);
        r.sharedMaterial = mat ?? Mat(name, shader);
        return r;
    }

    public static Material Mat(string name, string shader = "Diffuse")
    {
        Material m = new Material(Shader.Find(shader));
        m.name = name;
        return m;
    }

    // A mesh whose bounds have the given size, centred on the origin (a road tile's ground, a car body).
    public static UnityEngine.Mesh Box(string name, Vector3 size)
    {
        UnityEngine.Mesh mesh = new UnityEngine.Mesh();
        mesh.name = name;
        mesh.vertices = new[] { size * -0.5f, size * 0.5f };
        return mesh;
    }

    public static AudioClip Clip(string name, float seconds = 1f)
    {
        return AudioClip.Create(name, Mathf.Max(1, (int)(seconds * 22050)), 1, 22050, false, false);
    }

    public static Texture2D Tex(string name, int width = 4, int height = 4)
    {
        Texture2D t = new Texture2D(width, height);
        t.name = name;
        return t;
    }

    public static Sprite Sprite(string name)
    {
        Sprite s = UnityEngine.Sprite.Create(Tex(name), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    // Curve through (time, value) pairs.
    public static AnimationCurve Curve(params float[] tv)
    {
        Keyframe[] keys = new Keyframe[tv.Length / 2];
        for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(tv[2 * i], tv[2 * i + 1]);
        return new AnimationCurve(keys);
    }

    // A blank asset of an engine type (Sprite, AudioClip, Texture, Material, Shader, Mesh, ...), null for types it cannot make.
    public static Object Blank(Type t, string name)
    {
        if (t == typeof(Sprite)) return Sprite(name);
        if (t == typeof(AudioClip)) return Clip(name);
        if (t == typeof(Texture) || t == typeof(Texture2D)) return Tex(name);
        if (t == typeof(Material)) return Mat(name);
        if (t == typeof(Shader)) return Shader.Find(name);
        if (t == typeof(UnityEngine.Mesh)) return Box(name, Vector3.one);
        if (t.IsAbstract || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
        Object o = (Object)Activator.CreateInstance(t, true);
        o.name = name;
        return o;
    }

    // Fills the serialized fields of c that are still null as Unity's deserialization leaves them: empty arrays,
    // lists, strings and curves, new [Serializable] objects, and blank placeholders for engine objects and assets.
    // Placeholder objects go under holder (default: c's own object). References to game components stay null.
    public static T Fill<T>(T c, Transform holder = null) where T : Component
    {
        FillObject(c, holder != null ? holder : c.transform, 0);
        return c;
    }

    static readonly Assembly engine = typeof(GameObject).Assembly;

    static void FillObject(object o, Transform holder, int depth)
    {
        for (Type t = o.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField)))) continue;
                object v = f.GetValue(o);
                if (v is Object uo ? uo == null : v == null) {
                    v = Make(f.FieldType, f.Name, holder, depth);
                    if (v != null) f.SetValue(o, v);
                } else if (depth < 3 && IsData(f.FieldType)) FillObject(v, holder, depth + 1);
            }
    }

    static bool IsData(Type t)
    {
        return t.IsClass && !typeof(Object).IsAssignableFrom(t) && Attribute.IsDefined(t, typeof(SerializableAttribute)) && t.Assembly != engine && !typeof(IEnumerable).IsAssignableFrom(t);
    }

    static object Make(Type t, string name, Transform holder, int depth)
    {
        if (t == typeof(string)) return "";
        if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
        if (t == typeof(AnimationCurve)) return new AnimationCurve();
        if (t == typeof(GameObject)) return Go(name, holder);
        if (t == typeof(Transform)) return Go(name, holder).transform;
        if (typeof(Component).IsAssignableFrom(t)) {
            if (t.Assembly != engine) return null;
            Type c = t == typeof(Renderer) ? typeof(MeshRenderer) : t == typeof(Graphic) || t == typeof(MaskableGraphic) ? typeof(Image) : t;
            if (c.IsAbstract) return null;
            GameObject go = Go(name, holder);
            Component added = (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(c).Invoke(go, null);
            if (added is Renderer r) r.sharedMaterial = Mat(name);
            return added;
        }
        if (typeof(Object).IsAssignableFrom(t)) return Blank(t, name);
        if (IsData(t) && t.GetConstructor(Type.EmptyTypes) != null && depth < 3) {
            object d = Activator.CreateInstance(t);
            FillObject(d, holder, depth + 1);
            return d;
        }
        return null;
    }
}
