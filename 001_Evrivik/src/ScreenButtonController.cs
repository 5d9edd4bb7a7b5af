using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>How a HUD button group is asked to show: on screen, or fully hidden.</summary>
    public enum ScreenButtonState
    {
        Shown,
        FullHide,
    }

    /// <summary>Shows or hides the HUD's button groups on request (the tutorial clears the screen with it).</summary>
    public class ScreenButtonController : MonoBehaviour
    {
        public void RequestScreenButtonState(Component buttonView, ScreenButtonState state)
        {
            if (buttonView != null)
            {
                buttonView.gameObject.SetActive(state != ScreenButtonState.FullHide);
            }
        }
    }
}
