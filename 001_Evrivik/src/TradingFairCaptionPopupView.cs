/*
 * Shows the trading fair caption popup with open and close sounds. If the build menu is active
 * when the popup opens, its view is kept and told it lost focus, and it gets focus back when the
 * popup transitions out.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;

public class TradingFairCaptionPopupView : BaseView
{
    private ParkEntitySelectionView buildMenuView;

    public TradingFairCaptionPopupView()
    { }

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);

        if (ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.PARK_ENTITY_MENU))
        {
            buildMenuView = ViewManager.Instance.GetActiveView<ParkEntitySelectionView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.PARK_ENTITY_MENU);

            if (buildMenuView != null)
            {
                buildMenuView.ViewLostFocus();
            }
        }

        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

        // Focus returns after the base transition-out call, using the reference kept from
        // TransitionIn.
        base.TransitionOut(onOutComplete);

        if (buildMenuView != null)
        {
            buildMenuView.ViewGainedFocus();
        }
    }

    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();

        // Back closes the popup through the view manager, the same way as the close button.
        UI_ClosePopup();
    }

    public void UI_ClosePopup()
    {
        ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MODULE_TRADING_FAIR_CAPTION_POPUP, null);
    }
}
