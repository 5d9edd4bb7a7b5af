/*
 * Names UI events in one enum, numbered from BuildButtonPressed = 0 to DeactivateUIEvent = 24.
 */
using PlayFab;
using PlayFab.ClientModels;

namespace Evrivik.RCTM.UI
{
    public enum UIEvent
    {
        BuildButtonPressed = 0,
        FinanceButtonPressed,
        /// <summary>
        /// Several actions come as start and end pairs, such as OpenPackPressed with OpenPackEnded
        /// and CardUpgradePressed with CardUpgradeEnded. Each half of a pair is a separate member
        /// with its own value.
        /// </summary>
        OpenPackPressed,
        OpenPackEnded,
        PurchaseRecapStarted,
        GiftRecapStarted,
        PurchaseRecapEnded,
        AddXpEvent,
        AddLevelEvent,
        SetLevelEvent,
        ShopButtonPressed,
        MainHUDUIButtonPressed,
        VideoAdPlacementEntered,
        VideoAdPlacementExited,
        StartNewChallenge,
        OnMainHudAnimationFinished,
        CardUpgradePressed,
        CardUpgradeEnded,
        UpdateRedBadgeSettings,
        OpenVisitGiftPack,
        OpenTradingFairPack,
        OpenTradingFairPackEnded,
        ItemsLocatorPressed,
        ItemsLocatorArrowPressed,
        DeactivateUIEvent
    }
}
