using System;
using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Coaster
{
    // A special insert (a hill, a loop...) read from its shape file and placed on a coaster track.
    public class SpecialtyPieceTests : IDisposable
    {
        // A hill three points long: up 4 in the middle, along local +X.
        const string Hill = "{\"points_position\":[{\"x\":0,\"y\":0,\"z\":0},{\"x\":5,\"y\":4,\"z\":0},{\"x\":10,\"y\":0,\"z\":0}]," +
            "\"points_tanget\":[{},{},{}],\"points_tangent2\":[{},{},{}],\"points_normal\":[{\"y\":1},{\"y\":1},{\"y\":1}]," +
            "\"points_color\":[{},{},{}],\"points_size\":[1,1,1],\"points_type\":[0,0,0],\"name\":\"Hill\"}";

        readonly string root = Path.Combine(Path.GetTempPath(), "tests2-coaster-" + Guid.NewGuid().ToString("N"));

        public SpecialtyPieceTests()
        {
            EngineLoop.Reset();
            Directory.CreateDirectory(Path.Combine(root, "Coaster", "SpecialtyPieces"));
            File.WriteAllText(Path.Combine(root, "Coaster", "SpecialtyPieces", "Hill.json"), Hill);
            EngineLoop.ResourcesPath = root;
        }

        public void Dispose()
        {
            EngineLoop.ResourcesPath = null;
            Directory.Delete(root, true);
        }

        static SpecialtyPiece LoadedHill()
        {
            var piece = new SpecialtyPiece();
            Assert.True(piece.LoadPointsFromFile(new CoasterSpecialInsertData { identificationName = "hill", file = "Hill" }));
            return piece;
        }

        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

        [Fact]
        public void InsertIsLoadedAndTurnedAndMovedOntoTheTrack()
        {
            var piece = LoadedHill();
            piece.StartIndex = 10;

            var points = piece.GetSplinePointsOffsettedToPositionAndOrientation(new Vector3(100, 2, 50), new Vector3(0, 3, 1), false, 0f, 50f);

            Assert.Equal(12, piece.EndIndex);
            Assert.Equal("hill", piece.GetSpecialtyPieceData().identificationName);
            Near(new Vector3(100, 2, 50), points[0].position);
            Near(new Vector3(100, 6, 55), points[1].position); // local +X now runs along the flattened orientation (+Z)
            Near(new Vector3(100, 2, 60), points[2].position);
            Near(Vector3.up, points[1].normal);
        }

        [Theory]
        [InlineData(10f, 0f, 12f, 8f, 12f)] // would top 14: lowered so the top sits on the ceiling
        [InlineData(-3f, 0f, 50f, 0f, 4f)]  // would dip below the ground: raised onto it
        [InlineData(2f, 0f, 50f, 2f, 6f)]   // fits: kept
        public void InsertIsKeptBetweenTheHeightLimits(float offsetY, float min, float max, float bottom, float top)
        {
            var points = LoadedHill().GetSplinePointsOffsettedToPositionAndOrientation(new Vector3(0, offsetY, 0), Vector3.right, false, min, max);

            Assert.Equal(bottom, points[0].position.y, 3);
            Assert.Equal(top, points[1].position.y, 3);
        }

        [Fact]
        public void InvertedInsertRunsFromItsLastPoint()
        {
            var points = LoadedHill().GetSplinePoints(true);

            Near(new Vector3(10, 0, 0), points[0].position);
            Near(Vector3.zero, points[2].position);
        }

        [Fact]
        public void InsertWhoseFileIsMissingIsNotLoaded()
        {
            var piece = new SpecialtyPiece();

            Assert.False(piece.LoadPointsFromFile(new CoasterSpecialInsertData { identificationName = "gone", file = "NoSuchPiece" }));
            Assert.True(new SpecialtyPiece().LoadPointsFromFile()); // no file named: nothing to load
        }
    }
}
