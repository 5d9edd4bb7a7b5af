/*
 * Test-runs coasters built in code. The constructor brings up the save folder, account, wallet, a
 * PlayFab login, the server time, the card and coaster databases with their stats, the challenge
 * manager and sound. Dispose undoes the park, challenge and status changes. Coaster makes a park
 * entity from a card and gives it a closed spline through the points. TestRun attaches a one-wagon
 * train to that spline and hands it to CoasterLoader, whose sweep fills the brick's ratings and
 * height.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Coaster
{
    // A coaster of the shipped cards test-run on a closed track; the week's challenge is met and claimed in the park
    // (CoasterEditorTests).
    public class CoasterTestRunTests : IDisposable
    {
        readonly string folder = Directory.CreateTempSubdirectory("tests-coaster-run-").FullName;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the status from before
        /// the test, which Dispose restores.
        /// </summary>
        readonly GameStatus gameStatus = SystemManager.Instance.CurrentGameStatus;

        public CoasterTestRunTests()
        {
            EngineLoop.Reset();
            SystemManager.Instance.CurrentGameStatus = GameStatus.ParkHub;   // no expansions, scenario or friend visit in play
            EngineLoop.PersistentDataPath = folder;
            ConnectionManager.checkingDone = true;
            SaveManager.StartSaveManager();
            Account.Instance.LoadAccount();
            Wallet.Instance.Dispose();
            Wallet.Instance.Load();
            // Both callbacks are empty, so the login's outcome is ignored.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "tests-coaster", CreateAccount = true }, r => { }, e => { });
            TimeManager.Instance.ForceRequestDateTime();
            // Steps at most 20 frames and stops once the time manager has a date; after 20 frames
            // the setup goes on without one.
            for (int frame = 0; frame < 20 && TimeManager.Instance.GetDateTime() == null; frame++) EngineLoop.Step();
            CardDatabase.InitializeDatabase();
            CoasterDatabase.InitializeDatabase();
            BaseCoasterData.ComputeAllCoasterStats();
            ChallengeManager.Instance.Dispose();
            SoundManager.Instance.Initialize();
        }

        public void Dispose()
        {
            ChallengeManager.Instance.Dispose();
            ParkManager.SetPark(null);
            SystemManager.Instance.CurrentGameStatus = gameStatus;
            EngineLoop.PersistentDataPath = null;
            Directory.Delete(folder, true);
        }

        // A placed coaster of the card, its track (the Coaster/TrackComputer prefab) closed through the points.
        static ParkEntity Coaster(string card, params Vector3[] points)
        {
            var entity = ParkEntity.LoadAbstractParkEntity(new ParkEntitySaveData { isOpen = true, identificationName = card }, CardDatabase.GetCardByIdentificationName(card), null);
            entity.gameObject = new GameObject(card);
            entity.visualComponentsParent = new GameObject("Visuals");
            // Passing false keeps the local transform, so Visuals sits at the entity's origin.
            entity.visualComponentsParent.transform.SetParent(entity.gameObject.transform, false);
            var spline = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Coaster/TrackComputer"), entity.visualComponentsParent.transform).GetComponent<SplineComputer>();
            // The first point is appended again, so Oval's nine points make ten spline points, the
            // last meeting the first before Close.
            spline.SetPoints(points.Concat(new[] { points[0] }).Select(p => new SplinePoint(p)).ToArray());
            spline.Close();
            entity.SplineComp = spline;
            return entity;
        }

        // The test run's train, as the editor's run test makes it: its sweep rates the track and checks the challenge.
        static CoasterBrick TestRun(ParkEntity coaster)
        {
            var brick = coaster.construction.GetBrick<CoasterBrick>();
            // The train prefab's content (Coaster/CoasterTrains/<train>): a train whose wagon follows the track.
            var train = new GameObject("Train").AddComponent<Train>();
            // The wagon is created with a SplineFollower component already on it.
            train.wagons = new[] { new GameObject("Wagon", typeof(SplineFollower)) };
            train.SetComputer(coaster.SplineComp);
            train.SetTrainParameters(brick.baseCoasterData.coasterType);
            CoasterLoader.CreateTrainOnTrackLoaded(new CoasterEditor.LoadCoasterTrainParam { coaster = coaster, coasterBrick = brick, splineComp = coaster.SplineComp }, train.gameObject);
            return brick;
        }

        /// <summary>
        /// A flat track at height 0: a straight along x from 0 to 30 + length, then a bend out to z
        /// = 40 and back. Oval(10) ends its straight at 40 and Oval(150) at 180.
        /// </summary>
        static Vector3[] Oval(float length) => new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(30, 0, 0),
            new Vector3(30 + length, 0, 0), new Vector3(40 + length, 0, 20), new Vector3(30 + length, 0, 40), new Vector3(-10, 0, 40), new Vector3(-20, 0, 20) };

        [Fact]
        public void TestRunRatesTheTrackByItsLayout()
        {
            CoasterBrick shortTrack = TestRun(Coaster("Wooden_BYO", Oval(10)));
            CoasterBrick longTrack = TestRun(Coaster("Wooden_BYO", Oval(150)));

            Assert.True(shortTrack.Excitement > 0 && shortTrack.Intensity > 0 && shortTrack.Nausea > 0);
            // Only the straight's length differs between the two tracks, yet at least one of the
            // three ratings must change.
            Assert.NotEqual((shortTrack.Excitement, shortTrack.Intensity, shortTrack.Nausea), (longTrack.Excitement, longTrack.Intensity, longTrack.Nausea));
        }

        [Fact]
        public void TestRunMeasuresALiftHillThatOnlyFallsAfterItsTop()
        {
            // Up from the station onto a 20 m top, then down all the way round back to it.
            CoasterBrick brick = TestRun(Coaster("Wooden_BYO", new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(30, 0, 0),
                new Vector3(60, 20, 0), new Vector3(80, 15, 20), new Vector3(60, 10, 40), new Vector3(-10, 5, 40), new Vector3(-20, 2, 20)));

            // The top at y = 20 above the station at y = 0 gives a height of 20.
            Assert.Equal(20, brick.GetCoasterHeight());
        }
    }
}
