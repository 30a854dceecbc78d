using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The child at a path of names below a GameObject, e.g. Image(go, "mask", "avatar"), or one of its
/// UI components.
/// </summary>
public static class GetChild
{
    public static GameObject Object(GameObject parent, params string[] names) {
        Transform child = parent.transform;
        foreach (string name in names) {
            child = child.Find(name);
        }
        return child.gameObject;
    }

    public static Image Image(GameObject parent, params string[] names) {
        return Object(parent, names).GetComponent<Image>();
    }

    public static Text Text(GameObject parent, params string[] names) {
        return Object(parent, names).GetComponent<Text>();
    }

    public static RawImage RawImage(GameObject parent, params string[] names) {
        return Object(parent, names).GetComponent<RawImage>();
    }
}
