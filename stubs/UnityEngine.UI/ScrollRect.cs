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

        // A blank placeholder's scroll view holds its scrollbar (a blank placeholder too), as the prefab would.
        public Scrollbar horizontalScrollbar
        {
            get
            {
                if (hBar == null && gameObject != null && gameObject.blank)
                {
                    var g = new GameObject("Scrollbar Horizontal", gameObject.isAsset) { blank = true };
                    g.transform.SetParent(transform, false);
                    horizontalScrollbar = g.AddComponent<Scrollbar>();
                }
                return hBar;
            }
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
