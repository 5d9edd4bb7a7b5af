/*
 * Runs Play inside InThePark.Run: it leaves the park for the hub, then enters the small-buildings
 * scenario, each wait polling GameStart.Run in 30-frame steps for at most 3000 frames. Once in the
 * park, it checks the HUD's coin text after a wallet change, and the first goal's first criterion
 * against the HUD's satisfaction.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Scenarios
{
    // The main HUD, opened as the park is entered, refreshes its values; the first scenario (satisfaction 60), entered
    // from the hub, follows its first goal from the satisfaction that the HUD shows, which its empty park doesn't meet.
    public class ScenarioPlayTests
    {
        [Fact]
        public void TheHudRefreshesInTheParkAndAScenariosFirstGoalFollowsIt() => InThePark.Run(nameof(TheHudRefreshesInTheParkAndAScenariosFirstGoalFollowsIt), Play);

        static void Play()
        {
            Assert.False(MainHUDView.NotInPark);
            ParkManager.currentParkManager.GoToParkHub();
            for (int f = 0; f < 3000 && GameStart.ReachedScene != "ParkHub"; f += 30) GameStart.Run(30);
            ParkHubManager.Instance.SelectScenario((int)ScenarioManager.ScenarioType.ScenarioSmallBuildings);
            // currentPark may still be null while the scenario's park loads, so it is checked with
            // the null-conditional.
            for (int f = 0; f < 3000 && !(SystemManager.IsPlayingScenario() && ParkManager.currentPark?.IsCurrentlyInPark == true); f += 30) GameStart.Run(30);

            var hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
            var coins = (Text)Field(Field(Field(hud, "topUIBars"), "softResourcesInfoBar"), "value");
            // The change leaves the shown text stale, so the 60 frames test whether the HUD
            // refreshes it.
            Wallet.Instance.AddSoftCurrency(5);
            GameStart.Run(60);
            Assert.Equal(Localization.Instance.StringFormatGameCurrency(Wallet.Instance.SoftCurrency), coins.text);
            Scenario scenario = ScenarioManager.Instance.currentScenario;
            // The satisfaction is floored to compare with goalProgress: 59.8 gives 59.
            Assert.Equal(Mathf.FloorToInt(hud.GetCurrentPeepSatisfactionValue()), scenario.listOfScenarioGoal[0].listOfGoalCriteria[0].goalProgress);
            Assert.Equal(Scenario.ScenarioGoalStatus.InProgress, scenario.listOfScenarioGoal[0].goalStatus);
        }
    }
}
