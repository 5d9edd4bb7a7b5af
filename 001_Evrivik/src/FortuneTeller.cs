/*
 * Runs a memory-matching game over a fixed set of cards. Each round picks distinct art, puts each
 * piece on two shuffled cards, and deals them with an animation before unlocking taps. Cards
 * report taps through the MiniGamesEvents event channel; OnCardTapped pairs consecutive taps. A
 * match runs OnCardTappedEven, which highlights and removes both cards and adds score. A mismatch
 * locks every card until OnCardTappedNotEven flips the pair face down. When every pair of the
 * round is matched, a new round is dealt while the minigame is still in progress.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FortuneTeller : MonoBehaviour, IEventObserver
{
    private const float ScaleCardDuration = 0.5f;

    [SerializeField]
    private FortuneTellerCardObject[] cards = null;
    [SerializeField]
    private Image cardDistribution = null;
    [SerializeField]
    private Transform emptySpot = null;

    private static readonly string IconsFolder = "Items/ItemImages/";
    private static readonly WaitForSeconds HighlightCardDuration = new WaitForSeconds(0.25f);
    private static readonly WaitForSeconds ShowCardsTimeWait = new WaitForSeconds(1f);

    private FortuneTellerGameplayData gameplayData = null;
    /// <summary>
    /// First face-up card of a pending pair, or null when none is waiting.
    /// </summary>
    private FortuneTellerCardObject previousTappedCards = null;
    /// <summary>
    /// artIndexes holds the distinct art picked this round, one entry per pair, so its Count is the
    /// number of pairs to find. selectedIndexes holds two entries per pair, shuffled, and entry i
    /// is card i's art.
    /// </summary>
    private List<int> artIndexes = new List<int>();
    private List<int> selectedIndexes = new List<int>();
    private bool cardsAreCleared = false;
    private int evenCardsCount = 0;
    private int artCount = 0;
    private float distributionDuration = 0f;
    private WaitForSeconds distributionTimeWait;

    private void Start()
    {
        // Multi-touch stays off while this object exists and is restored in OnDestroy.
        InputSystem.MultiTouchEnabled = false;
        gameplayData = MiniGamesDatabase.GetFortuneTellerGameplayData;
        artCount = MiniGamesDatabase.GetFortuneTellerArtPoolCount();
        // For example, a distributionDuration of 2 over 8 cards gives 0.25 s per card; the 0.1 s
        // fallback avoids dividing by zero when there are no cards.
        distributionDuration = cards.Length > 0 ? gameplayData.distributionDuration / cards.Length : 0.1f;
        distributionTimeWait = new WaitForSeconds(distributionDuration);
        InitializeCards();
    }

    private void OnDestroy()
    {
        InputSystem.MultiTouchEnabled = true;
    }

    private void OnEnable()
    {
        // Taps are only received while the component is enabled.
        EventSystem.Register(this, typeof(MiniGamesEvents));
    }

    private void OnDisable()
    {
        EventSystem.Unregister(this, typeof(MiniGamesEvents));
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        switch (gameEvent)
        {
            case MiniGamesEvents eventEnum:
                switch (eventEnum)
                {
                    case MiniGamesEvents.OnFortuneTellerCardTapped:
                        // Other events, and payloads that are not cards, are ignored.
                        if (data is FortuneTellerCardObject)
                        {
                            OnCardTapped((FortuneTellerCardObject)data);
                        }

                        break;
                }

                break;
        }
    }

    private void InitializeCards()
    {
        ResetCards();
        evenCardsCount = 0;
        artIndexes.Clear();
        selectedIndexes.Clear();
        int index = 0;

        // Add even art indexes
        for (int i = 0, j = cards.Length / 2; i < j; i++)
        {
            index = GetRandomArt();
            selectedIndexes.Add(index);
            selectedIndexes.Add(index);
        }

        selectedIndexes.Shuffle();

        // Set icons on cards
        var iconName = String.Empty;
        Sprite sprite = null;
        for (int i = 0, j = cards.Length; i < j; i++)
        {
            iconName = MiniGamesDatabase.GetFortuneTellerArtPoolData(selectedIndexes[i]);
            // Resources.Load gives null if the path is missing, and SetIconSprite then falls back
            // to the card's default sprite.
            sprite = Resources.Load<Sprite>(IconsFolder + iconName);
            cards[i].SetIconSprite(sprite, selectedIndexes[i]);
        }

        CoroutineRunner.RunCoroutine(CardsDistribution());
    }

    private IEnumerator CardsDistribution()
    {
        yield return new WaitForEndOfFrame();
        foreach (var card in cards)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.FortuneTellerDeal, 1f);
            // The dealing image flies from the empty spot to each card over distributionDuration,
            // is visible only during the flight, and then jumps back. The loop waits the same time
            // before revealing the card's back, so each card appears as its flight lands. Tapping
            // is unlocked only after the last card.
            cardDistribution.transform.DOLocalMove(card.transform.localPosition, distributionDuration)
                .OnStart(() => cardDistribution.enabled = true)
                .OnComplete(() =>
                {
                    cardDistribution.enabled = false;
                    cardDistribution.transform.localPosition = emptySpot.localPosition;
                });
            yield return distributionTimeWait;
            card.SetCardEnabled(true);
        }

        SetCardsTappable(true);
    }

    private void ResetCards()
    {
        cardDistribution.enabled = false;
        cardDistribution.transform.localPosition = emptySpot.localPosition;
        foreach (var card in cards)
        {
            card.SetCardEnabled(false);
            card.SetIsTappable(false);
        }
    }

    private int GetRandomArt()
    {
        // Rejection sampling: the draw is repeated until it is not already in artIndexes. This
        // needs artCount to exceed the number already picked, or the loop cannot end.
        int random = -1;
        while (random < 0)
        {
            random = RandomNumberGenerator.Instance.Range(0, artCount);
            foreach (var i in artIndexes)
            {
                if (random == i)
                {
                    random = -1;
                    break;
                }
            }
        }

        artIndexes.Add(random);

        return random;
    }

    private void OnCardTapped(FortuneTellerCardObject tappedCard)
    {
        if (previousTappedCards != null)
        {
            // Cards match by art index, not by object, so both cards of a pair compare equal.
            if (previousTappedCards.Index == tappedCard.Index)
            {
                CoroutineRunner.RunCoroutine(OnCardTappedEven(previousTappedCards, tappedCard));
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HappyPeep, 1f);
                previousTappedCards = null;
            }
            else
            {
                // Every card is locked on a mismatch; OnCardTappedNotEven unlocks them and clears
                // the pending card.
                SetCardsTappable(false);
                CoroutineRunner.RunCoroutine(OnCardTappedNotEven(previousTappedCards, tappedCard));
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.UnhappyPeep, 1f);
            }
        }
        else
        {
            // The tapped card has already made itself untappable by flipping, so it cannot be
            // tapped again to pair with itself.
            previousTappedCards = tappedCard;
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.FlippedCardCommon, 1f);
        }
    }

    /// <summary>
    /// Timeline: both highlights start; 0.25 s later SetHighlightEnabled starts a new tween toward
    /// the same end from wherever the highlight is; after another 1 s both cards shrink over 0.5 s.
    /// </summary>
    private IEnumerator OnCardTappedEven(FortuneTellerCardObject previousTappedCards, FortuneTellerCardObject tappedCard)
    {
        previousTappedCards.SetHighlightEnabled();
        tappedCard.SetHighlightEnabled();
        yield return HighlightCardDuration;

        previousTappedCards.SetHighlightEnabled();
        tappedCard.SetHighlightEnabled();
        yield return ShowCardsTimeWait;

        // Only tappedCard's shrink sets this. Both shrinks are the same length, so by the time it
        // is true both cards have been reset.
        bool canDistribute = false;
        previousTappedCards.transform.DOScale(Vector3.zero, ScaleCardDuration)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                previousTappedCards.SetCardEnabled(false);
                previousTappedCards.SetIsTappable(false);
                // Scale is restored after the card is hidden, so it is full size when reused next
                // round.
                previousTappedCards.transform.localScale = Vector3.one;
            });

        tappedCard.transform.DOScale(Vector3.zero, ScaleCardDuration)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                tappedCard.SetCardEnabled(false);
                tappedCard.SetIsTappable(false);
                tappedCard.transform.localScale = Vector3.one;
                canDistribute = true;
            });

        // The pending card was cleared as soon as this coroutine started, so the player can keep
        // matching while these animations play.
        evenCardsCount++;

        if (ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.LionMiniGames))
        {
            ViewManager.Instance.UpdateView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.LionMiniGames, gameplayData.scoreIncrement);
        }

        // All pairs are found, for example on the 4th match with 8 cards. The wait lets the last
        // shrink finish before a new round is dealt.
        if (evenCardsCount == artIndexes.Count)
        {
            while (!canDistribute)
            {
                yield return null;
            }

            if (MiniGamesManager.Instance.IsMiniGameInProgress)
            {
                InitializeCards();
            }
        }
    }

    private IEnumerator OnCardTappedNotEven(FortuneTellerCardObject previousTappedCards, FortuneTellerCardObject tappedCard)
    {
        // Both mismatched cards stay face up for 1 s. SetFrontEnabled(false) then flips them down
        // and also makes them tappable again.
        yield return ShowCardsTimeWait;

        previousTappedCards.SetFrontEnabled(false);
        tappedCard.SetFrontEnabled(false);
        // this. is needed because the parameter shadows the field.
        this.previousTappedCards = null;
        SetCardsTappable(true);
    }

    private void SetCardsTappable(bool isTappable)
    {
        foreach (var card in cards)
        {
            card.SetIsTappable(isTappable);
        }
    }
}
