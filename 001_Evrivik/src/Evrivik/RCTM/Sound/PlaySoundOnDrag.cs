/*
 * Plays the list-scroll sound when a drag begins. The sound plays only if the drag direction
 * matches an axis the sibling ScrollRect allows, or for any drag when no ScrollRect exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Evrivik.RCTM.Sound
{
    public class PlaySoundOnDrag : MonoBehaviour, IBeginDragHandler
    {
        private ScrollRect scrollRect;

        void Start()
        {
            scrollRect = GetComponent<ScrollRect>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (scrollRect == null)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ListScroll);
                return;
            }

            // For example, delta (3, 5) on a vertical-only list counts as vertical. Equal x and y
            // magnitudes set neither flag, so no sound plays.
            bool horizontalScroll = scrollRect.horizontal && (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y));
            bool verticalScroll = scrollRect.vertical && (Mathf.Abs(eventData.delta.x) < Mathf.Abs(eventData.delta.y));

            if (horizontalScroll || verticalScroll)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ListScroll);
            }
        }
    }
}
