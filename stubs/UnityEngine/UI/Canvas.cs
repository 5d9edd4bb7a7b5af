// Stand-in for the engine half of Unity UI (Canvas, CanvasRenderer, TextAnchor, TouchScreenKeyboardType): values are
// kept; a root canvas spans the screen so that UI positions are screen positions; nothing is drawn.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleLeft = 3, MiddleCenter, LowerLeft = 6, LowerCenter, LowerRight }
    public enum TouchScreenKeyboardType { Default, NumberPad = 4 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        internal void Awake()
        {
            if (transform.parent != null || !(transform is RectTransform rt)) return;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.zero; rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / scaleFactor, Screen.height / scaleFactor);
            rt.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
    }

    public sealed class CanvasRenderer : Component
    {
        float alpha = 1f;
        public void SetAlpha(float a) => alpha = a;
    }
}
