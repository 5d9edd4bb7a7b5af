using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>How a HUD button group is asked to show (the tutorial only hides them fully).</summary>
    public enum ScreenButtonState
    {
        FullHide,
    }

    /// <summary>Hides the HUD's button groups on request (the tutorial clears the screen with it).</summary>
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
