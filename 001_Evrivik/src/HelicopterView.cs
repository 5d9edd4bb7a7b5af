using System;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Heliport screen, opened by HeliportIconMarker in heliport mode. With the heliport free it opens the
/// build menu to pick the card to fetch (ParkEntityInfoView.UI_HeliportButtonClick sends the
/// helicopter); during a trip it shows the time left and offers the speed up; once the helicopter is
/// back the player claims the copies.
/// </summary>
public class HelicopterView : BaseView
{
    [SerializeField] private GameObject inProgressPanel = null;
    [SerializeField] private Text timerText = null;
    [SerializeField] private Text speedUpCostText = null;
    [SerializeField] private GameObject readyToClaimPanel = null;

    private float nextTime = 0;
    private Heliport.HeliportViewState? shownState;

    private static Heliport Heliport
    {
        get { return LandmarksManager.Instance.Heliport; }
    }

    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        base.TransitionIn(onInComplete);

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);
        ViewManager.Instance.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
        EventSystem.Dispatch(GameStateEvent.CleanUIGameState);

        speedUpCostText.text = LandmarkDatabase.HeliportData.costToSkip.ToString();
        Heliport.RefreshHeliportState();
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete)
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);
        EventSystem.Dispatch(GameStateEvent.QuitHeliportLandmarkState);
        base.TransitionOut(onOutComplete);
    }

    public override void OnBackButtonPressedCallBack()
    {
        base.OnBackButtonPressedCallBack();
        UI_CloseView();
    }

    /// <summary>
    /// The heliport hands its new state; the build menu's card/category switch needs nothing here.
    /// </summary>
    public override void UpdateView(object data)
    {
        if (data is Heliport.HeliportViewState)
        {
            RefreshState((Heliport.HeliportViewState)data);
        }
    }

    private void Update()
    {
        // A speed up (stopRefreshTimer) cuts the wait short; otherwise the time left is shown every
        // second, or every 30 seconds while an hour or more remains. Reading it moves a finished trip
        // to ReadyToClaim. A state the view doesn't show yet (a trip just sent, a trip over) is shown.
        if (Heliport.CurrentState == Heliport.HeliportViewState.InProgress && (Heliport.stopRefreshTimer || Time.time >= nextTime))
        {
            Heliport.stopRefreshTimer = false;
            TimeSpan? remaining = Heliport.GetHelicopterEndsIn();
            TimeSpan left = remaining.HasValue ? remaining.Value : TimeSpan.Zero;
            timerText.text = Localization.Instance.StringFormatSeconds(left.TotalSeconds);
            nextTime = Time.time + (left.TotalHours >= 1 ? 30f : 1f);
        }

        if (Heliport.CurrentState != shownState)
        {
            RefreshState(Heliport.CurrentState);
        }
    }

    public void UI_SpeedUp()
    {
        if (Heliport.CurrentState == Heliport.HeliportViewState.InProgress)
        {
            Heliport.SpeedUpTime();
        }
    }

    /// <summary>
    /// Claims the copies the helicopter brought: as many as the heliport data gives the card's rarity.
    /// </summary>
    public void UI_ClaimCard()
    {
        if (Heliport.CurrentState != Heliport.HeliportViewState.ReadyToClaim)
        {
            return;
        }

        BaseCardData card = CardDatabase.GetCardByIdentificationName(Heliport.CardIdentificationName);
        HeliportData data = LandmarkDatabase.HeliportData;
        int amount = 0;
        switch (card != null ? card.cardRarity : CardRarityEnum.None)
        {
            case CardRarityEnum.Common:
                amount = data.amountOfCommon;
                break;
            case CardRarityEnum.Rare:
                amount = data.amountOfRare;
                break;
            case CardRarityEnum.Epic:
                amount = data.amountOfEpic;
                break;
        }
        Heliport.ClaimCard(card, amount);
    }

    public void UI_CloseView()
    {
        ViewManager.Instance.RemoveView(ViewEnum.HelicopterView);
    }

    /// <summary>
    /// A free heliport shows the build menu to pick a card; a trip shows its panel instead.
    /// </summary>
    private void RefreshState(Heliport.HeliportViewState state)
    {
        shownState = state;
        inProgressPanel.SetActive(state == Heliport.HeliportViewState.InProgress);
        readyToClaimPanel.SetActive(state == Heliport.HeliportViewState.ReadyToClaim);

        if (state == Heliport.HeliportViewState.ReadyToUse)
        {
            ViewManager.Instance.AddView(ViewEnum.ParkEntitySelectionView);
        }
        else
        {
            ViewManager.Instance.RemoveView(ViewEnum.ParkEntityInfoView);
            ViewManager.Instance.RemoveView(ViewEnum.ParkEntitySelectionView);
        }
    }
}
