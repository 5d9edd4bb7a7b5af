using System.Linq;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Landmarks
{
    // The landmarks' screens in a park entered by the game's own flow, with the screens' shipped content: the mall's
    // slots show the day's cards and one is bought; the casino's wheel is built, a spin pays its slot (a card slot's pack
    // skipped and closed) and gives the spin button back.
    public class LandmarkViewsTests
    {
        [Fact]
        public void TheMallShowsItsSlotsAndOneIsBought() => InThePark.Run(nameof(TheMallShowsItsSlotsAndOneIsBought), () =>
        {
            Account.Instance.PlayerLevel = 10;   // past the landmarks' unlock levels
            Wallet.Instance.AddSoftCurrency(100000);   // whatever the day's slots cost
            Wallet.Instance.AddHardCurrency(100, false);
            Wallet.Instance.AddHeartCurrency(20, false);
            CoroutineRunner.RunCoroutine(((MallIconMarker)Landmark(LandmarksIconMarkerManager.LandmarksMarker.Mall)).OpenMall());
            EngineLoop.RunFrames(10);
            var mall = ViewManager.Instance.GetActiveView<MallView>(ViewEnum.MallView);
            var cards = (MallCardUI[])Field(mall, "cards");
            Assert.Equal(5, cards.Length);
            Mall landmark = LandmarksManager.Instance.Mall;
            int slot = Enumerable.Range(0, 4).First(i => !string.IsNullOrEmpty(landmark.cards[i]));
            Assert.True(cards[slot].gameObject.activeSelf);
            Assert.True(((GameObject[])Field(mall, "cardButtons"))[slot].activeSelf);
            BaseCardData card = CardDatabase.GetCardByIdentificationName(landmark.cards[slot]);
            int owned = card.ownedCard?.amount ?? 0;
            mall.UI_Purchase(slot);
            EngineLoop.RunFrames(10);
            Assert.True((card.ownedCard?.amount ?? 0) > owned);
            Assert.Equal("You bought " + Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(card.locNameId) + ".",   // the purchase's message
                ((Text)Field(ViewManager.Instance.GetActiveView<GameWarningMessageView>(ViewEnum.GAME_WARNING_MESSAGE), "warningText")).text);
            Assert.False(landmark.hasPurchase[slot]);   // the slot redrawn with its card now owned, its price pulsed
        });

        [Fact]
        public void TheCasinosSpinPaysItsSlotAndTheSpinButtonComesBack() => InThePark.Run(nameof(TheCasinosSpinPaysItsSlotAndTheSpinButtonComesBack), () =>
        {
            Account.Instance.PlayerLevel = 10;
            Wallet.Instance.AddHeartCurrency(1, false);
            CoroutineRunner.RunCoroutine(((CasinoIconMarker)Landmark(LandmarksIconMarkerManager.LandmarksMarker.Casino)).OpenCasino());
            EngineLoop.RunFrames(10);
            var casino = ViewManager.Instance.GetActiveView<CasinoView>(ViewEnum.CasinoView);
            Casino wheel = LandmarksManager.Instance.Casino;
            Assert.Equal(wheel.CasinoSlotsInfo.Count, ((System.Collections.IList)Field(casino, "casinoSlots")).Count);
            ulong coins = Wallet.Instance.SoftCurrency, tickets = Wallet.Instance.HardCurrency;
            int hearts = Wallet.Instance.HeartCurrency - 1;   // less the spin's heart

            casino.UI_SpinWheel();
            var spin = (Button)Field(casino, "spinButton");
            Assert.False(spin.interactable);
            EngineLoop.RunFrames(600);   // the wheel's turn, its bounce, the slot's punch and the reward's ceremony
            Assert.Equal(1, wheel.NumberSlotsUsed);
            Casino.CasinoSlotInfoData won = wheel.CasinoSlotsInfo.Single(s => s.isUsed);
            Assert.Equal(coins + (won.rewardType == CasinoRewardEnum.Coins ? (ulong)won.value : 0), Wallet.Instance.SoftCurrency);
            Assert.Equal(tickets + (won.rewardType == CasinoRewardEnum.Ticket ? (ulong)won.value : 0), Wallet.Instance.HardCurrency);
            Assert.Equal(hearts + (won.rewardType == CasinoRewardEnum.Heart ? (int)won.value : 0), Wallet.Instance.HeartCurrency);
            CardOpening pack = Object.FindObjectOfType<CardOpening>();   // a card or pack slot: its pack, skipped and closed
            Assert.Equal(won.rewardType >= CasinoRewardEnum.Card, pack != null);
            if (pack != null)
            {
                pack.UI_Skip();
                EngineLoop.RunFrames(60);
                pack.UI_Close();
                EngineLoop.RunFrames(60);
            }
            Assert.True(spin.interactable);
        });

        // The landmark's marker, whose tap opens its screen (run as the tap runs it; the markers show once the first
        // tutorial is done, which a new player's park is not).
        static LandmarkIconMarker Landmark(LandmarksIconMarkerManager.LandmarksMarker type)
        {
            LandmarksIconMarkerManager.Instance.UpdateLandmarkIconMarkersState();
            EngineLoop.RunFrames(3);
            return LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(type);
        }
    }
}
