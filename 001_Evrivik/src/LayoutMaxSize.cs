using UnityEngine;

namespace Carbon.UI
{
    /// <summary>
    /// Keeps a UI element no larger than a maximum width and height (0: no limit). The size is worked out
    /// when the component is enabled, so turning it off and on again recomputes it.
    /// </summary>
    public class LayoutMaxSize : MonoBehaviour
    {
        [SerializeField]
        private float maxWidth;
        [SerializeField]
        private float maxHeight;

        private void OnEnable()
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            if (rectTransform == null)
            {
                return;
            }
            Vector2 size = rectTransform.sizeDelta;
            if (maxWidth > 0f && size.x > maxWidth)
            {
                size.x = maxWidth;
            }
            if (maxHeight > 0f && size.y > maxHeight)
            {
                size.y = maxHeight;
            }
            rectTransform.sizeDelta = size;
        }
    }
}
