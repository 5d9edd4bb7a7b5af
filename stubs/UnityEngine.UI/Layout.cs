// Stand-in for UnityEngine.UI's layout and effect components (layout groups, LayoutElement, ContentSizeFitter, Shadow, Outline): they keep their settings; a horizontal layout group lays its children out in a row; nothing else is laid out or drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        // Before each frame is drawn, as the canvas rebuilds its layout: the active child rects, left to right from the
        // padding, each as wide as its layout element's minimum width (else its own width), spacing between them.
        void LateUpdate()
        {
            if (!(transform is RectTransform rect)) return;
            float x = rect.rect.xMin + padding.left;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!(transform.GetChild(i) is RectTransform child) || !child.gameObject.activeSelf) continue;
                var element = child.GetComponent<LayoutElement>();
                if (element != null && element.ignoreLayout) continue;
                float width = element != null && element.minWidth >= 0 ? element.minWidth : child.rect.width;
                child.localPosition = new Vector3(x + width * child.pivot.x, child.localPosition.y, child.localPosition.z);
                x += width + spacing;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        int count = 2;

        public int constraintCount { get => count; set => count = Mathf.Max(1, value); }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }
}
