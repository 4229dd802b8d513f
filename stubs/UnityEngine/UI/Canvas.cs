// Stand-in for UnityEngine.RectTransform, Canvas and GUI (Unity UI, namespace UnityEngine): layout state only, nothing is drawn.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        // The anchor reference point is the parent's origin, so the anchored position is the local position.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return localPosition; }
            set { localPosition = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public bool pixelPerfect;
    }

    public static class GUI
    {
        /// <summary>
        /// Draws nothing here, unlike Unity's GUI.Label, which draws the text during OnGUI.
        /// </summary>
        public static void Label(Rect position, string text)
        {
        }
    }
}
