using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.InThePark;

namespace Game.Tests.Achievements
{
    // The achievements list in the start program's park: the HUD's achievements button (shown from level 5 on) opens it
    // with a row per first-tier achievement; the row of an achievement reached is claimed (its statue card shown in the
    // card ceremony, which closes after the tap that follows (a one-card pack has no recap), the statue owned, its tickets
    // paid, the row claimable no more), and the list closes by its button back to the HUD.
    public class AchievementsListTests
    {
        [Fact]
        public void TheHudsButtonOpensTheListWhoseRowOfAReachedAchievementIsClaimedAndItCloses()
        {
            InThePark.Run(nameof(TheHudsButtonOpensTheListWhoseRowOfAReachedAchievementIsClaimedAndItCloses), () =>
            {
                var errors = new StringWriter();
                Console.SetError(errors);
                LevelUp(PlayerLevel.GetPreviousXpNeeded(5));
                Assert.Equal(5, Account.Instance.PlayerLevel);

                var hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
                hud.GetComponentInChildren<AchievementButtonHud>().UI_OpenAchievements();
                EngineLoop.RunFrames(10);
                var list = ViewManager.Instance.GetActiveView<AchievementsView>(ViewEnum.AchievementsView);
                Assert.NotNull(list);
                AchievementInfoData[] rows = list.GetComponentsInChildren<AchievementInfoData>(true);
                Assert.Equal(AchievementDatabase.AchievementsDatabase.Count(a => a.isIn && a.tierNumber <= 1 && a.visible), rows.Length);

                EventSystem.Dispatch(AchievementEvents.AchievementGoal, new object[] { AchievementGoalEnum.GatherCoins, 1000 });
                EngineLoop.RunFrames(5);
                AchievementInfoData row = rows.Single(r => r.AssetName == "GatherCoins1");
                Assert.Equal(AchievementState.Resolved, AchievementManager.Instance.GetAchievementProgress("GatherCoins1").State);
                ulong tickets = Wallet.Instance.HardCurrency;
                row.OnClaimAchievement();
                CardOpening ceremony = null;
                for (int k = 0; k < 60 && (ceremony = Object.FindObjectOfType<CardOpening>()) == null; k++) EngineLoop.RunFrames(5);
                var shown = new HashSet<string>();
                for (int k = 0; k < 200 && Object.FindObjectOfType<CardOpening>() != null; k++)
                {
                    shown.UnionWith(ceremony.GetComponentsInChildren<OpeningCardUI>().Select(c => c.entity.identificationName));
                    ceremony.OpenPackCeremonyClickCallback();
                    EngineLoop.RunFrames(10);
                }
                Assert.Equal(new[] { "Prop_Statue_GatherCoins1" }, shown);
                Assert.Null(Object.FindObjectOfType<CardOpening>());
                EngineLoop.RunFrames(60);
                Assert.True(CardDatabase.GetCardByIdentificationName("Prop_Statue_GatherCoins1").IsCardOwned());
                Assert.Equal(AchievementState.Closed, AchievementManager.Instance.GetAchievementProgress("GatherCoins1").State);
                Assert.Equal(tickets + (ulong)AchievementDatabase.GetAchievementData("GatherCoins1").ticketReward, Wallet.Instance.HardCurrency);

                list.UI_CloseView();
                EngineLoop.RunFrames(10);
                Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.AchievementsView));

                // The claimed statue is found in the build menu under the decorations' statue tab.
                var menu = OpenBuildMenu(b => b.buildMenuCategory.category == CategoryEnum.Decoration && b.buildMenuCategory.subCategory == SubCategoryEnum.None,
                    b => b.buildMenuCategory.subCategory == SubCategoryEnum.Statue && b.buildMenuCategory.filter == FilterEnum.None, b => b.buildMenuCategory.filter == FilterEnum.Statue);
                Assert.Contains(menu.GetComponentsInChildren<BuildMenuCardUI>(), c => c.entity.identificationName == "Prop_Statue_GatherCoins1" && c.ownedCard != null);
                Assert.DoesNotContain("[Unity exception]", errors.ToString());
            });
        }
    }
}
