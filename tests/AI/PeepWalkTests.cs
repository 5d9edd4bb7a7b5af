/*
 * Runs the path search of a freshly built park. The constructor resets the engine loop, creates
 * the park through ParkManager's non-public CreateParkManager and keeps its World; Dispose clears
 * the static park manager. Each test places an actor with PeepAt, may block some blocks of the
 * grid, and calls Walk. Walk reports the AnimateEventArgs of a found path or the
 * WalkingFinishedEventArgs of a failed one.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Core.AI;
using UnityStandIn;
using Xunit;

namespace Game.Tests.AI
{
    // A peep sent to a block of the park grid: the path search over the World's blocks and the walk it hands on.
    public class PeepWalkTests : IDisposable
    {
        readonly World world;

        public PeepWalkTests()
        {
            EngineLoop.Reset();
            ParkManager.currentParkManager = null;
            typeof(ParkManager).GetMethod("CreateParkManager", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            world = ParkManager.currentParkManager.GetWorld();
        }

        public void Dispose() => ParkManager.currentParkManager = null;

        // Sends the peep from block (x, 2) to block (x, 6) above the entrance and runs frames until the search is over.
        (AnimateEventArgs walk, WalkingFinishedEventArgs failed) Walk(Actor peep)
        {
            AnimateEventArgs walk = null;
            WalkingFinishedEventArgs failed = null;
            peep.SetupActor();
            peep.AddAnimationCallHandler(a => walk = a as AnimateEventArgs);
            // Every ended action overwrites failed, and ended args of another type set it back to
            // null.
            peep.Controller.actionEndedCallback += a => failed = a as WalkingFinishedEventArgs;
            peep.Controller.GoToDestination(world[world.EntranceBlock.index.x, 6], null);
            EngineLoop.RunFrames(5);
            return (walk, failed);
        }

        /// <summary>
        /// dx shifts the column away from the entrance's column; y is the row.
        /// </summary>
        Actor PeepAt(int dx, int y) => new Actor(world[world.EntranceBlock.index.x + dx, y].Get3DPosition(), "peep", 1f);

        [Fact]
        public void PeepWalksTheShortestWayToItsDestination()
        {
            var (walk, failed) = Walk(PeepAt(0, 2));

            Assert.Null(failed);
            Assert.Equal(AnimateEventArgs.AnimType.Walk, walk.type);
            Assert.Equal(40, walk.cost); // four blocks of 10
            Assert.Same(world[world.EntranceBlock.index.x, 6], world.GetBlockAtPosition(walk.path.Last()));
        }

        [Fact]
        public void PathGoesAroundBlockedBlocks()
        {
            int x = world.EntranceBlock.index.x;
            // Row 4 is blocked from column x-1 to x+1, so the straight line up is cut and the path
            // must pass two columns aside.
            for (int dx = -1; dx <= 1; dx++) world[x + dx, 4].Status = Node.NodeStatus.Blocked;

            var (walk, _) = Walk(PeepAt(0, 2));

            Assert.Equal(80, walk.cost); // two blocks aside, four up, two back
            Assert.DoesNotContain(walk.path, p => world.GetBlockAtPosition(p).IsBlocked());
        }

        [Fact]
        public void GuestWalledInCannotWalkAndLeaves()
        {
            int x = world.EntranceBlock.index.x;
            // The blocks left, right, below and above (x, 2) are all blocked, so every side of the
            // guest's block is shut.
            foreach (var (i, j) in new[] { (x - 1, 2), (x + 1, 2), (x, 1), (x, 3) }) world[i, j].Status = Node.NodeStatus.Blocked;
            var guest = new GuestActor(world[x, 2].Get3DPosition(), null, "guest", 1f);

            var (walk, failed) = Walk(guest);

            // With no path there is no walk animation, only a failed finish, and the GuestActor
            // then sets Exit.
            Assert.Null(walk);
            Assert.False(failed.Result);
            Assert.True(guest.Exit);
        }
    }
}
