using System;
using System.IO;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Missions
{
    // The start mission "place a building" in the start program's park: a bench placed completes it, the HUD's mission
    // button (shown from level 2 on) opens the missions, and the claim pays its coins and XP in full and refills the slot.
    public class MissionClaimTests
    {
        [Fact]
        public void APlacedBuildingCompletesTheStartMissionWhichIsClaimedFromTheHudsMissionButton()
        {
            InThePark.Run(nameof(APlacedBuildingCompletesTheStartMissionWhichIsClaimedFromTheHudsMissionButton), () =>
            {
                var errors = new StringWriter();
                Console.SetError(errors);
                Build("Prop_Bench", 20, 50);
                Mission mission = MissionManager.Instance.GetMission(0);
                Assert.Equal(MissionState.Resolved, mission.state);
                LevelUp(PlayerLevel.GetXpNeeded(0));

                MissionButton.Instance.OpenCloseBubble();
                EngineLoop.RunFrames(30);
                var view = ViewManager.Instance.GetActiveView<MissionView>(ViewEnum.MissionView);
                Assert.NotNull(view);
                ulong coins = Wallet.Instance.SoftCurrency, reward = (ulong)mission.GetCoin();
                int xp = Account.Instance.PlayerXP, xpReward = mission.GetXp();
                Assert.True(reward > 0 && xpReward > 0);
                view.MissionPressed(0);
                EngineLoop.RunFrames(60);

                Assert.Equal(coins + reward, Wallet.Instance.SoftCurrency);
                Assert.Equal(xp + xpReward, Account.Instance.PlayerXP);
                Assert.NotEqual(mission, MissionManager.Instance.GetMission(0));
                Assert.NotEqual(MissionState.Resolved, MissionManager.Instance.GetMission(0).state);
                Assert.DoesNotContain("[Unity exception]", errors.ToString());
            });
        }
    }
}
