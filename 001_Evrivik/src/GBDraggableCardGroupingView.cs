using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>The grouping of draggable cards; whether it may show its play arrow is one setting for all of them (the tutorial turns it off).</summary>
    public class GBDraggableCardGroupingView : MonoBehaviour
    {
        public static bool CanDisplayPlayArrow = true;
    }
}
