// Stand-in for UnityEngine.UI.ScrollRect: the scroll position as set (kept in step with its scrollbar) and drags moving it by the viewport's width; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        float horizontalPosition;
        // Serialized, so that a prefab's data file names them and a copy keeps its own.
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_HorizontalScrollbar;
        Scrollbar hBar { get { if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.owner = this; return m_HorizontalScrollbar; } set => m_HorizontalScrollbar = value; }

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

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
