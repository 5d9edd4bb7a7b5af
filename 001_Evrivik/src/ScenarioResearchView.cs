/*
 * A popup view with no content logic of its own. Opening it switches the HUD to info-only, clears
 * the park selection and thought bubbles, hides the daily special menu and enters the clean UI
 * game state. Closing it plays the close sound, brings the menu back and returns to the normal
 * game state.
 */
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using UnityEngine.UI;


public class ScenarioResearchView : BaseView
{
    public Sprite[] sprites;


    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        ViewManager.Instance.UpdateView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

        ParkManager.currentParkManager.UnselectCurrentParkEntity();
        PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();

        ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.EV_DailySpecialMenuView, null, false);

        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.CleanUIGameState, null);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
        base.TransitionIn(onInComplete);
    }


    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

        ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.EV_DailySpecialMenuView, null);

        EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState, null);
        base.TransitionOut(onOutComplete);
    }


    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();
        UI_CloseView();
    }


    /// <summary>
    /// Closes by removing the DailyEventGoals view id through the view manager; the base
    /// TransitionOut hook then restores the menu.
    /// </summary>
    public void UI_CloseView()
    {
        ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.DailyEventGoals, null, false);
    }
}
