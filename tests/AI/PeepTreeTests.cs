/*
 * Drives the peep behaviour tree against a freshly built park. The constructor resets the engine
 * loop, the profile distribution and the simulation parameters, then invokes ParkManager's
 * non-public CreateParkManager by reflection. Dispose clears the static park manager. Each test
 * puts an actor on the grid, wraps it in a PeepBehaviorContext, and executes the root, one subtree
 * or a single node. It then checks the status, the actor's CurrentAction and Exit flag, and the
 * context's BehaviorState.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.AI.Peeps.Events;
using CarbonCore.Unity.Utils.Logic.Enums;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.AI
{
    // A peep's behaviour tree (PeepTrees) deciding, tick by tick, whether to leave, find a destination or wander.
    public class PeepTreeTests : IDisposable
    {
        public PeepTreeTests()
        {
            EngineLoop.Reset();
            DefaultProfilesDistribution.Initialize();
            SimulationParameters.Initialize();
            ParkManager.currentParkManager = null;
            // CreateParkManager is static and takes no arguments, so it is invoked with a null
            // target; the tests then reach the park only through ParkManager.currentParkManager.
            typeof(ParkManager).GetMethod("CreateParkManager", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        public void Dispose()
        {
            ParkManager.currentParkManager = null;
        }

        // Two blocks into the park from the entrance.
        static Vector3 InThePark()
        {
            World world = ParkManager.currentParkManager.GetWorld();
            // The indexer takes a column and then a row, so the peep starts in the entrance's
            // column at row 2.
            return world[world.EntranceBlock.index.x, 2].Get3DPosition();
        }

        static (Actor, PeepBehaviorContext) PeepInThePark()
        {
            var actor = new Actor(InThePark(), "peep", 1f);
            actor.SetupActor();
            return (actor, new PeepBehaviorContext(actor.Awareness, actor));
        }

        [Fact]
        public void PeepWithNoFunLeftLeavesThePark()
        {
            var (actor, context) = PeepInThePark();
            // The arguments are fun, hygiene and satiety, so fun at 5 is the only low need.
            actor.PeepNeeds.SetNeedsToValues(5f, 100f, 100f);
            AnimateEventArgs walk = null;
            actor.AddAnimationCallHandler(a => walk = a as AnimateEventArgs);

            var root = PeepTrees.PeepBehaviorRoot();
            root.Execute(context);
            // Five frames let the queued path search to the entrance finish and report its path
            // through the handler; until then walk stays null.
            EngineLoop.RunFrames(5);

            Assert.Equal(BehaviorTreeStatus.Success, root.Status);
            Assert.True(actor.Exit);
            Assert.Equal(PeepBehaviorContext.BehaviorState.Exit, context.State);
            World world = ParkManager.currentParkManager.GetWorld();
            Assert.Same(world.EntranceBlock, world.GetBlockAtPosition(walk.path.Last()));
        }

        /// <summary>
        /// Each row sets one leaving reason and keeps the others clear: fun, hygiene and satiety at
        /// 100, 60 left in the park, no visits and not forced.
        /// </summary>
        [Theory]
        [InlineData(100f, 5f, 100f, 60f, 0, false)]   // hygiene at the dislike gauge
        [InlineData(100f, 100f, 5f, 60f, 0, false)]   // satiety at the dislike gauge
        [InlineData(100f, 100f, 100f, 0f, 0, false)]  // time in the park over
        [InlineData(100f, 100f, 100f, 60f, 30, false)] // as many activities as a visit allows
        [InlineData(100f, 100f, 100f, 60f, 0, true)]  // sent home
        public void EachLeavingReasonSendsThePeepToTheEntrance(float fun, float hygiene, float satiety, float timeLeft, int visits, bool forced)
        {
            var (actor, context) = PeepInThePark();
            actor.PeepNeeds.SetNeedsToValues(fun, hygiene, satiety);
            actor.TimeAliveLeft = timeLeft;
            for (int i = 0; i < visits; i++) actor.visitedEntitiesId.Add("ride" + i);
            actor.ForceLeavePark = forced;

            var node = new NodeLeavingParkTest();
            // The node runs on its own, without the tree and without frames, so Exit and the
            // WalkToDestinationAction must be set during Execute itself.
            node.Execute(context);

            Assert.Equal(BehaviorTreeStatus.Success, node.Status);
            Assert.True(actor.Exit);
            Assert.IsType<WalkToDestinationAction>(actor.CurrentAction);
        }

        [Fact]
        public void HappyPeepWithNothingInSightStaysAndWanders()
        {
            var (actor, context) = PeepInThePark();

            var root = PeepTrees.PeepBehaviorRoot();
            root.Execute(context);

            // Running, not Success: no frames run, so the random walk the tree started is still
            // under way.
            Assert.Equal(BehaviorTreeStatus.Running, root.Status);
            Assert.False(actor.Exit);
            Assert.IsType<RandomWalkAction>(actor.CurrentAction);
            Assert.Equal(PeepBehaviorContext.BehaviorState.None, context.State);
        }

        [Fact]
        public void FindAndWalkSequenceFailsWhenNoDestinationIsFoundAndMovesToTheNextNeed()
        {
            var (actor, context) = PeepInThePark();
            context.State = PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed;

            var sequence = PeepTrees.SelectDestinationAndWalk();
            sequence.Execute(context);

            // On failure the context moves from the lowest need to the middle one, and no action
            // is left on the actor.
            Assert.Equal(BehaviorTreeStatus.Failure, sequence.Status);
            Assert.Null(actor.CurrentAction);
            Assert.Equal(PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed, context.State);
        }

        [Fact]
        public void PeepJustOffARideWalksAwayInsteadOfReentering()
        {
            var (actor, context) = PeepInThePark();
            context.State = PeepBehaviorContext.BehaviorState.Just_Used_Entity;

            // Just_Used_Entity makes the ride node start a random walk and clear the state to None
            // instead of entering the ride again.
            new NodeUseRide().Execute(context);

            Assert.IsType<RandomWalkAction>(actor.CurrentAction);
            Assert.Equal(PeepBehaviorContext.BehaviorState.None, context.State);
        }

        [Fact]
        public void EntertainerAlternatesBetweenWanderingAndWaving()
        {
            var entertainer = new StaffActor(InThePark(), null, "staff", 1f, StaffPeepComponent.StaffType.Entertainer);
            entertainer.SetupActor();
            var context = new PeepBehaviorContext(entertainer.Awareness, entertainer);
            var root = PeepTrees.EntertainerWander();

            // The first pass only sets StaffWander; the second pass, on the same context,
            // completes with a wave action and the StaffWave state.
            root.Execute(context);
            Assert.Equal(PeepBehaviorContext.BehaviorState.StaffWander, context.State);
            root.Execute(context);
            Assert.Equal(BehaviorTreeStatus.Success, root.Status);
            Assert.IsType<EntertainerWaveAction>(entertainer.CurrentAction);
            Assert.Equal(PeepBehaviorContext.BehaviorState.StaffWave, context.State);
        }
    }
}
