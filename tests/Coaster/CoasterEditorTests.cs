using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static Game.Tests.InThePark;

namespace Game.Tests.Coaster
{
    // The coaster builder driven from the park as a user drives it: a new player enters the park,
    // comes up to the coaster tutorial's level and taps through it, which gives the coaster's parts,
    // drags the coaster's card from the build menu's coaster tab into the park, opens the builder from the coaster's info panel,
    // drags the track's end by its handle with a finger round to its station,
    // test-runs it (meeting the week's challenge), adds an insert, test-runs it again, puts a modifier on its train, claims the challenge
    // (which leaves the builder), and applies a blueprint, which the list's accept places and saves. A park's entry leaves the game's
    // process-wide state behind it, so the test runs in a test process of its own (a new process's state).
    public class CoasterEditorTests
    {
        [Fact]
        public void ACoasterIsBuiltTestRunAndLeft()
        {
            InThePark.Run(nameof(ACoasterIsBuiltTestRunAndLeft), BuildTestRunAndLeave);
        }

        // A touch as the input monitor hands it on, at screen points.
        static void Touch(string handler, params Vector3[] screen) => InThePark.Touch(handler, screen.Select(p => (object)new Vector2(p.x, p.y)).ToArray());

        // A finger on the move widget of the track's end, dragged over the ground through the points, 5 m a frame.
        static void DragTrackEnd(ParkEntity coaster, params Vector3[] through)
        {
            Vector3 widget = ((Component)Field(UnityEngine.Object.FindObjectOfType<CoasterNodeWidgets>(), "moveWidget")).transform.position;
            TouchScreen.Press(new Vector2(widget.x, widget.y));
            EngineLoop.RunFrames(1);
            Vector3 at = coaster.SplineComp.GetPoint(coaster.SplineComp.pointCount - 1).position;
            foreach (Vector3 to in through)
                while (at != to)
                {
                    at = Vector3.MoveTowards(at, to, 5);
                    Vector3 screen = Camera.main.WorldToScreenPoint(at);
                    TouchScreen.MoveTo(new Vector2(screen.x, screen.y));
                    EngineLoop.RunFrames(1);
                }
            TouchScreen.Release();
            EngineLoop.RunFrames(3);
        }

        static void BuildTestRunAndLeave()
        {
            CloseTheTutorial();   // the new player's tutorial closed by taps, as a player closes it
            // The week's challenge offered is the shipped first one (a wooden coaster of 100 m).
            Assert.Equal((ChallengeManager.ChallengeState.New, "Challenge_Wooden_First"), (ChallengeManager.Instance.CurrentChallengeState, ChallengeManager.Instance.CurrentChallengeId));

            // A new week's challenge, for a player past the onboarding (the pack's tutorial), pops up its announcement.
            TutorialManager.ForceCompleteSequence(Evrivik.RCTM.ScenarioSystem.TutorialSfsVariableId.CUTSCENE_1B_firstOnboarding);
            EventSystem.Dispatch(Evrivik.RCTM.UI.UIEvent.StartNewChallenge);
            EngineLoop.RunFrames(60);
            var announcement = ViewManager.Instance.GetActiveView<AnnouncementView>(ViewEnum.AnnouncementView);
            Assert.Equal("CC", ((Announcement)Field(announcement, "currentAnnouncement")).GetAnnouncementType());
            announcement.UI_CloseButton();
            EngineLoop.RunFrames(10);

            // The player comes up to the coaster tutorial's level: the tutorial opens and is tapped through, its second panel's
            // pack with it, which holds the wooden coaster's parts; its sequences run on to the station's placing and the track's shaping.
            var card = CardDatabase.GetCardByIdentificationName("Wooden_BYO");
            LevelUp(PlayerLevel.GetPreviousXpNeeded(5));
            Assert.Equal(8001, TutorialManager.Instance.currentTuto?.sequence);
            CloseTheTutorial();
            Assert.True(TutorialManager.Instance.IsSequenceCompleted(80022));
            Assert.All(((BaseCoasterData)card).Recipe.Keys, part => Assert.True(part.IsCardOwned()));

            // The build menu's coaster tab, its wooden filter: a finger drags the wooden coaster's card up into the park, and
            // the confirm places it.
            var menu = OpenBuildMenu(b => b.buildMenuCategory.subCategory == SubCategoryEnum.Coaster && b.buildMenuCategory.filter == FilterEnum.None, b => b.buildMenuCategory.filter == FilterEnum.Wooden);
            Assert.Equal(new[] { "Wooden_BYO" }, menu.GetComponentsInChildren<BuildMenuCardUI>().Select(c => c.entity.identificationName));
            DragUp(menu.GetComponentsInChildren<BuildMenuCardUI>().Single().transform.position);
            ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
            EngineLoop.RunFrames(10);
            ParkEntity coaster = ParkManager.currentPark.GetParkEntities().Single(e => e.parkEntityData == card);

            // Tapped, then customize and builder from its info panel.
            Touch("OnTap", Camera.main.WorldToScreenPoint(coaster.gameObject.transform.position));
            EngineLoop.RunFrames(5);
            ((InfoPanelCollectableEntities)Field(ViewManager.Instance.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView), "infoPanelLarge")).UI_CoasterCustomizeButton();
            EngineLoop.RunFrames(5);
            ViewManager.Instance.GetActiveView<CoasterCustomizeView>(ViewEnum.CoasterCustomizeView).UI_CoasterBuilderButton();
            EngineLoop.RunFrames(10);
            var builder = ViewManager.Instance.GetActiveView<CoasterBuildingView>(ViewEnum.CoasterBuildingView);
            Assert.Equal(40, coaster.SplineComp.CalculateLength(), 1);   // the station's track
            // The builder's tutorial panels (the track's editing), closed by a finger's taps on them, as a new player closes them.
            for (int k = 0; k < 10 && TutorialManager.Instance.IsInSequence; k++) { EngineLoop.RunFrames(150); TouchScreen.Tap(new Vector2(960, 540)); }
            Assert.True(TutorialManager.Instance.IsSequenceCompleted(8003) && !TutorialManager.Instance.IsInSequence);

            // The track's end dragged on, round a rectangle and back onto the station's start: the track closes.
            Vector3 first = coaster.SplineComp.GetPoint(0).position;
            DragTrackEnd(coaster, first + new Vector3(0, 0, 70), first + new Vector3(40, 0, 70), first + new Vector3(40, 0, -40), first + new Vector3(0, 0, -40), first + new Vector3(0, 0, -3));
            Assert.True(coaster.SplineComp.isClosed);
            float length = coaster.SplineComp.CalculateLength();
            Assert.InRange(length, 250, 400);

            var brick = coaster.construction.GetBrick<CoasterBrick>();
            builder.UI_RunTest();
            EngineLoop.RunFrames(30);
            var firstRun = (brick.Excitement, brick.Intensity, brick.Nausea);
            Assert.True(brick.Excitement > 0 && brick.Intensity > 0 && brick.Nausea > 0);
            Assert.Equal(ChallengeManager.ChallengeState.Resolved, ChallengeManager.Instance.CurrentChallengeState);   // the run meets its goal

            // Back to the editor, a node of the far side that a finger can pick (a white one) tapped and the insert's card taken: the track and its ratings change.
            builder.UI_EINResultsEditButton();
            EngineLoop.RunFrames(10);
            Touch("OnTap", Camera.main.WorldToScreenPoint(coaster.SplineComp.GetPoints().Where(p => p.color == CoasterEditor.NodeColor).OrderBy(p => (p.position - first - new Vector3(40, 0, 10)).sqrMagnitude).First().position));
            EngineLoop.RunFrames(3);
            CardInventory.Instance.AddCard(new OwnedCard(CardDatabase.GetCardByIdentificationName("Wooden_Hill"), 1));   // the player's insert card
            builder.UI_specialInsert();
            EngineLoop.RunFrames(3);
            ViewManager.Instance.GetActiveView<SpecialInsertSelectionView>(ViewEnum.SpecialInsertSelectionView).GetComponentsInChildren<BuildMenuCardUI>(true).Single(c => c.entity != null).UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView).UI_BuildButtonClick();   // its big card's build
            EngineLoop.RunFrames(10);
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView));
            Assert.True(coaster.SplineComp.CalculateLength() > length);
            builder.UI_RunTest();
            EngineLoop.RunFrames(30);
            Assert.NotEqual(firstRun, (brick.Excitement, brick.Intensity, brick.Nausea));

            // The train modifiers' list checks the coaster's train card; the modifier's card tapped puts it on the train.
            builder.UI_TrainModifier();
            EngineLoop.RunFrames(3);
            var trains = ViewManager.Instance.GetActiveView<SpecialInsertSelectionView>(ViewEnum.SpecialInsertSelectionView).GetComponentsInChildren<BuildMenuCardUI>()
                .Where(c => c.entity is CoasterTrainData || c.entity is CoasterTrainModifierData).ToList();
            Assert.Equal(new[] { true, false }, trains.Select(c => ((Component)Field(c, "greenCheckmark")).gameObject.activeSelf));
            trains[1].BuildEntity();
            EngineLoop.RunFrames(10);
            Assert.Equal(trains[1].entity, Field(brick, "coasterTrainModifierData"));

            // The challenge widget's claim (tapped twice) pays its tickets once and leaves the builder.
            ulong tickets = Wallet.Instance.HardCurrency;
            var widget = new GameObject("ChallengeWidget").AddComponent<ChallengeWidget>();
            widget.UI_ClaimButton();
            widget.UI_ClaimButton();
            EngineLoop.RunFrames(120);
            Assert.Equal((tickets + 5, ChallengeManager.ChallengeState.Claimed), (Wallet.Instance.HardCurrency, ChallengeManager.Instance.CurrentChallengeState));
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.CoasterBuildingView));
            Assert.Equal(global::ParkEditor.ParkState.RegularMode, global::ParkEditor.GetCurrentParkState());
            Assert.True(coaster.IsOpen);

            // Its blueprints from the customise view: the list shows the player's pre-made blueprint, which its big card's
            // apply puts in place of the track.
            Touch("OnTap", Camera.main.WorldToScreenPoint(coaster.gameObject.transform.position));
            EngineLoop.RunFrames(5);
            ((InfoPanelCollectableEntities)Field(ViewManager.Instance.GetActiveView<InfoPanelView>(ViewEnum.InfoPanelView), "infoPanelLarge")).UI_CoasterCustomizeButton();
            EngineLoop.RunFrames(5);
            CardInventory.Instance.AddCard(new OwnedCard(CardDatabase.GetCardByIdentificationName("Wooden_Oval"), 1));   // the player's pre-made blueprint
            foreach (var part in ((BlueprintCoasterData)CardDatabase.GetCardByIdentificationName("Wooden_Oval")).Recipe.Keys.Where(p => !p.IsCardOwned()))
                CardInventory.Instance.AddCard(new OwnedCard(part, 1));   // and its collection's parts, as the coaster's builder holds them
            ViewManager.Instance.GetActiveView<CoasterCustomizeView>(ViewEnum.CoasterCustomizeView).UI_GoToBlueprintView();
            EngineLoop.RunFrames(60);
            // The list's accept is hidden until a design is applied; its empty custom slot's message shows in its own text.
            var list = ViewManager.Instance.GetActiveView<BlueprintsSelectionView>(ViewEnum.BlueprintsSelectionView);
            Assert.False(((Component)Field(list, "acceptButton")).gameObject.activeSelf);
            list.UI_ShowEmptySlotMessage();
            var message = (UnityEngine.UI.Text)Field(list, "suggestedActionText");
            Assert.True(message.transform.IsChildOf(list.transform) && message.enabled);
            Assert.Equal(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("view__save_blueprint__slot_incite"), message.text);
            var blueprints = list.GetComponentsInChildren<BuildMenuCardUI>();
            var premade = blueprints.Single(b => b.entity is BlueprintCoasterData);   // followed by its collection's cards
            Assert.Equal("Wooden_Oval", premade.entity.identificationName);
            float before = coaster.SplineComp.CalculateLength();
            premade.UI_ButtonTapped();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<ParkEntityInfoView>(ViewEnum.ParkEntityInfoView).UI_ApplyBlueprint();   // its big card's apply
            EngineLoop.RunFrames(60);
            Assert.NotEqual(before, coaster.SplineComp.CalculateLength(), 0);   // the blueprint's track in place of the one built
            Assert.False(ViewManager.Instance.IsActiveView(ViewEnum.ParkEntityInfoView));

            // The list (opened again) shows its own accept, which takes the applied design, and the placing's confirm saves the
            // coaster with its points.
            list = ViewManager.Instance.GetActiveView<BlueprintsSelectionView>(ViewEnum.BlueprintsSelectionView);
            var accept = ((Component)Field(list, "acceptButton")).gameObject;
            Assert.True(accept.activeSelf && accept.transform.IsChildOf(list.transform));
            list.UI_Accept();
            EngineLoop.RunFrames(10);
            ViewManager.Instance.GetActiveView<ParkEditorView>(ViewEnum.ParkEditorView).UI_ConfirmButton();
            EngineLoop.RunFrames(60);
            var saved = new CoasterSaveData(coaster, false);
            saved.Load(false);
            Assert.Equal(((BlueprintCoasterData)premade.entity).CoasterSaveData.splinePoints.Length, saved.splinePoints.Length);
            Assert.Equal(coaster.SplineComp.GetPoints(Dreamteck.Splines.SplineComputer.Space.World).Select(p => p.position), saved.splinePoints.Select(p => p.position));
        }
    }
}
