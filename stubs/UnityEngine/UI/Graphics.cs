// Stand-in for the Unity engine (UnityEngine 4.6 API): UI graphics (Graphic, Text, Image, RawImage), UIVertex, CanvasGroup; values kept, nothing drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;
namespace UnityEngine {
    public struct UIVertex { }

    public sealed class CanvasGroup : Component {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI {
    public class Graphic : UIBehaviour {
        static Material s_DefaultMaterial;
        public static Material defaultGraphicMaterial {
            get { if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default")); return s_DefaultMaterial; }
        }
        Material m_Material;
        public Color color { get; set; } = Color.white;
        // Unset (or set to null) it answers the shared default UI material, as Unity does.
        public virtual Material material { get { return m_Material != null ? m_Material : defaultGraphicMaterial; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        protected virtual void OnFillVBO(List<UIVertex> vbo) { }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic {
        string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic {
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        // Sizes the rect to the sprite's pixel size, as Unity does (no-op without a sprite).
        public void SetNativeSize() {
            RectTransform rt = rectTransform;
            if (sprite == null || rt == null) return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic {
        public Texture texture { get; set; }
    }
}
