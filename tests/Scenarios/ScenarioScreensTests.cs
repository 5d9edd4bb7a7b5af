using System;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Views;
using Game.Tests.Hub;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Scenarios
{
    // A scenario played from the hub (the start's park, the hub button, the scenario map, its play button), with the
    // scenario screens' shipped content: the research screen's three cards, one research started from the HUD's
    // research button and claimed when its time is up; the goals screen's three cards, an early claim refused while no
    // goal is reached, and a completed goal claimed early.
    public class ScenarioScreensTests
    {
        [Fact]
        public void AResearchStartsFromTheHudAndIsClaimedWhenReady() => InThePark.Run(nameof(AResearchStartsFromTheHudAndIsClaimedWhenReady), () =>
        {
            EnterScenario();
            Wallet.Instance.AddSoftCurrency(500);   // the first research's cost
            var button = ((GameObject)Field(UnityEngine.Object.FindObjectOfType<MainHudCenterIcons>(), "scenarioResearchButton")).GetComponent<ScenarioResearchButton>();
            button.UI_OpenView();
            EngineLoop.RunFrames(3);
            var research = ViewManager.Instance.GetActiveView<ScenarioResearchView>(ViewEnum.ScenarioResearchView);
            ScenarioResearchCard[] cards = research.GetComponentsInChildren<ScenarioResearchCard>();
            Assert.Equal(3, cards.Length);
            Assert.All(cards, card => Assert.NotEqual("", ((Text)Field(card, "title")).text));

            cards[0].UI_Research();
            EngineLoop.RunFrames(3);
            Assert.True(ScenarioResearchManager.Instance.IsInProgress());
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ScenarioResearchView));
            // While it runs, the button offers to speed it up with a video.
            button.UI_OpenView();
            EngineLoop.RunFrames(3);
            var offer = ViewManager.Instance.GetActiveView<GameDialogView>(ViewEnum.ScenarioResearchVideoSkip);
            Assert.Equal(Localization.Instance.GetLocalizedString("view__scenario__research__sponsored_title"), ((Text)Field(offer, "Title")).text);
            offer.CloseDialog();
            EngineLoop.RunFrames(3);
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ScenarioResearchVideoSkip));
            // Its accept button starts the video and closes it too.
            button.UI_OpenView();
            EngineLoop.RunFrames(3);
            ViewManager.Instance.GetActiveView<GameDialogView>(ViewEnum.ScenarioResearchVideoSkip).AcceptDialog();
            EngineLoop.RunFrames(3);
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ScenarioResearchVideoSkip));
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddMinutes(31));
            button.UI_OpenView();
            Assert.False(ScenarioResearchManager.Instance.IsInProgress());
            Assert.Equal(1, ScenarioResearchManager.Instance.researchCount);
        });

        [Fact]
        public void TheGoalsShowAndACompletedGoalIsClaimedEarly() => InThePark.Run(nameof(TheGoalsShowAndACompletedGoalIsClaimedEarly), () =>
        {
            EnterScenario();
            ViewManager.Instance.AddView(ViewEnum.ScenarioGoalView);
            EngineLoop.RunFrames(3);
            var goals = ViewManager.Instance.GetActiveView<ScenarioGoalView>(ViewEnum.ScenarioGoalView);
            var cards = (ScenarioGoalCard[])Field(goals, "goalCards");
            Assert.Equal(3, cards.Length);
            Assert.All(cards, card => Assert.NotEqual("", ((Text[])Field(card, "goals"))[0].text));

            goals.UI_EarlyClaim();   // no goal reached yet: the claim is refused
            EngineLoop.RunFrames(2);
            Assert.Equal("Complete a goal to claim the rewards.",
                ((Text)Field(ViewManager.Instance.GetActiveView<GameWarningMessageView>(ViewEnum.EV_SignInAlertView), "warningText")).text);

            ScenarioManager.Instance.CompleteScenarioGoal(0);   // the first goal reached
            EngineLoop.RunFrames(3);
            goals.UI_EarlyClaim();
            EngineLoop.RunFrames(3);
            ViewManager.Instance.GetActiveView<GameDialogView>(ViewEnum.GameDialog).AcceptDialog();
            for (int f = 0; f < 3000 && !ViewManager.Instance.IsActiveView(ViewEnum.ScenarioSummary); f += 30) GameStart.Run(30);
            Assert.Equal(GameStatus.ParkHub, SystemManager.Instance.CurrentGameStatus);
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.ScenarioSummary));
        });

        static void EnterScenario()
        {
            ParkHubView hub = ParkHubViewTests.ToTheHub();
            ParkHubViewTests.OpenScenario(0);
            hub.ScenarioDetails.UI_PlayScenario();
            for (int f = 0; f < 3000 && !(SystemManager.IsPlayingScenario() && ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark); f += 30) GameStart.Run(30);
            Assert.True(SystemManager.IsPlayingScenario() && ParkManager.currentPark.IsCurrentlyInPark);
            EngineLoop.RunFrames(30);
        }
    }
}
