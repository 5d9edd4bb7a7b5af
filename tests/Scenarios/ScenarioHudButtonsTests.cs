/*
 * Runs a full park session in which the player levels up, goes to the hub, starts the first
 * scenario, and uses its HUD buttons. Before leaving the main park, it checks that the HUD has no
 * scenario research button. After the player is raised to level 6, it goes to the hub, selects
 * scenario 0 and waits until the scenario is being played with the player inside the park. It then
 * opens the research and goal views from the HUD and asserts that each becomes active, and that no
 * Unity exception reached the captured error stream.
 */
using System;
using System.IO;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Scenarios
{
    // A scenario started from the hub of the start program's park by a level 6 player: the HUD shows its research and goal buttons (which
    // the main park's HUD hides), and each opens its screen.
    public class ScenarioHudButtonsTests
    {
        [Fact]
        public void TheScenariosHudResearchAndGoalButtonsOpenTheirScreens()
        {
            InThePark.Run(nameof(TheScenariosHudResearchAndGoalButtonsOpenTheirScreens), () =>
            {
                var errors = new StringWriter();
                Console.SetError(errors);
                // In the main park the HUD has no ScenarioResearchButton at all.
                Assert.Null(ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView).GetComponentInChildren<ScenarioResearchButton>());
                Account.Instance.AddXP(PlayerLevel.GetPreviousXpNeeded(6));   // past the scenarios' unlock level
                EngineLoop.RunFrames(30);
                ViewManager.Instance.GetActiveView<LevelUpView>(ViewEnum.LevelUpView).CloseButtonUi();
                ParkManager.currentParkManager.GoToParkHub();
                // Polls in steps of 30 frames, at most 3000, for the hub. The loop further down
                // waits the same way until the scenario park has been entered.
                for (int f = 0; f < 3000 && !SystemManager.IsInParkHub(); f += 30) GameStart.Run(30);
                GameStart.Run(60);
                ParkHubManager.Instance.SelectScenario(0);
                for (int f = 0; f < 3000 && !(SystemManager.IsPlayingScenario() && ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark); f += 30) GameStart.Run(30);
                GameStart.Run(60);

                var hud = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
                // The goal button is looked up before the research view opens. The same HUD
                // reference is used for both buttons.
                ScenarioGoalButton goals = hud.GetComponentInChildren<ScenarioGoalButton>();
                hud.GetComponentInChildren<ScenarioResearchButton>().UI_OpenView();
                GameStart.Run(10);
                // Ten frames are run after each button before its view is expected to be the
                // active one.
                Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.ScenarioResearchView));
                goals.UI_OpenView();
                GameStart.Run(10);
                Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.ScenarioGoalView));
                Assert.DoesNotContain("[Unity exception]", errors.ToString());
            });
        }
    }
}
