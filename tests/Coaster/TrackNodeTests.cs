using Dreamteck.Splines;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Coaster
{
    // The coaster editor drags a track's end by moving its node: the node carries its spline point along.
    public class TrackNodeTests
    {
        [Fact]
        public void MovingANodeMovesItsConnectedPointAndNoOther()
        {
            EngineLoop.Reset();
            var spline = new GameObject("Track").AddComponent<SplineComputer>();
            spline.SetPoints(new[] { new SplinePoint(Vector3.zero), new SplinePoint(new Vector3(10, 0, 0)) });
            var node = new GameObject("End").AddComponent<Node>();
            node.transform.position = new Vector3(10, 0, 0);
            node.AddConnection(spline, 1);
            EngineLoop.Step();

            node.transform.position = new Vector3(25, 0, 0);
            EngineLoop.Step();

            Assert.Equal(new Vector3(25, 0, 0), spline.GetPoint(1).position);
            Assert.Equal(Vector3.zero, spline.GetPoint(0).position);
            Assert.Equal(25f, spline.CalculateLength(), 2);
        }
    }
}
