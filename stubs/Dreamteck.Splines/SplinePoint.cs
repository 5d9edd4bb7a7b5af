// Stand-in for Dreamteck Splines (Dreamteck.Splines): a control point of a spline, the spline types and an evaluation result.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>
    /// A control point: position, the two Bezier handles (tangent before the point, tangent2 after it), the
    /// "up" normal of the track there, size and colour. The game also keeps the node object that edits it.
    /// </summary>
    [Serializable]
    public struct SplinePoint
    {
        /// <summary>How the two handles move together when one is edited.</summary>
        public enum Type { SmoothMirrored, Broken, SmoothFree }

        public Type type;
        public Vector3 position;
        public Vector3 tangent;
        public Vector3 tangent2;
        public Vector3 normal;
        public Color color;
        public float size;
        [NonSerialized] public Node connectedNode;

        /// <summary>A point with both handles on it, facing up, white, size 1.</summary>
        public SplinePoint(Vector3 position) : this(position, position)
        {
        }

        /// <summary>A point with the handle before it at <paramref name="tangent"/> and the one after it mirrored.</summary>
        public SplinePoint(Vector3 position, Vector3 tangent)
        {
            type = Type.SmoothMirrored;
            this.position = position;
            this.tangent = tangent;
            tangent2 = position + (position - tangent);
            normal = Vector3.up;
            color = Color.white;
            size = 1f;
            connectedNode = null;
        }
    }

    /// <summary>Holds the kinds of curve a SplineComputer draws through its points.</summary>
    public static class Spline
    {
        /// <summary>CatmullRom passes through every point; Bezier uses the points' handles; Linear joins them straight.</summary>
        public enum Type { CatmullRom, Bezier, Linear }
    }

    /// <summary>A place on a spline, in world space: the track's up (normal) there and its heading (direction).</summary>
    public class SplineResult
    {
        public Vector3 position;
        public Vector3 direction = Vector3.forward;
        public Vector3 normal = Vector3.up;
        /// <summary>Where along the spline, 0 (first point) to 1 (last point).</summary>
        public double percent;
    }
}
