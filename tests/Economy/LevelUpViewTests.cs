using System;
using System.IO;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Economy
{
    // A level-up in the start program's park: the XP of a level added, the level-up view shows the new level and the
    // cards it unlocks without an exception, and closes by its button; the next level-up, to level 3, puts the level
    // pack on sale in the shop for its time, with its banner in the HUD. Before it, the HUD's level button opens the level panel, whose arrows page
    // through the levels and their unlocks.
    public class LevelUpViewTests
    {
        [Fact]
        public void XpOfALevelOpensTheLevelUpViewWhichShowsTheNewLevelAndCloses()
        {
            InThePark.Run(nameof(XpOfALevelOpensTheLevelUpViewWhichShowsTheNewLevelAndCloses), () =>
            {
                var errors = new StringWriter();
                Console.SetError(errors);
                // The HUD's level button opens the level panel on the next level; its arrows page through the levels.
                PlayerLevel.playerLevel.UI_OpenCloseBubble();
                EngineLoop.RunFrames(5);
                var panel = ViewManager.Instance.GetActiveView<LevelBubble>(ViewEnum.PLAYER_PROFILE_VIEW);
                Assert.NotNull(panel);
                AssertShowsLevel(panel, 2, "To the next level");
                panel.UI_NextLevel();
                AssertShowsLevel(panel, 3, "Locked");
                panel.UI_PreviousLevel();
                AssertShowsLevel(panel, 2, "To the next level");
                panel.UI_CloseView();
                EngineLoop.RunFrames(5);
                Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.PLAYER_PROFILE_VIEW));

                Account.Instance.AddXP(PlayerLevel.GetXpNeeded(0));
                EngineLoop.RunFrames(30);

                var view = ViewManager.Instance.GetActiveView<LevelUpView>(ViewEnum.LevelUpView);
                Assert.NotNull(view);
                Assert.Equal("2", ((Text)Field(view, "levelText")).text);
                // The bubble's slots show the cards that the new level unlocks, the first in its first slot.
                LevelBubble bubble = (LevelBubble)Field(view, "levelBubbleView");
                BaseCardData first = CardDatabase.AllCardDatabase.First(c => c.levelUnlock == 2 && c.seasonal == FilterEnum.None);
                Assert.Same(first.GetImage(), bubble.img[0].Icon.sprite);
                Assert.True(bubble.img[0].Icon.IsActive());
                Assert.DoesNotContain("[Unity exception]", errors.ToString());

                view.CloseButtonUi();
                EngineLoop.RunFrames(5);
                Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.LevelUpView));

                // Level 3 puts the level pack in the shop for its time (a day).
                Assert.DoesNotContain(Shop.Instance.GetShopPacks(), p => p.identificationtName == "CardPack_Levelup");
                LevelUp(PlayerLevel.GetXpNeeded(Account.Instance.PlayerLevel) - Account.Instance.PlayerXP);
                Assert.Equal(3, Account.Instance.PlayerLevel);
                Assert.Contains(Shop.Instance.GetShopPacks(), p => p.identificationtName == "CardPack_Levelup");

                // The HUD's promotions show the level pack's banner with its countdown; tapped while the carousel shows
                // it, it opens the pack's purchase, at its price.
                ShopBanner banner = UnityEngine.Object.FindObjectsOfType<ShopBanner>().Single(b => b.name == "CardPack_Levelup");
                Assert.Equal("23h 59m", ((Text)Field(banner, "endsIn")).text.Trim());
                ShopPromo promo = banner.shopPromo;
                for (int f = 0; f < 3000 && ((Transform)Field(promo, "promotionContent")).GetChild((int)Field(promo, "currentPromotionIndex")) != banner.transform; f++) EngineLoop.Step();
                banner.UI_ClickPromotion();
                EngineLoop.RunFrames(5);
                Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.ShopView));
                // The shop stays on the pack's own category; it is not reopened on the whole shop.
                Assert.Equal(ShopCategoryEnum.CardsPack, ViewManager.Instance.GetActiveView<ShopView>(ViewEnum.ShopView).selectedShopCategory);
                Assert.Equal("60", ((Text)Field(ViewManager.Instance.GetActiveView<GameDialogView>(-1099132989), "Cost")).text);
                TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddHours(25));
                Assert.DoesNotContain(Shop.Instance.GetShopPacks(), p => p.identificationtName == "CardPack_Levelup");
            });
        }

        // The panel's star and title name the level, and its first slot shows the first card that the level unlocks.
        static void AssertShowsLevel(LevelBubble panel, int level, string title)
        {
            Assert.Equal(level.ToString(), ((Text)Field(panel, "bubbleStarLabel")).text);
            Assert.Equal(title, ((Text)Field(panel, "title")).text);
            BaseCardData first = CardDatabase.AllCardDatabase.First(c => c.levelUnlock == level && c.seasonal == FilterEnum.None);
            Assert.Same(first.GetImage(), panel.img[0].Icon.sprite);
            Assert.True(panel.img[0].Icon.IsActive());
        }
    }
}
