/*
 * Shows one card during card opening. InitializeCardOpeningReward sets up the card, its
 * just-received badge and a tap callback. The coin conversion runs as Start, then any number of
 * Refresh calls, then Finish. Start swaps the gauge for the coin counter and Finish restores the
 * gauge's earlier visibility.
 */
using DG.Tweening;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using System;
using UnityEngine;
using UnityEngine.UI;

public class OpeningCardUI : BaseCardUI
{
    #region Variables

    public delegate void CardOpeningCallbackDirectly();
    [NonSerialized]
    public CardOpeningCallbackDirectly ClickCallbackDirectly;
    [SerializeField] GameObject convertToCoinsParent;
    [SerializeField] Text convertToCoins;

    const string plus_zero = "+ {0}";
    /// <summary>
    /// Saved by StartConvertToCoins and restored by FinishConvertToCoins.
    /// </summary>
    bool prevGaugeActivated = true;
    #endregion

    public void InitializeCardOpeningReward(Card card, CardOpeningCallbackDirectly callback)
    {
        Initialize(card.entityData, 0, true, false);

        OwnedCard ownedCard = card.entityData.ownedCard;
        badge.SetActive(ownedCard != null && ownedCard.IsJustReceived());

        ClickCallbackDirectly = callback;
    }

    public void StartConvertToCoins()
    {
        // The guard keeps a repeated Start from saving the already hidden gauge state as false.
        if (!convertToCoinsParent.activeSelf)
        {
            prevGaugeActivated = gauge.activeSelf;
            gauge.SetActive(false);
            convertToCoinsParent.SetActive(true);
        }
    }

    public void RefreshConvertToCoins(float coins)
    {
        string before = convertToCoins.text;
        convertToCoins.text = string.Format(plus_zero, Localization.Instance.StringFormatGameCurrency(coins, false));
        // A sound plays only when the formatted text changes, so an equal or same-rounded value
        // stays silent.
        if (convertToCoins.text != before)
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NumberIncrement);
    }

    public void FinishConvertToCoins()
    {
        // Calling Finish without a prior Start leaves the gauge untouched.
        if (convertToCoinsParent.activeSelf)
        {
            gauge.SetActive(prevGaugeActivated);
            convertToCoinsParent.SetActive(false);
        }
    }

    public override void UI_ButtonTapped()
    {
        // With no callback set, a tap does nothing.
        if (ClickCallbackDirectly != null)
        {
            ClickCallbackDirectly();
        }
    }
}

public class UpgradeCardUI : BigCardUI
{
}
