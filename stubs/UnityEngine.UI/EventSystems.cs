// Stand-in for UnityEngine.EventSystems: the event system (current, raycasts that hit the graphics of the canvases under the
// pointer, topmost first), event data and handler interfaces.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // The first enabled event system is the current one.
        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;

        void OnEnable()
        {
            if (!enabledSystems.Contains(this)) enabledSystems.Add(this);
        }

        void OnDisable() => enabledSystems.Remove(this);

        // The raycast targets of the canvases whose rects hold the pointer, the last drawn (the later in the hierarchy) first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(FindObjectsOfType<Graphic>()
                .Where(g => g.raycastTarget && g.isActiveAndEnabled && g.GetComponentInParent<Canvas>() != null
                    && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position))
                .OrderByDescending(g => DrawOrder(g.transform), Comparer<int[]>.Create(Compare))
                .Select(g => new RaycastResult { gameObject = g.gameObject }));
        }

        static int[] DrawOrder(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path.ToArray();
        }

        /// <summary>
        /// Lexicographic order of sibling-index paths, a prefix first: [0,2] after [0,1,5], [0,1]
        /// before [0,1,5]; Unity sorts by sorting layer, order and depth instead.
        /// </summary>
        static int Compare(int[] a, int[] b)
        {
            for (int i = 0; i < a.Length && i < b.Length; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Length.CompareTo(b.Length);
        }
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// Drops the event system, which Unity keeps for the data's input module and selection.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
}
