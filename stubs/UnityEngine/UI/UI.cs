// Stand-in for UnityEngine.UI (Unity UI): graphics, selectables and layout kept as plain state; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultGraphicMaterial;

        public Color color = Color.white;
        [SerializeField] Material m_Material;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null)
                {
                    s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual void SetAllDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f) };
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        public Graphic targetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        // As Unity's automatic navigation: of the other active selectables ahead in the direction, the one with the most
        // distance along it for its squared distance, so the nearest and most straight ahead.
        public Selectable FindSelectable(Vector3 dir)
        {
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (Selectable selectable in FindObjectsOfType<Selectable>())
            {
                Vector3 toSelectable = selectable.transform.position - transform.position;
                float dot = Vector3.Dot(dir.normalized, toSelectable);
                if (selectable != this && selectable.isActiveAndEnabled && dot > 0f && dot / toSelectable.sqrMagnitude > bestScore)
                {
                    best = selectable;
                    bestScore = dot / toSelectable.sqrMagnitude;
                }
            }
            return best;
        }
    }

    // Submitted to (the UI submit action while it is selected, or a mouse click over it), it invokes onClick.
    public class Button : Selectable, ISubmitHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            m_OnClick.Invoke();
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float scaleFactor = 1f;
    }

    public static class LayoutRebuilder
    {
        // Layout is not computed, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
