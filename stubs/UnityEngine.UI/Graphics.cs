// Stand-in for UnityEngine.UI's graphics (Graphic, Image, RawImage, Text): they keep what is set on them; nothing is drawn;
// a blank placeholder's graphics (a part that isn't here) are no raycast targets.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        [SerializeField] bool m_RaycastTarget = true;   // a prefab data file's "m_RaycastTarget": false; a blank placeholder's: false
        protected Graphic() { m_RaycastTarget = gameObject == null || !gameObject.blank; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // Nothing is drawn, so the fade lands on its end value at once.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        string value = "";

        public string text { get => value; set => this.value = value ?? ""; }
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
    }
}
