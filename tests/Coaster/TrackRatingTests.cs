using System;
using System.IO;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Coaster
{
    // A finished coaster track rated against its type's targets (CoasterLimitation) and band values (SimulationEINValues).
    public class TrackRatingTests : IDisposable
    {
        readonly CoasterBrick coaster;
        readonly string root = Path.Combine(Path.GetTempPath(), "tests2-track-" + Guid.NewGuid().ToString("N"));

        public TrackRatingTests()
        {
            EngineLoop.Reset();
            // The shipped coaster tables are empty: a wooden coaster aiming at length 100 +/- 10, a train per 100 of track, 3 at most;
            // a short track rates excitement 1, one on target 5, a long one 2 (intensity 10, 20, 30).
            ShippedResources.CopyTo(root);
            File.WriteAllText(Path.Combine(root, "JSONFiles", "CoasterLimitation.json"), "[{\"coasterType\":" + (int)CoasterTypeEnum.Wooden +
                ",\"targetLength\":100,\"lengthThreshold\":10,\"maximumNumberTrains\":3,\"minDistanceBetweenTrains\":100}]");
            File.WriteAllText(Path.Combine(root, "JSONFiles", "SimulationEINValues.json"),
                "[{\"underAverageLength\":1,\"onAverageLength\":5,\"overAverageLength\":2},{\"underAverageLength\":10,\"onAverageLength\":20,\"overAverageLength\":30},{}]");
            EngineLoop.ResourcesPath = root;
            CoasterDatabase.InitializeDatabase();
            coaster = new CoasterBrick(new ParkEntityConstruction(), null, new BaseCoasterData { coasterType = CoasterTypeEnum.Wooden });
        }

        public void Dispose()
        {
            EngineLoop.ResourcesPath = null;
            Directory.Delete(root, true);
        }

        static Train.TrackLayoutParameters Track(float length, bool completed = true) => new Train.TrackLayoutParameters { completed = completed, length = length };

        [Fact]
        public void FinishedTrackOnTargetIsRated()
        {
            coaster.ComputeLayoutDependantStats(Track(100f));

            Assert.Equal(5, coaster.Excitement);
            Assert.Equal(20, coaster.Intensity);
            Assert.Equal(100, coaster.GetCoasterLength());
        }

        [Theory]
        [InlineData(89.9f, 1)]  // under target - threshold
        [InlineData(90f, 5)]    // the band's edges count as on target
        [InlineData(110f, 5)]
        [InlineData(110.1f, 2)] // over target + threshold
        public void TrackIsRatedByTheBandItsLengthFallsIn(float length, int excitement)
        {
            coaster.ComputeLayoutDependantStats(Track(length));

            Assert.Equal(excitement, coaster.Excitement);
        }

        [Theory]
        [InlineData(199f, 1)]
        [InlineData(200f, 2)]
        [InlineData(1000f, 3)] // capped at the type's maximum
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
