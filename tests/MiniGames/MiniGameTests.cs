using System;
using System.Collections.Generic;
using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.MiniGames
{
    // The park's mini-games, in a park entered by the game's own flow: a mini-game building placed beside the path, its
    // popup opened as the building opens it, the game started from the popup and played by taps and drags on the touch
    // screen, its score as the game class computes it, its bracket's rewards paid, the view closed by a last tap.
    public class MiniGameTests
    {
        [Fact]
        public void WhackAMoleScoresTheMolesHit() => Run(nameof(WhackAMoleScoresTheMolesHit), () =>
        {
            // The tutorial first closed, as for the fortune teller: its steps go on under the game, and each step's opening shuts
            // off all input dispatch for a frame, so a mole's tap made under it is lost.
            CloseTheTutorial();
            Play("Flat_WackAMole", 0, MiniGamesDatabase.GetWhackAMoleGameplayData.scoreBracket, () =>
            {
                int expected = 0;
                var moles = UnityEngine.Object.FindObjectsOfType<MoleObject>();
                var view = ViewManager.Instance.GetActiveView<MiniGamesView>(ViewEnum.MiniGameView);
                Assert.Equal(3, moles.Length);
                while (Step())
                    // None in the game's last second: the game may end before a tap there lands.
                    foreach (MoleObject hole in moles.Where(m => (bool)Field(m, "isTappable") && m.Score > 0 && (int)Field(view, "changingTime") > 1))
                    {
                        expected += hole.Score;   // a good or a gold mole, tapped where it stands
                        TouchScreen.Tap(((Transform)Field(hole, "mole")).position);
                    }
                return expected;
            });
        });

        [Fact]
        public void HammerScoresEachStrikeByTheNeedlesZone() => Run(nameof(HammerScoresEachStrikeByTheNeedlesZone), () =>
        {
            CloseTheTutorial();   // as for the moles: a strike made under a tutorial step's opening is lost
            Play("Flat_HammerGame", 0, MiniGamesDatabase.GetHammerGameplayData.scoreBracket, () =>
            {
                int expected = 0;
                var hammer = UnityEngine.Object.FindObjectOfType<Hammer>();
                HammerGameplayData data = MiniGamesDatabase.GetHammerGameplayData;
                while (Step())
                {
                    float angle = (float)Field(hammer, "angle");
                    if ((int)Field(hammer, "cycle") == (int)Field(hammer, "prevCycle") || Mathf.Abs(angle - 90f) > 20f) continue;
                    // Struck near the gauge's centre: the zone that holds the needle's distance from it scores.
                    float proximity = 100f * Mathf.Abs(angle - 90f) / 90f, sum = 0;
                    int zone = Enumerable.Range(0, data.zone.Length).First(i => proximity <= (sum += data.zone[i]));
                    expected += data.scoreZone[zone];
                    TouchScreen.Tap(new Vector2(960, 540));
                }
                return expected;
            });
        });

        [Fact]
        public void ArcadeAndWaterGunScoreTheirHitsAndThePopupPagesThePreviews() => Run(nameof(ArcadeAndWaterGunScoreTheirHitsAndThePopupPagesThePreviews), () =>
        {
            // The tutorial first closed, as for the fortune teller: a press made under its next step's opening is lost.
            CloseTheTutorial();
            // The popup's arrows page the games in their display order; a placed game shows its preview.
            Build("Flat_JoystickArcade", 0); Build("Flat_WaterGun", 1);
            MiniGamesManager games = MiniGamesManager.Instance;
            games.OpenMiniGamePopup("Flat_JoystickArcade");
            EngineLoop.RunFrames(2);
            var popup = ViewManager.Instance.GetActiveView<MiniGamesPopupView>(ViewEnum.MiniGamesPopupView);
            var previews = (GameObject[])Field(popup, "gamePreviews");
            foreach (var (next, shown) in new[] { (true, (string)null), (true, null), (true, "WaterGun"), (false, null), (false, null), (false, "Arcade") })
            {
                popup.UI_OnArrowPressed(next);
                Assert.Equal(shown, previews.SingleOrDefault(p => p.activeSelf)?.name);
            }
            popup.UI_CloseView();
            EngineLoop.RunFrames(2);

            // The arcade: the ship held on its row fires; each alien that a missile hits scores its kind's points.
            Play("Flat_JoystickArcade", -1, MiniGamesDatabase.GetArcadeGameplayData.scoreBracket, () =>
            {
                int expected = 0;
                var arcade = UnityEngine.Object.FindObjectOfType<Arcade>();
                var scoreBoard = (Transform)Field(arcade, "scoreBoard");
                var counted = new HashSet<ArcadeAlien>();
                TouchScreen.Press(arcade.Playground.position);
                while (Step())
                {
                    // A hit alien shows its points on the score board until it goes back to the pool.
                    foreach (ArcadeAlien alien in scoreBoard.GetComponentsInChildren<ArcadeAlien>())
                        if (counted.Add(alien)) expected += int.Parse(((Text)Field(alien, "scoreText")).text);
                    counted.RemoveWhere(a => a.transform.parent != scoreBoard);
                }
                TouchScreen.Release();
                return expected;
            });

            // The water gun: each duck shot where it swims, and each fish up in the water where its jump takes it by the next
            // frame (the one that reads the shot), scores its kind's points.
            Play("Flat_WaterGun", -1, MiniGamesDatabase.GetWaterGunGameplayData.scoreBracket, () =>
            {
                int expected = 0, fish = 0;
                while (Step())
                {
                    SwimmingObject shot = UnityEngine.Object.FindObjectsOfType<SwimmingObject>().FirstOrDefault(s => s.isTappable
                        && (s.type != SwimmingObject.SwimmingObjectType.Fish || s.image.transform.position.y > s.swimmingPoint.transform.position.y - 100));
                    if (shot == null) continue;
                    Vector3 at = shot.image.transform.position;
                    if (shot.type == SwimmingObject.SwimmingObjectType.Fish)
                    {
                        Vector3 before = at;
                        if (!Step()) break;
                        at = shot.image.transform.position;
                        at += at - before;
                        fish++;
                    }
                    expected += shot.score;
                    TouchScreen.Tap(at);
                }
                Assert.True(fish > 0);
                return expected;
            });

            // Placed away from the path, a game's play button is refused with the toast that names it.
            InThePark.Build("Flat_HammerGame", 22, 40);
            games.OpenMiniGamePopup("Flat_HammerGame");
            EngineLoop.RunFrames(2);
            ViewManager.Instance.GetActiveView<MiniGamesPopupView>(ViewEnum.MiniGamesPopupView).UI_PlayMiniGame();
            EngineLoop.RunFrames(2);
            Assert.Equal("Connect Hammer game to the entrance with a path to play this game.",
                ((Text)Field(ViewManager.Instance.GetActiveView<GameWarningMessageView>(ViewEnum.Toast), "warningText")).text);
        });

        [Fact]
        public void FortuneTellerScoresTheMatchedPairs() => Run(nameof(FortuneTellerScoresTheMatchedPairs), () =>
        {
            // The new player's tutorial first closed by taps, as a player closes it: the opening of its next step shuts off
            // all input dispatch for a frame, so a card's tap made under it is lost.
            CloseTheTutorial();
            // Two cards of the same art turned score a match.
            Play("Flat_FortuneTeller", 0, MiniGamesDatabase.GetFortuneTellerGameplayData.scoreBracket, () =>
            {
                int expected = 0;
                var view = ViewManager.Instance.GetActiveView<MiniGamesView>(ViewEnum.MiniGameView);
                while (Step())
                {
                    var pair = UnityEngine.Object.FindObjectsOfType<FortuneTellerCardObject>().Where(c => (bool)Field(c, "isTappable"))
                        .GroupBy(c => c.Index).FirstOrDefault(g => g.Count() == 2);
                    // A pair turned once the last one has scored (1.25 s after its turn): two boards' pairs and the third's first.
                    if (pair == null || MiniGamesManager.Instance.CurrentMiniGameScore != expected || expected == 100) continue;
                    expected += MiniGamesDatabase.GetFortuneTellerGameplayData.scoreIncrement;
                    foreach (var card in pair) TouchScreen.Tap(card.transform.position);
                }
                return expected;
            });

            // After the day's free play, a tap on the building opens its info panel, whose own mini-game button opens the
            // popup for a paid play.
            Tap(ParkManager.currentPark.GetParkEntities().Single(e => e.parkEntityData.identificationName == "Flat_FortuneTeller").gameObject.transform.position);
            var panel = ViewManager.Instance.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView);
            var large = (InfoPanelCollectableEntities)Field(panel, "infoPanelLarge");
            Press(large, (GameObject)Field(large, "miniGameButton"), panel.UI_MiniGameButton);
            EngineLoop.RunFrames(2);
            Assert.True(ViewManager.Instance.IsActiveView(ViewEnum.MiniGamesPopupView));
            Assert.True(MiniGamesManager.Instance.CurrentMiniGameCost > 0);
        });

        // The building placed beside the path from the entrance, on its right (slot 0) or left (a level-3 player with coins).
        static void Build(string id, int slot)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            Account.Instance.PlayerLevel = 3;
            Wallet.Instance.AddSoftCurrency(5000);
            ParkEntity building = InThePark.Build(id, world.EntranceBlock.index.x + (slot == 0 ? 1 : -2), world.EntranceBlock.index.y + 1);
            EngineLoop.RunFrames(30);
            Assert.True(building.ConnectedToEntrance, id);
        }

        static bool Step()
        {
            EngineLoop.Step();
            return MiniGamesManager.Instance.IsMiniGameInProgress;
        }

        // The building (placed first unless slot < 0) opens its popup; the popup's play button starts the game; after the
        // countdown, play returns the score that the game's rules give for what it did; the game's end pays the rewards of
        // the bracket that score reaches, and a tap on the results closes the view.
        static void Play(string building, int slot, int[] brackets, Func<int> play)
        {
            if (slot >= 0) Build(building, slot);
            ViewManager views = ViewManager.Instance;
            MiniGamesManager games = MiniGamesManager.Instance;
            games.OpenMiniGamePopup(building);
            EngineLoop.RunFrames(2);
            views.GetActiveView<MiniGamesPopupView>(ViewEnum.MiniGamesPopupView).UI_PlayMiniGame();
            Wallet wallet = Wallet.Instance;
            var before = new[] { CurrencyTypeEnum.Coin, CurrencyTypeEnum.Ticket, CurrencyTypeEnum.Heart }.ToDictionary(c => c, c => wallet.GetCurrencyOfType(c));
            for (int i = 0; i < 300 && !games.IsMiniGameInProgress; i++) EngineLoop.Step();
            Assert.True(games.IsMiniGameInProgress);
            var view = views.GetActiveView<MiniGamesView>(ViewEnum.MiniGameView);

            int score = play();
            Assert.Equal(score, games.CurrentMiniGameScore);
            int bracket = brackets.Take(3).Count(b => score >= b);
            Assert.True(bracket > 0, building + " scored " + score);
            for (int i = 0; i < 900 && !(bool)Field(view, "waitForClickCallback"); i++) EngineLoop.Step();
            Assert.Equal(bracket, games.CurrentWinningBracket);
            var paid = MiniGamesDatabase.GetMiniGameRewardsData().Take(bracket).GroupBy(r => r.rewardType).ToDictionary(g => g.Key, g => (ulong)g.Sum(r => r.rewardValue));
            foreach (var currency in before.Keys)
                Assert.Equal(paid.TryGetValue(currency, out ulong value) ? value : 0, wallet.GetCurrencyOfType(currency) - before[currency]);
            TouchScreen.Tap(new Vector2(960, 540));
            EngineLoop.RunFrames(5);
            Assert.False(views.IsActiveView(ViewEnum.MiniGameView));
            views.GetActiveView<MiniGamesPopupView>(ViewEnum.MiniGamesPopupView)?.UI_CloseView();   // reopened for the rewards' ceremony
            EngineLoop.RunFrames(5);
        }
    }
}
