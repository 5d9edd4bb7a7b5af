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
using Evrivik.RCTM.Player;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests
{
    // A new player's park, entered as the start program enters it. A park's entry leaves the game's process-wide state
    // behind it, so each start of the game runs in a test process of its own (a new process's state), on a data folder
    // of its player.
    static class InThePark
    {
        const string Variable = "PARK_TEST_IN_OWN_PROCESS";

        public static void Run(string test, Action scenario) => Starts(test, step => scenario(), ("player", "start"));

        // The starts, in order, each a process of its own on its player's data folder (all players share one back end,
        // PLAYFAB_BACKEND_PATH): each enters the park, then runs its step.
        public static void Starts(string test, Action<string> step, params (string player, string step)[] starts)
        {
            string current = Environment.GetEnvironmentVariable(Variable);
            if (current != null)
            {
                if (!current.StartsWith(test + ":")) return;
                GameStart.Launch();
                for (int frames = 0; frames < 3000 && !(ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark); frames += 30) GameStart.Run(30);
                Assert.True(ParkManager.currentPark.IsCurrentlyInPark);
                step(current.Substring(test.Length + 1));
                return;
            }
            string root = Directory.CreateTempSubdirectory("park-test-").FullName;
            try
            {
                foreach (var start in starts)
                {
                    var info = new ProcessStartInfo("dotnet", $"test \"{typeof(InThePark).Assembly.Location}\" --filter FullyQualifiedName~{test}") { RedirectStandardOutput = true };
                    info.Environment[Variable] = test + ":" + start.step;
                    info.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(root, start.player);
                    info.Environment["PLAYFAB_BACKEND_PATH"] = Path.Combine(root, "backend");
                    using (Process process = Process.Start(info))
                    {
                        string output = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        Assert.True(process.ExitCode == 0, start.step + ": " + output.Substring(Math.Max(0, output.Length - 3000)));
                    }
                }
            }
            finally { Directory.Delete(root, true); }
        }

        // The ground tile (i, j) of the park's 64 x 64 world.
        public static Vector3 Ground(int i, int j) => new Vector3((i - 32) * 10 + 5, 0, (j - 32) * 10 + 5);

        // A path of ten tiles up from the entrance, painted as the terraform tool paints it, then the tool closed.
        public static void PaveUpFromTheEntrance()
        {
            World world = ParkManager.currentParkManager.GetWorld();
            int x = world.EntranceBlock.index.x, y = world.EntranceBlock.index.y;
            global::ParkEditor editor = ParkManager.currentParkManager.GetCurrentParkEditor();
            EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
            for (int j = y + 1; j <= y + 10; j++) { editor.addedPaths.Add(world[x, j]); world.SetBlockTileType(Ground(x, j), ParkConstants.TileTextureType.Path); }
            EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed);
        }

        // Dragged from its card to the tile (i, j), then confirmed.
        public static ParkEntity Build(string id, int i, int j)
        {
            var card = (BaseParkEntityData)CardDatabase.GetCardByIdentificationName(id);
            CardInventory.Instance.AddCard(new OwnedCard(card, 1));
            Vector3 screen = Camera.main.WorldToScreenPoint(Ground(i, j));
            EventSystem.Dispatch(GameStateEvent.EntityBuildingState);
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity, new DragBuildingNewParkEntityCommandStruct { parkEntityData = card, pos = new Vector2(screen.x, screen.y) });
            EngineLoop.RunFrames(10);
            EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
            EngineLoop.RunFrames(10);
            return ParkManager.currentPark.GetParkEntities().Last(e => e.parkEntityData == card);
        }

        // XP that takes the player up a level or more: the level-up view closed, and the HUD back in the normal game,
        // where it shows what the new level unlocks.
        public static void LevelUp(int xp)
        {
            Account.Instance.AddXP(xp);
            EngineLoop.RunFrames(30);
            ViewManager.Instance.GetActiveView<LevelUpView>(ViewEnum.LevelUpView).CloseButtonUi();
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
            EngineLoop.RunFrames(30);
        }

        // The tutorial's panels, from the first one up after the entry, closed by taps on the ground, and the card ceremonies
        // that they open tapped through, as a new player closes them.
        public static void CloseTheTutorial()
        {
            for (int k = 0; k < 40 && (k == 0 || TutorialManager.Instance.IsInSequence); k++)
            {
                EngineLoop.RunFrames(90);
                if (UnityEngine.Object.FindObjectOfType<CardOpening>() != null) TapThroughTheCeremony().UI_Close();
                Tap(Ground(20, 50));
            }
            Assert.False(TutorialManager.Instance.IsInSequence);
        }

        // The card ceremony that the game opens, tapped through until its cards are all shown.
        public static CardOpening TapThroughTheCeremony()
        {
            CardOpening ceremony = null;
            for (int k = 0; k < 60 && (ceremony = UnityEngine.Object.FindObjectOfType<CardOpening>()) == null; k++) EngineLoop.RunFrames(5);
            for (int k = 0; k < 200 && !((UnityEngine.UI.Button)Field(ceremony, "okButton")).gameObject.activeSelf; k++) { ceremony.OpenPackCeremonyClickCallback(); EngineLoop.RunFrames(10); }
            return ceremony;
        }

        // The build menu opened by the HUD's build button, its tab buttons (category, sub-category, filter) picked in turn.
        public static ParkEntitySelectionView OpenBuildMenu(params Func<CategoryButton, bool>[] tabs)
        {
            ((MainHudBottomIcons)Field(ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView), "bottomIcons")).UI_BuildButton();
            EngineLoop.RunFrames(60);
            var menu = ViewManager.Instance.GetActiveView<ParkEntitySelectionView>(ViewEnum.ParkEntitySelectionView);
            foreach (var tab in tabs)
            {
                menu.GetComponentsInChildren<CategoryButton>().Single(tab).SelectCategoryUI();
                EngineLoop.RunFrames(60);
            }
            return menu;
        }

        // A finger pressed at a screen point (a card of the build menu), dragged up 400 points into the park and lifted there.
        public static void DragUp(Vector2 at)
        {
            TouchScreen.Press(at);
            EngineLoop.Step();
            TouchScreen.MoveTo(at + new Vector2(0, 100));
            EngineLoop.Step();
            TouchScreen.MoveTo(at + new Vector2(0, 400));
            EngineLoop.Step();
            TouchScreen.Release();
            EngineLoop.RunFrames(10);
        }

        // The park's camera brought over a world point: where the point then shows on the screen.
        public static Vector2 CentreOn(Vector3 at)
        {
            Camera.main.GetComponent<ParkCamera>().SetDestPos(new Vector2(at.x, at.z));
            EngineLoop.RunFrames(60);
            Vector3 screen = Camera.main.WorldToScreenPoint(at);
            return new Vector2(screen.x, screen.y);
        }

        // A touch as the input monitor hands it on (OnTap, OnDrag, ...), at screen points.
        public static void Touch(string handler, params object[] args) => ((Delegate)typeof(InputSystem).GetField(handler, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).DynamicInvoke(args);

        // The ad network's callback (onRewardedVideoAdOpenedEvent, ...), as the network calls it.
        public static void Ad(string callback, params object[] args) => ((Delegate)typeof(IronSourceEvents).GetField(callback, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).DynamicInvoke(args);

        // A tap on the park at a world point.
        public static void Tap(Vector3 at)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(at);
            Touch("OnTap", new Vector2(screen.x, screen.y));
            EngineLoop.RunFrames(5);
        }

        // A serialized field, read (or set) as the prefab or object holds it.
        public static object Field(object target, string field, object value = null)
        {
            FieldInfo f = null;
            for (Type t = target.GetType(); f == null; t = t.BaseType) f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (value != null) f.SetValue(target, value);
            return f.GetValue(target);
        }

        // What a finger at a screen point touches: the topmost raycast target there (null where there is none).
        public static GameObject TouchedAt(Vector2 at)
        {
            var hits = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
            var events = UnityEngine.EventSystems.EventSystem.current;
            events.RaycastAll(new UnityEngine.EventSystems.PointerEventData(events) { position = at }, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        // A view's part (a field of the view) shown, on the view itself.
        public static T Shown<T>(Component view, string part) where T : UnityEngine.Object
        {
            var o = (T)Field(view, part);
            Shown(view, o as GameObject ?? ((Component)(object)o).gameObject, part);
            return o;
        }

        static void Shown(Component view, GameObject part, string name) => Assert.True(part.activeInHierarchy && part.transform.IsChildOf(view.transform), name);

        // A view's own button pressed where it shows: a finger there touches it, and its handler runs as its click calls it
        // (the stand-in's buttons take no clicks, and a prefab's data holds no click listeners).
        public static void Press(Component view, GameObject button, Action handler)
        {
            Shown(view, button, button.name);
            Assert.Same(button, TouchedAt(button.transform.position));
            handler();
        }
    }
}
