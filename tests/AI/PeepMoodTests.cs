using Evrivik.RCTM.AI;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.AI
{
    // A guest's mood tier, read from its satisfaction (0 to 100) on the shipped tiers (fractions of 1).
    public class PeepMoodTests
    {
        [Fact]
        public void GuestWithNoFunLeftIsHappyButNotVeryHappy()
        {
            EngineLoop.Reset();
            DefaultProfilesDistribution.Initialize();
            SimulationParameters.Initialize();
            var actor = new Actor(Vector3.zero, "peep", 1f);
            actor.PeepNeeds.SetNeedsToValues(0f, 100f, 100f);   // fun 0, hygiene and food full: satisfaction 66.7

            Assert.Equal(Actor.PeepSatisfactionState.Happy, actor.GetStatisfactionState());
        }
    }
}
