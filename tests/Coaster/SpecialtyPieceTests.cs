using System;
using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Coaster
{
    // A special insert (a hill, a loop...) read from its shape file and placed on a coaster track. The shipped hill
    // (Coaster/SpecialtyPieces/Hill): five points 10 apart along local +X, up 6, 12, 6 and back to 0.
    public class SpecialtyPieceTests
    {
        public SpecialtyPieceTests() => EngineLoop.Reset();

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

            Assert.Equal(14, piece.EndIndex);
            Assert.Equal("hill", piece.GetSpecialtyPieceData().identificationName);
            Near(new Vector3(100, 2, 50), points[0].position);
            Near(new Vector3(100, 14, 70), points[2].position); // local +X now runs along the flattened orientation (+Z)
            Near(new Vector3(100, 2, 90), points[4].position);
            Near(Vector3.up, points[2].normal);
        }

        [Theory]
        [InlineData(10f, 0f, 14f, 2f, 14f)] // would top 22: lowered so the top sits on the ceiling
        [InlineData(-3f, 0f, 50f, 0f, 12f)] // would dip below the ground: raised onto it
        [InlineData(2f, 0f, 50f, 2f, 14f)]  // fits: kept
        public void InsertIsKeptBetweenTheHeightLimits(float offsetY, float min, float max, float bottom, float top)
        {
            var points = LoadedHill().GetSplinePointsOffsettedToPositionAndOrientation(new Vector3(0, offsetY, 0), Vector3.right, false, min, max);

            Assert.Equal(bottom, points[0].position.y, 3);
            Assert.Equal(top, points[2].position.y, 3);
        }

        [Fact]
        public void InvertedInsertRunsFromItsLastPoint()
        {
            var points = LoadedHill().GetSplinePoints(true);

            Near(new Vector3(40, 0, 0), points[0].position);
            Near(Vector3.zero, points[4].position);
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
