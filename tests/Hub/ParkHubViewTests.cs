using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Hub
{
    // The hub reached from the park by the HUD's hub button, with its view's shipped content: a level short of the
    // scenarios, a tap on the scenario park's lock shows the level that opens it; the medals panel shows the medals' park
    // values, and a scenario picked on the scenario map shows its three goals.
    public class ParkHubViewTests
    {
        [Fact]
        public void TheHubsMedalsAndAScenariosGoalsShow() => InThePark.Run(nameof(TheHubsMedalsAndAScenariosGoalsShow), () =>
        {
            ParkHubView hub = ToTheHub(19);
            var marker = Object.FindObjectOfType<ParkHubScenarioIconMarker>();
            marker.UI_LockedButtonPressed();
            Assert.Contains("Reach level 20 to unlock.", marker.GetComponentsInChildren<Text>().Select(text => text.text));
            Account.Instance.PlayerLevel = 20;

            hub.UI_OpenMedalsDetails();
            Assert.All((Text[])Field(hub, "medalsParkValue"), value => Assert.NotEqual("", value.text));
            hub.UI_CloseMedalsDetails();

            OpenScenario(0);
            ParkHubScenarioView details = hub.ScenarioDetails;
            Assert.True(details.gameObject.activeSelf);
            var cards = (ScenarioGoalCard[])Field(details, "goalCards");
            Assert.Equal(3, cards.Length);
            Assert.All(cards, card => Assert.NotEqual("", ((Text[])Field(card, "goals"))[0].text));
        });

        // From the park to the hub by the HUD's hub button and its dialog's yes; the player is at the scenarios' level
        // unless another is given.
        public static ParkHubView ToTheHub(int level = 20)
        {
            Account.Instance.PlayerLevel = level;
            Object.FindObjectOfType<MainHudBottomIcons>().UI_ParkHubButton();
            EngineLoop.RunFrames(3);
            ViewManager.Instance.GetActiveView<GameDialogView>(ViewEnum.GameDialog).AcceptDialog();   // "go to the hub?"
            for (int f = 0; f < 3000 && !ViewManager.Instance.IsActiveView(ViewEnum.ParkHubView); f += 30) GameStart.Run(30);
            EngineLoop.RunFrames(30);
            return ViewManager.Instance.GetActiveView<ParkHubView>(ViewEnum.ParkHubView);
        }

        // The scenario park's marker, then the scenario's marker on the map.
        public static void OpenScenario(int id)
        {
            Object.FindObjectOfType<ParkHubScenarioIconMarker>().UI_OpenScenarioSelection();
            EngineLoop.RunFrames(120);
            Object.FindObjectsOfType<ScenarioMapIconMarker>().First(m => (int)Field(m, "scenarioId") == id).UI_OpenScenarioOverview();
            EngineLoop.RunFrames(60);
        }
    }
}
