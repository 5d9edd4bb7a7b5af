// Stand-in for UnityEngine.RectTransform: anchors, pivot, size and anchored position laid out against the parent's rect.

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), ap;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);   // a prefab data file's "RectTransform": {"m_SizeDelta": ...}
        float z;

        Rect ParentRect => parentT is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorRef
        {
            get
            {
                var r = ParentRect;
                return new Vector2(r.x + r.width * (amin.x + (amax.x - amin.x) * piv.x), r.y + r.height * (amin.y + (amax.y - amin.y) * piv.y));
            }
        }
        internal override Vector3 LocalPos
        {
            get { var a = AnchorRef; return new Vector3(a.x + ap.x, a.y + ap.y, z); }
            set { var a = AnchorRef; ap = new Vector2(value.x - a.x, value.y - a.y); z = value.z; }
        }
        internal override void CopyFrom(Transform o)
        {
            base.CopyFrom(o);
            if (o is RectTransform r) { amin = r.amin; amax = r.amax; piv = r.piv; m_SizeDelta = r.m_SizeDelta; ap = r.ap; z = r.z; }
        }

        public Vector2 anchorMin { get => amin; set => amin = value; }
        public Vector2 anchorMax { get => amax; set => amax = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => ap; set => ap = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(ap.x, ap.y, z); set { ap = value; z = value.z; } }
        public Vector2 offsetMin
        {
            get => ap - Vector2.Scale(m_SizeDelta, piv);
            set { var d = value - offsetMin; m_SizeDelta -= d; ap += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get => ap + Vector2.Scale(m_SizeDelta, Vector2.one - piv);
            set { var d = value - offsetMax; m_SizeDelta += d; ap += Vector2.Scale(d, piv); }
        }
        public Rect rect
        {
            get
            {
                var p = ParentRect.size;
                var s = new Vector2(p.x * (amax.x - amin.x) + m_SizeDelta.x, p.y * (amax.y - amin.y) + m_SizeDelta.y);
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            int i = (int)axis;
            var p = ParentRect.size;
            var s = m_SizeDelta;
            s[i] = value - p[i] * (amax[i] - amin[i]);
            sizeDelta = s;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null) return false;
            var s = rect.lossyScale;
            if (s.x == 0 || s.y == 0 || s.z == 0) return false;   // scaled to nothing on an axis, the rect holds no point
            // The screen point is set at the rect's own depth and taken into local space, with no
            // ray cast through a camera as Unity does, so a rect tilted away from the screen is
            // tested differently from Unity.
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return rect.rect.Contains((Vector2)local);
        }
    }
}
