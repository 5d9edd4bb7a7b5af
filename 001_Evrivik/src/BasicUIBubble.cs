/*
 * Toggles a HUD bubble between open and closed on each press and plays the popup open or close
 * sound. Closing reports false to the parent HUD button. Opening clears the park's current
 * selection, but only when the in-game view is active, outside the park hub and outside any
 * tutorial sequence.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

public class BasicUIBubble : MonoBehaviour
{
    protected const float updateTimeDelta = 1;

    public MainHUDBubbleButton parentHUDButton;
    protected bool isOpen = false;

    public virtual void Initialize()
    {
    }
    
    public void BubblePressed()
    {
        if (isOpen)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
            parentHUDButton.BubbleButtonPressed(false);
        }
        else
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);

            if (!SystemManager.IsInParkHub() && !TutorialManager.Instance.IsInSequence && ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.InGame))
            {
                ParkManager.currentParkManager.UnselectCurrentParkEntity();
            }
        }

        // Flipped after the branch, so the branch above sees the state from before this press.
        isOpen = !isOpen;
    }

    public virtual void UI_BubblePressed()
    {
        BubblePressed();
    }

}
