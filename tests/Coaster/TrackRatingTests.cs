using System;
using System.IO;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Coaster
{
    // A finished coaster track rated against its type's targets (CoasterLimitation) and band values (SimulationEINValues), as
    // shipped: a wooden coaster aims at length 250 +/- 50 and runs a train per 150 of track, 2 at most; the length band adds
    // excitement 1 under, 3 on and 2 over the target. (A test run rating the track: Coaster/CoasterTestRunTests.)
    public class TrackRatingTests
    {
        readonly CoasterBrick coaster;

        public TrackRatingTests()
        {
            EngineLoop.Reset();
            CoasterDatabase.InitializeDatabase();
            coaster = new CoasterBrick(new ParkEntityConstruction(), null, new BaseCoasterData { coasterType = CoasterTypeEnum.Wooden });
        }


        static Train.TrackLayoutParameters Track(float length, bool completed = true) => new Train.TrackLayoutParameters { completed = completed, length = length };

        [Theory]
        [InlineData(199.9f, 1)] // under target - threshold
        [InlineData(200f, 3)]   // the band's edges count as on target
        [InlineData(300f, 3)]
        [InlineData(300.1f, 2)] // over target + threshold
        public void TrackIsRatedByTheBandItsLengthFallsIn(float length, int excitement)
        {
            coaster.ComputeLayoutDependantStats(Track(250f));
            int others = coaster.Excitement - 3;   // the other bands', the same for every length here
            coaster.ComputeLayoutDependantStats(Track(length));

            Assert.Equal(excitement, coaster.Excitement - others);
        }

        [Theory]
        [InlineData(299f, 1)]
        [InlineData(300f, 2)]
        [InlineData(1000f, 2)] // capped at the type's maximum
        public void LongerTrackRunsMoreTrains(float length, int trains)
        {
            coaster.ComputeLayoutDependantStats(Track(length));

            Assert.Equal(trains, coaster.TotalNumberOftrains);
        }

        [Fact]
        public void UnfinishedTrackIsNotRated()
        {
            coaster.ComputeLayoutDependantStats(Track(100f));
            coaster.ComputeLayoutDependantStats(Track(100f, completed: false));

            Assert.Equal(0, coaster.ExcitementLayoutBonus);
            Assert.Equal(0, coaster.IntensityLayoutBonus);
        }
    }
}
