/*
 * Turns a season on through the title data file, plays a park session long enough for that season
 * to load, then claims the first bracket from the mission view's season tab. The test method
 * rewrites the shipped title.json so that its Seasonal entry names Hlwn, hands Claim to
 * InThePark.Run, and writes the shipped text back afterwards. Claim raises the player's level and
 * gives the season's two cards. It then travels to the hub and back to the main park, opens the
 * season tab and presses the first claim button. Last, it compares the wallet and the account's
 * claimed bracket with their values before the press.
 */
using System;
using System.IO;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Missions
{
    // A season (the back end's title data names it, as an operator sets it) for a player past level 3 who owns the
    // season's two cards: a new park has no season in its first session, so the player goes to the hub and back; the
    // mission view's season tab shows a card per bracket, and the first bracket's claim pays its tickets.
    public class SeasonalClaimTests
    {
        [Fact]
        public void TheSeasonTabOfTheMissionViewClaimsTheReachedBracket()
        {
            // The shipped text is kept whole so that the finally block can put the file back
            // exactly as it was.
            string title = Path.Combine(AppContext.BaseDirectory, "PlayFab", "title.json"), shipped = File.ReadAllText(title);
            // The rewrite is skipped when PARK_TEST_IN_OWN_PROCESS is set. The replacement only
            // takes effect if the shipped file holds the empty Seasonal entry in exactly this
            // spacing.
            if (Environment.GetEnvironmentVariable("PARK_TEST_IN_OWN_PROCESS") == null)
                File.WriteAllText(title, shipped.Replace("\"Seasonal\": \"\"", "\"Seasonal\": \"Hlwn\""));
            try { InThePark.Run(nameof(TheSeasonTabOfTheMissionViewClaimsTheReachedBracket), Claim); }
            finally { File.WriteAllText(title, shipped); }
        }

        static void Claim()
        {
            // The last assertion searches the captured error stream, so stderr is redirected
            // before any game code runs.
            var errors = new StringWriter();
            Console.SetError(errors);
            // The level-up this causes opens a LevelUpView, which has to be closed before the
            // mission view can be reached.
            Account.Instance.AddXP(PlayerLevel.GetPreviousXpNeeded(3));
            EngineLoop.RunFrames(30);
            ViewManager.Instance.GetActiveView<LevelUpView>(ViewEnum.LevelUpView).CloseButtonUi();
            // One of each season card goes into the inventory. It is saved so that the cards are
            // still there after the hub trip reloads the park.
            foreach (string id in new[] { "Prop_Hlwn_Pumpkin", "Prop_Hlwn_Ghost" })
                CardInventory.Instance.AddCard(new OwnedCard((BaseParkEntityData)CardDatabase.GetCardByIdentificationName(id), 1));
            CardInventory.Instance.SaveCardInventory();
            EngineLoop.RunFrames(5);
            ParkManager.currentParkManager.GoToParkHub();
            // Polls in steps of 30 frames, giving up after 3000, until the hub is reached. The
            // extra 60 frames afterwards let the hub settle before it is used.
            for (int f = 0; f < 3000 && !SystemManager.IsInParkHub(); f += 30) GameStart.Run(30);
            GameStart.Run(60);
            ParkHubManager.Instance.OpenMainPark(null);
            // Waits until the main park is being played and the player is actually inside it, not
            // only until the status changes.
            for (int f = 0; f < 3000 && !(SystemManager.IsPlayingMainPark() && ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark); f += 30) GameStart.Run(30);
            Assert.Equal(FilterEnum.Hlwn, SeasonalManager.Instance.SeasonEnum);
            // Bracket 1 is the expected reach. The card checks below depend on it: the first card
            // claimable and the second not.
            Assert.Equal(1, SeasonalManager.Instance.CurrentBoostBracket);

            EventSystem.Dispatch(GameStateEvent.NormalGameState);
            EngineLoop.RunFrames(30);
            MissionButton.Instance.OpenCloseBubble();
            EngineLoop.RunFrames(10);
            var view = ViewManager.Instance.GetActiveView<MissionView>(ViewEnum.MissionView);
            ((CategoryButton[])Field(view, "categoryButton"))[2].SelectCategoryUI();
            EngineLoop.RunFrames(10);
            SeasonalEventCard[] cards = view.GetComponentsInChildren<SeasonalEventCard>();
            // The season tab shows one card per entry of upgradeCountBracket.
            Assert.Equal(SeasonalManager.Instance.SeasonalBoostData.upgradeCountBracket.Length, cards.Length);
            var claim = (Button)Field(cards[0], "claimButton");
            Assert.True(claim.interactable);
            Assert.False(((Button)Field(cards[1], "claimButton")).interactable);
            // The balance is read just before the click, so the difference afterwards is only this
            // claim. For example, 100 tickets plus a first-bracket value of 25 must read 125.
            ulong tickets = Wallet.Instance.HardCurrency;
            claim.onClick.Invoke();
            EngineLoop.RunFrames(10);
            Assert.Equal(tickets + (ulong)SeasonalManager.Instance.SeasonalBracketRewards[0].value, Wallet.Instance.HardCurrency);
            Assert.Equal(1, Account.Instance.SeasonalClaimedBracket);
            // After the claim the same button is disabled, so the bracket cannot be paid twice.
            Assert.False(claim.interactable);
            Assert.DoesNotContain("[Unity exception]", errors.ToString());
        }
    }
}
