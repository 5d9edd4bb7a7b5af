using System;
using System.IO;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Economy
{
    // A level-up in the start program's park: the XP of a level added, the level-up view shows the new level and the
    // cards it unlocks without an exception, and closes by its button; the next level-up, to level 3, puts the level
    // pack on sale in the shop for its time.
    public class LevelUpViewTests
    {
        [Fact]
        public void XpOfALevelOpensTheLevelUpViewWhichShowsTheNewLevelAndCloses()
        {
            InThePark.Run(nameof(XpOfALevelOpensTheLevelUpViewWhichShowsTheNewLevelAndCloses), () =>
            {
                var errors = new StringWriter();
                Console.SetError(errors);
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
                TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddHours(25));
                Assert.DoesNotContain(Shop.Instance.GetShopPacks(), p => p.identificationtName == "CardPack_Levelup");
            });
        }
    }
}
