/*
 * Shows a popup whose image comes from the first card of a CardPack passed to UpdateView. Closing
 * frees memory, removes the view with id 949839141, dispatches the ClaimTrophy tutorial event,
 * clears MainHUDView's open-pack ceremony lock and asks TutorialView to check tickets.
 */
using UnityEngine;
using Evrivik.RCTM.Views;
using UnityEngine.SceneManagement;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using UnityEngine.UI;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.L10N;

public class TrophyUpgradePopupView : BaseView
{
    [SerializeField]
    private Image image;

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        base.TransitionIn(onInComplete);
    }

    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();
        UI_CloseView();
    }

    public override void UpdateView(System.Object data)
    {
        // Other payload types, empty packs and cards without an image leave the current sprite in
        // place.
        if (data != null && data is CardPack)
        {
            CardPack cardPack = (CardPack)data;

            if (image != null && cardPack != null && cardPack.GetCardsCount() > 0)
            {
                BaseCardData entityData = cardPack.GetCardsAt(0).entityData;
                if (entityData != null)
                {
                    Sprite sprite = entityData.GetImage();

                    if (sprite)
                    {
                        image.sprite = sprite;
                    }
                }
            }
        }
    }

    public void UI_CloseView()
    {
        // The ceremony lock is released only after the view removal and the tutorial event.
        MemoryCleaner.CleanMemory();
        ViewManager.Instance.RemoveView(949839141);

        EventSystem.Dispatch(TutorialEvent.Tutorial, "ClaimTrophy");
        MainHUDView.triggerOpenPackCeremonyLock = false;
        TutorialView.CheckOnEnoughTicket();
    }
}
