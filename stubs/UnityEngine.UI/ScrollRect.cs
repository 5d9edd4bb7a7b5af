// Stand-in for UnityEngine.UI.ScrollRect: the scroll position as set (kept in step with its scrollbar) and drags moving it by the viewport's width; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        float horizontalPosition;
        Scrollbar hBar;

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public RectTransform viewport { get; set; }

        public Scrollbar horizontalScrollbar
        {
            get => hBar;
            set
            {
                if (hBar != null) hBar.owner = null;
                hBar = value;
                if (hBar != null) { hBar.owner = this; hBar.Show(horizontalPosition); }
            }
        }

        public float horizontalNormalizedPosition
        {
            get => horizontalPosition;
            set
            {
                horizontalPosition = value;
                if (hBar != null) hBar.Show(value);
            }
        }

        internal void FollowScrollbar(Scrollbar bar, float value)
        {
            if (bar == hBar) horizontalPosition = value;
        }

        // Reached through SendMessage by views that pass their drags on.
        public void OnBeginDrag(PointerEventData eventData) { }

        public void OnDrag(PointerEventData eventData)
        {
            if (!horizontal || viewport == null || eventData == null) return;
            float width = viewport.rect.width;
            if (width > 0f) horizontalNormalizedPosition = Mathf.Clamp01(horizontalPosition - eventData.delta.x / width);
        }

        public void OnEndDrag(PointerEventData eventData) { }
    }
}
